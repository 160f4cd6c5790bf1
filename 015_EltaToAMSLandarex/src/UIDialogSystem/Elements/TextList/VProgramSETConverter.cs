using EltaTo.Media.Video;
using System.Text;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
	/// <summary>
	/// Converts a program into the text shown for it in a SelectableTextList.
	/// </summary>
	public class VProgramSETConverter : IListItemToStringConverter
	{
		/// <summary>
		/// Converts the specified program into its display text.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>The display text.</returns>
		public string Convert(object obj)
		{
			if (obj == null) return "Unknown";

			// Any non-null object that is not a VProgram throws here.
			VProgram program = (VProgram)obj;

			StringBuilder sb = new StringBuilder();
			sb.Append(program.SeasonAsString);

			// Episode 0 leaves out the episode part, giving "season :  title".
			if (program.Episode != 0)
			{
				sb.Append(" / ");
				sb.Append(program.EpisodeAsString);
			}

			sb.Append(" :  ");
			sb.Append(program.TitleDisplay);

			return sb.ToString();
		}
	}
}
