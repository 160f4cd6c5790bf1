using System;

namespace Alvotor.Utilities.ConfigurationSerializer {
	/// <summary>
	/// Marks a class that the RobustConfigurationSerializer writes; Name and Namespace name its XML element.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
	public sealed class RobustConfigurationContractAttribute : Attribute {
		/// <summary>
		/// Element name; the class name when not set.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// XML namespace of the element.
		/// </summary>
		public string Namespace { get; set; }
	}
}
