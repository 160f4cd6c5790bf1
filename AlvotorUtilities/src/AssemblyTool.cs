using System;
using System.Reflection;

namespace Alvotor.Utilities {
	/// <summary>
	/// Reads the version and the descriptive attributes of an assembly.
	/// </summary>
	public class AssemblyTool {
		/// <summary>
		/// Null takes the entry assembly (the calling one when there is none).
		/// </summary>
		public AssemblyTool(Assembly asm = null) {
			Asm = asm ?? Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
		}

		public Assembly Asm { get; private set; }

		public string Version { get { return Asm.GetName().Version.ToString(); } }

		public string Title { get { return Get<AssemblyTitleAttribute>(a => a.Title); } }

		public string Product { get { return Get<AssemblyProductAttribute>(a => a.Product); } }

		public string Copyright { get { return Get<AssemblyCopyrightAttribute>(a => a.Copyright); } }

		private string Get<A>(Func<A, string> value) where A : Attribute {
			A attr = (A)Attribute.GetCustomAttribute(Asm, typeof(A));
			return attr == null ? String.Empty : value(attr);
		}
	}
}
