using System;
using System.Net;
using System.Text;

namespace Alvotor.Utilities.About {
	/// <summary>
	/// "About" blocks for the programs' HTTP pages.
	/// </summary>
	public static class Http {
		/// <summary>
		/// An HTML table naming the running program (title, product, version, copyright) and the
		/// machine it runs on.
		/// </summary>
		public static string Type1() {
			AssemblyTool asm = new AssemblyTool();
			StringBuilder sb = new StringBuilder();
			sb.Append("<table>");
			Row(sb, "Program", asm.Title);
			Row(sb, "Product", asm.Product);
			Row(sb, "Version", asm.Version);
			Row(sb, "Copyright", asm.Copyright);
			Row(sb, "Machine", Environment.MachineName);
			Row(sb, "Operating system", Environment.OSVersion.ToString());
			Row(sb, "Runtime", Environment.Version.ToString());
			Row(sb, "Started", System.Diagnostics.Process.GetCurrentProcess().StartTime.ToString("u"));
			sb.Append("</table>");
			return sb.ToString();
		}

		private static void Row(StringBuilder sb, string name, string value) {
			sb.Append("<tr><td><b>").Append(WebUtility.HtmlEncode(name)).Append("</b></td><td>")
			  .Append(WebUtility.HtmlEncode(value ?? String.Empty)).Append("</td></tr>");
		}
	}
}
