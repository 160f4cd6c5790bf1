/*
 * Holds one medium with its programs and series, looks them up by guid or by numeric id, and
 * writes the set to an XML file. Write(FileInfo) indexes Programs and Series by guid and hands
 * both maps to the static Write. That method walks the medium's own list of program guids, so the
 * medium decides which programs are written and in what order. GenerateAggregate fills the lazily
 * created Aggregate from Programs and then lets the medium aggregate itself. The two static sorts
 * put bundles in order of how well each medium matches a set of disc identifiers, best first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Alvotor.Utilities.Extensions;
using System.Security.Cryptography;
using EltaTo.Media.Extensions;
using System.Xml;
using System.Runtime.Serialization;

namespace EltaTo.Media.Video
{
  [DataContract(Name = "VMediumBundle", Namespace = "http://www.alvotor.com/ams/2012")]
  public class VMediumBundle
  {
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string _iwsLevel = "";
    private VMedium _medium;
    private List<VProgram> _programs;
    private List<VSeries> _series;
    private VProgramAggregateInformation _aggregate;

    [DataMember]
    public VMedium Medium { get { return _medium; } set { _medium = value; } }

    [DataMember]
    public List<VProgram> Programs { get { if (_programs == null) _programs = new List<VProgram>(); return _programs; } set { _programs = value; } }

    /// <summary>
    /// Linear scan that returns the first program with the guid, so with duplicate guids the
    /// earlier one wins; null when nothing matches.
    /// </summary>
    private VProgram GetProgram(Guid guid)
    {
      foreach (VProgram vprogram in Programs)
      {
        if (vprogram.Guid.Equals(guid)) return vprogram;
      }
      return null;
    }

    public VProgram FindProgramByGuid(Guid guid)
    {
      return GetProgram(guid);
    }

    /// <summary>
    /// Same first-match scan as the guid lookup, keyed on VDBID instead; null when no program
    /// carries the id.
    /// </summary>
    public VProgram FindProgramByVdbId(long vdbid)
    {
      foreach (VProgram vprogram in Programs)
      {
        if (vprogram.VDBID.Equals(vdbid)) return vprogram;
      }
      return null;
    }

    [DataMember]
    public List<VSeries> Series { get { if (_series == null) _series = new List<VSeries>(); return _series; } set { _series = value; } }

    private VSeries GetSeries(Guid guid)
    {
      foreach (VSeries vseries in Series)
      {
        if (vseries.Guid.Equals(guid)) return vseries;
      }
      return null;
    }

    public VSeries FindSeriesByGuid(Guid guid)
    {
      return GetSeries(guid);
    }

    public VSeries FindSeriesByVdbId(long vdbid)
    {
      foreach (VSeries vseries in Series)
      {
        if (vseries.VDBID.Equals(vdbid)) return vseries;
      }
      return null;
    }

    /// <summary>
    /// An empty guid returns 0 at once, so programs without a series are never counted as one.
    /// Example: programs with series S, S and T give 2 for S.
    /// </summary>
    public int NumberOfProgramsInTheSeries(Guid seriesGuid)
    {
      int number = 0;
      if (seriesGuid.Equals(Guid.Empty)) return number;
      foreach (VProgram vprogram in Programs)
      {
        if (vprogram.Series.Equals(seriesGuid)) number++;
      }
      return number;
    }

    [DataMember]
    public string IwsLevel { get { return _iwsLevel; } set { _iwsLevel = value; } }

    /// <summary>
    /// Created on first read and carries no DataMember, so it is not part of the data contract and
    /// must be rebuilt with GenerateAggregate.
    /// </summary>
    public VProgramAggregateInformation Aggregate { get { if (_aggregate == null) _aggregate = new VProgramAggregateInformation(); return _aggregate; } }

    public void GenerateAggregate()
    {
      DateTime _Created;
      DateTime _Edited;
      DateTime _Expires;
      bool _AggregateThreeD;
      // The out values are discarded; only what Aggregate stores on itself is kept.
      Aggregate.Aggregate(Programs, out _Created, out _Edited, out _Expires, out _AggregateThreeD);
      // The medium is aggregated only when one is set; the program aggregate above runs
      // regardless.
      if (Medium != null) Medium._Aggregate(Programs);
    }

    /// <summary>
    /// Write-only: stamps every program's Created and Edited with the same value.
    /// </summary>
    public DateTime Created
    {
      set
      {
        if (Programs != null) foreach (VProgram vprogram in Programs) { vprogram.Created = value; vprogram.Edited = value; }
      }
    }

    public bool IsValid()
    {
      // Requires a medium, at least one program and at least one series, but does not check that
      // they refer to each other.
      if (Medium == null) return false; if (Programs.Count <= 0) return false; if (Series.Count <= 0) return false;
      return true;
    }

    public void Write(FileInfo file)
    {
      Dictionary<Guid, VProgram> ps = new Dictionary<Guid, VProgram>();
      // Dictionary.Add throws on a repeated key, so two programs or two series sharing a guid stop
      // Write before the file is touched.
      foreach (VProgram vprogram in Programs) { ps.Add(vprogram.Guid, vprogram); }
      Dictionary<Guid, VSeries> ss = new Dictionary<Guid, VSeries>();
      foreach (VSeries vseries in Series) { ss.Add(vseries.Guid, vseries); }
      Write(Medium, ps, ss, file);
    }

    /// <summary>
    /// Only medium and file are checked for null; the two maps are used as given.
    /// </summary>
    public static void Write(VMedium medium, Dictionary<Guid, VProgram> programList, Dictionary<Guid, VSeries> seriesList, FileInfo file)
    {
      if (medium == null) throw new ArgumentNullException("medium");
      if (file == null) throw new ArgumentNullException("file");
      XmlDocument xdoc = new XmlDocument();
      // With whitespace preserved, Save adds no indentation of its own.
      xdoc.PreserveWhitespace = true;
      XmlElement xe = xdoc.CreateElement("medium"); xdoc.AppendChild(xe);
      xe.SetAttribute_AsGuid("guid", medium.Guid);
      xe.SetAttribute_AsDTS("edited", medium.Edited);
      xe.SetAttribute("artmd5", medium.ArtMD5);
      xe.SetAttribute_AsLong("vdbid", medium.VDBID);
      xe.SetAttribute("title", medium.Title);
      xe.SetAttribute("display", medium.TitleDisplay);
      xe.SetAttribute_AsMediumKind("kind", medium.Kind);
      xe.SetAttribute("regions", medium.RegionIDs);
      xe.SetAttribute_AsInt("discnumber", medium.DiscNumber);
      xe.SetAttribute("discside", medium.DiscSide);
      xe.SetAttribute_AsInt("disccount", medium.DiscCount);
      // The discids element is emitted only when the medium has at least one identifier.
      if (medium.DiscIDs != null && medium.DiscIDs.Count > 0)
      {
        XmlElement xdiscids = xdoc.CreateElement("discids"); xe.AppendChild(xdiscids);
        foreach (DiscIdentifier discid in medium.DiscIDs) { xdiscids.SetElement_AsDiscIdentifier(discid, "discid"); }
      }
      // Output order follows the medium's guid list, not the order of the maps.
      foreach (Guid guid in medium.Programs)
      {
        VProgram vprogram = null;
        if (programList.ContainsKey(guid)) vprogram = programList[guid];
        VSeries vseries = null;
        if (vprogram != null && seriesList.ContainsKey(vprogram.Series)) vseries = seriesList[vprogram.Series];
        // A guid with no matching program, or whose program's series is not in the map, is skipped
        // without error. Example: a medium listing three guids where one has no series writes two
        // program elements.
        if (vprogram != null && vseries != null)
        {
          XmlElement xprogram = xdoc.CreateElement("program"); xe.AppendChild(xprogram);
          xprogram.SetAttribute_AsGuid("guid", vprogram.Guid);
          xprogram.SetAttribute_AsDTS("created", vprogram.Created);
          xprogram.SetAttribute_AsDTS("edited", vprogram.Edited);
          // DateTime.MinValue is treated as no expiry and written as the literal "never" instead
          // of a timestamp.
          if (vprogram.Expires == DateTime.MinValue)
            xprogram.SetAttribute("expires", "never");
          else
            xprogram.SetAttribute_AsDTS("expires", vprogram.Expires);
          xprogram.SetAttribute_AsBool("visible", vprogram.Visible);
          xprogram.SetAttribute("artmd5", vprogram.ArtMD5);
          xprogram.SetAttribute_AsLong("vdbid", vprogram.VDBID);
          xprogram.SetAttribute("title", vprogram.TitleSort);
          xprogram.SetAttribute("display", vprogram.TitleDisplay);
          xprogram.SetAttribute("cutname", vprogram.TitleCutName);
          xprogram.SetAttribute_AsAspectRatio("discAR", vprogram.DiscAspectRatio);
          xprogram.SetAttribute_AsAspectRatio("videoAR", vprogram.VideoAspectRatio);
          xprogram.SetAttribute_AsAudienceRating("rating", vprogram.AudienceRating);
          xprogram.SetAttribute_AsAudienceRating("userrating", vprogram.AudienceRatingUser);
          xprogram.SetAttribute_AsReleaseDate("released", vprogram.ReleaseDate);
          xprogram.SetAttribute_AsInt("runtime", vprogram.RunningTime);
          xprogram.SetAttribute_AsDouble("season", vprogram.Season);
          xprogram.SetAttribute_AsDouble("episode", vprogram.Episode);
          xprogram.SetAttribute_AsInt("stars", vprogram.StarRating);
          xprogram.SetAttribute("studio", vprogram.Studio);
          xprogram.SetAttribute_AsBool("threeD", vprogram.ThreeD);
          xprogram.SetAttribute_AsBool("bonus", vprogram.Bonus);
          xprogram.SetAttribute_AsZoomMode("zoommode", vprogram.ZoomMode);
          xprogram.SetAttribute_AsInt("zoomlevel", vprogram.ZoomLevel);
          // Plot, summary and review elements are always written, whatever their text.
          XmlElement xplot = xdoc.CreateElement("plot"); xprogram.AppendChild(xplot);
          xplot.SetText(vprogram.Plot);
          xplot = xdoc.CreateElement("summary"); xprogram.AppendChild(xplot);
          xplot.SetAttribute("source", vprogram.PlotSummarySource);
          xplot.SetText(vprogram.PlotSummary);
          xplot = xdoc.CreateElement("review"); xprogram.AppendChild(xplot);
          xplot.SetText(vprogram.Review);
          // The bookmarks element appears whenever Bookmarks is set, even with an empty list; the
          // start child only when Start is set.
          if (vprogram.Bookmarks != null)
          {
            XmlElement xbookmarks = xdoc.CreateElement("bookmarks"); xprogram.AppendChild(xbookmarks);
            if (vprogram.Bookmarks.Start != null) xbookmarks.SetElement_AsVideoBookmark(vprogram.Bookmarks.Start, "start");
            foreach (Bookmarks.VBookmark bookmark in vprogram.Bookmarks.List) { xbookmarks.SetElement_AsVideoBookmark(bookmark, "bookmark"); }
          }
          // Categories, genres and participants each get a wrapper element only when their list is
          // non-empty.
          if (vprogram.Categories != null && vprogram.Categories.Count > 0)
          {
            XmlElement xcategories = xdoc.CreateElement("categories"); xprogram.AppendChild(xcategories);
            foreach (Generic.CategoryInSomething category in vprogram.Categories) { xcategories.SetElement_AsCategoryInSomething(category, "category"); }
          }
          if (vprogram.Genres != null && vprogram.Genres.Count > 0)
          {
            XmlElement xgenres = xdoc.CreateElement("genres"); xprogram.AppendChild(xgenres);
            foreach (Generic.GenreInSomething genre in vprogram.Genres) { xgenres.SetElement_AsGenreInSomething(genre, "genre"); }
          }
          if (vprogram.Participants != null && vprogram.Participants.Count > 0)
          {
            XmlElement xparticipants = xdoc.CreateElement("participants"); xprogram.AppendChild(xparticipants);
            foreach (Generic.ParticipantInSomething participant in vprogram.Participants) { xparticipants.SetElement_AsParticipantInSomething(participant, "participant"); }
          }
          // Series data is nested inside each program, so a series shared by two programs is
          // written twice.
          XmlElement xseries = xdoc.CreateElement("series"); xprogram.AppendChild(xseries);
          xseries.SetAttribute_AsDTS("edited", vseries.Edited);
          xseries.SetAttribute("artmd5", vseries.ArtMD5);
          xseries.SetAttribute_AsLong("vdbid", vseries.VDBID);
          xseries.SetAttribute("title", vseries.Title);
          xseries.SetAttribute("display", vseries.TitleDisplay);
          XmlElement xdescription = xdoc.CreateElement("description"); xseries.AppendChild(xdescription);
          xdescription.SetAttribute("source", vseries.DescriptionSource);
          xdescription.SetText(vseries.Description);
        }
      }
      // Saves to the file's full path, replacing any existing file there.
      xdoc.Save(file.FullName);
    }

    #region - delegate for sorting bundles -

    /// <summary>
    /// Comparing bundle2's score to bundle1's sorts in descending order. Example: scores 1 and 3
    /// put the score-3 bundle first. Null or empty ids leave the array untouched. Pairs involving a
    /// null bundle or medium compare as equal, and equal scores may be reordered because Array.Sort
    /// is not stable.
    /// </summary>
    public static void SortByMatchingIDs(VMediumBundle[] bundles, List<DiscIdentifier> ids)
    {
      if (bundles == null) return;
      if (ids == null || ids.Count <= 0) return;
      Array.Sort<VMediumBundle>(bundles, delegate(VMediumBundle bundle1, VMediumBundle bundle2)
      {
        if (bundle1 == null || bundle1.Medium == null || bundle2 == null || bundle2.Medium == null) return 0;
        return bundle2.Medium.MatchScore(ids).CompareTo(bundle1.Medium.MatchScore(ids));
      }
      );
    }

    /// <summary>
    /// List form with the same descending order and the same handling of null bundles and empty
    /// ids.
    /// </summary>
    public static void SortByMatchingIDs(List<VMediumBundle> bundles, List<DiscIdentifier> ids)
    {
      if (bundles == null) return;
      if (ids == null || ids.Count <= 0) return;
      bundles.Sort(delegate(VMediumBundle bundle1, VMediumBundle bundle2)
      {
        if (bundle1 == null || bundle1.Medium == null || bundle2 == null || bundle2.Medium == null) return 0;
        return bundle2.Medium.MatchScore(ids).CompareTo(bundle1.Medium.MatchScore(ids));
      }
      );
    }

    #endregion
  }
}
