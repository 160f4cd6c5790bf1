using System;
using System.Globalization;
using System.Xml;

namespace Alvotor.Utilities.Extensions {
	/// <summary>
	/// Typed attribute and text access for XmlElement. Values are written culture invariant;
	/// DTS (date-time stamp) uses the round-trip format.
	/// </summary>
	public static class XmlElementExtensions {
		public static void SetAttribute_AsBool(this XmlElement element, string name, bool value) {
			element.SetAttribute(name, XmlConvert.ToString(value));
		}

		public static void SetAttribute_AsInt(this XmlElement element, string name, int value) {
			element.SetAttribute(name, XmlConvert.ToString(value));
		}

		public static void SetAttribute_AsLong(this XmlElement element, string name, long value) {
			element.SetAttribute(name, XmlConvert.ToString(value));
		}

		public static void SetAttribute_AsDouble(this XmlElement element, string name, double value) {
			element.SetAttribute(name, XmlConvert.ToString(value));
		}

		public static void SetAttribute_AsGuid(this XmlElement element, string name, Guid value) {
			element.SetAttribute(name, value.ToString());
		}

		public static void SetAttribute_AsDTS(this XmlElement element, string name, DateTime value) {
			element.SetAttribute(name, value.ToString("o", CultureInfo.InvariantCulture));
		}

		public static bool GetAttribute_AsBool(this XmlElement element, string name, bool defaultValue) {
			bool result;
			string s = element.GetAttribute(name);
			if (Boolean.TryParse(s, out result))
				return result;
			if (s == "1") return true;
			if (s == "0") return false;
			return defaultValue;
		}

		public static int GetAttribute_AsInt(this XmlElement element, string name, int defaultValue) {
			int result;
			return Int32.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static long GetAttribute_AsLong(this XmlElement element, string name, long defaultValue) {
			long result;
			return Int64.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static double GetAttribute_AsDouble(this XmlElement element, string name, double defaultValue) {
			double result;
			return Double.TryParse(element.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static Guid GetAttribute_AsGuid(this XmlElement element, string name) {
			Guid result;
			return Guid.TryParse(element.GetAttribute(name), out result) ? result : Guid.Empty;
		}

		public static DateTime GetAttribute_AsDTS(this XmlElement element, string name, DateTime defaultValue) {
			DateTime result;
			return DateTime.TryParse(element.GetAttribute(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : defaultValue;
		}

		/// <summary>
		/// Replaces the element's content by the text (null gives an empty element).
		/// </summary>
		public static void SetText(this XmlElement element, string text) {
			element.InnerText = text ?? String.Empty;
		}

		public static string GetText(this XmlElement element) {
			return element.InnerText;
		}

		/// <summary>
		/// The first child element of that name, or null.
		/// </summary>
		public static XmlElement GetChildElement(this XmlElement element, string name) {
			foreach (XmlNode node in element.ChildNodes) {
				if (node.NodeType == XmlNodeType.Element && node.Name == name)
					return (XmlElement)node;
			}
			return null;
		}
	}
}
