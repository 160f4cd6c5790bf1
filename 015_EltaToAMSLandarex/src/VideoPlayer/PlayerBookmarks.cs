using System;
using System.Collections.Generic;
using Alvotor.VideoEngine.Component.Forms;
using Alvotor.VideoEngine.Engine.Bookmarking;
using Alvotor.VideoEngine.Engine.Support;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.MiscData;
using EltaTo.AMS.ClientTools.Agent.Video.Editor;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.Landarex.VideoPlayer
{
    /// <summary>
    /// The player program's bookmarks on the media server: its own resume point of a medium, and
    /// the program bookmarks that the bookmark dialog's create rows make, each at the engine's
    /// current point.
    /// </summary>
    public static class PlayerBookmarks
    {
        /// <summary>
        /// The engine's current point, typed as StartParameters.FromBookmark places it: a title and
        /// position on a DVD, else a file position.
        /// </summary>
        public static VBookmarkData At(VideoEnginePanel engine)
        {
            return new VBookmarkData
            {
                Type = engine.EngineType == EngineType.Dvd ? VBookmarkType.DvdGeneric : VBookmarkType.File,
                Title = engine.Title,
                Position = engine.Position,
                Audio = engine.Audio,
                Subpic = engine.Subpic
            };
        }

        /// <summary>
        /// At a stop: the medium's resume point for this player where the engine stopped, or none
        /// once the program played to its end.
        /// </summary>
        public static void KeepResumePoint(StartParameters start, string swSerialNo, string niceName, VideoEnginePanel engine,
                                           PlayerVBookmarkResumeAgent.CompleteDelegate done)
        {
            var agent = new PlayerVBookmarkResumeAgent(start.ServerAddress);
            agent.OnComplete += done;
            Guid medium = start.VMediumEnvelope.Medium.Guid;
            if (engine.Position >= engine.Duration) agent.Remove(swSerialNo, medium);
            else agent.Save(new VBookmarkResume(At(engine)) { MediumGuid = medium, PlayerSwSerialNo = swSerialNo, PlayerNiceName = niceName });
        }

        /// <summary>
        /// This player's resume point of the medium, handed to found as the start bookmark it
        /// stands for; found is not called without one.
        /// </summary>
        public static void FindResumePoint(StartParameters start, string swSerialNo, Action<Bookmark> found)
        {
            var agent = new PlayerVBookmarkResumeAgent(start.ServerAddress);
            agent.OnComplete += (sender, bookmarks, cancelled, error) =>
            {
                VBookmarkResume own = bookmarks.Find(b => String.Equals(b.PlayerSwSerialNo, (swSerialNo ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
                StartParameters resume = own == null ? null : StartParameters.FromBookmark(swSerialNo, start.ProgramGuid, own);
                if (resume != null && resume.StartBookmark != null) found(resume.StartBookmark);
            };
            agent.FetchList(start.VMediumEnvelope.Medium.Guid);
        }

        /// <summary>
        /// A create row of the bookmark dialog (VBookmarkConverter: position 0 the start bookmark,
        /// -1 a new one) as a bookmark at the point; the program's bookmarks are saved on the media
        /// server.
        /// </summary>
        public static void Create(AMSServerAddress server, VProgram program, VBookmark row, VBookmarkData point, string description,
                                       EditVideoAgent<VProgram>.CompleteDelegate done)
        {
            var bookmark = new VBookmark
            {
                Type = point.Type,
                Title = point.Title,
                Position = point.Position,
                Audio = point.Audio,
                Subpic = point.Subpic,
                Location = TimeSpan.FromTicks(point.Position),
                Description = description
            };
            if (row.Position == 0) program.Bookmarks.Start = bookmark;
            else program.Bookmarks.Add(bookmark);

            var agent = new EditVideoAgent<VProgram>(server);
            agent.OnComplete += done;
            agent.StartEdit(new List<Guid> { program.Guid }, null, null, program.Bookmarks);
        }
    }
}
