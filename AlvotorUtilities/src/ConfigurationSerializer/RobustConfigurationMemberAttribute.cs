using System;

namespace Alvotor.Utilities.ConfigurationSerializer {
	/// <summary>
	/// Marks a property or field that the RobustConfigurationSerializer writes and reads.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RobustConfigurationMemberAttribute : Attribute {
		/// <summary>
		/// Element name; the member name when not set.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Written as an XML comment in front of the element, for people editing the file.
		/// </summary>
		public string HelpText { get; set; }
	}
}
