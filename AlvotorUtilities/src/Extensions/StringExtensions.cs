using System;
using System.Collections.Generic;

namespace Alvotor.Utilities.Extensions {
	/// <summary>
	/// Extension methods for strings.
	/// </summary>
	public static class StringExtensions {
		/// <summary>
		/// Substring from start to the end; an out of range start gives an empty string.
		/// </summary>
		public static string SafeSubstring(this string s, int start) {
			return SafeSubstring(s, start, Int32.MaxValue, String.Empty);
		}

		/// <summary>
		/// Substring with the length clamped to the string; an out of range start gives an empty string.
		/// </summary>
		public static string SafeSubstring(this string s, int start, int length) {
			return SafeSubstring(s, start, length, String.Empty);
		}

		/// <summary>
		/// Substring from start to the end, or the fallback when there is nothing there.
		/// </summary>
		public static string SafeSubstring(this string s, int start, string fallback) {
			return SafeSubstring(s, start, Int32.MaxValue, fallback);
		}

		/// <summary>
		/// Substring with the length clamped to the string, or the fallback when start lies
		/// outside the string or the length is not positive.
		/// </summary>
		public static string SafeSubstring(this string s, int start, int length, string fallback) {
			if (s == null || start < 0 || start >= s.Length || length <= 0)
				return fallback;
			if (length > s.Length - start)
				length = s.Length - start;
			return s.Substring(start, length);
		}

		/// <summary>
		/// True when the string is null, empty or only white space.
		/// </summary>
		public static bool IsNullOrReallyEmpty(this string s) {
			return String.IsNullOrWhiteSpace(s);
		}

		/// <summary>
		/// Returns the text before the first separator and gives the text after it in rest.
		/// Without a separator the whole string is returned and rest is empty.
		/// </summary>
		public static string Pop(this string s, string separator, out string rest) {
			if (s == null) {
				rest = String.Empty;
				return String.Empty;
			}
			int pos = s.IndexOf(separator, StringComparison.Ordinal);
			if (pos < 0) {
				rest = String.Empty;
				return s;
			}
			rest = s.Substring(pos + separator.Length);
			return s.Substring(0, pos);
		}

		/// <summary>
		/// String.Contains with a comparison (net48 has only the ordinal form).
		/// </summary>
		public static bool Contains(this string s, string value, StringComparison comparisonType) {
			return s.IndexOf(value, comparisonType) >= 0;
		}

		/// <summary>
		/// True when the string contains any of the terms.
		/// </summary>
		public static bool ContainsAny(this string s, IEnumerable<string> terms, StringComparison comparisonType) {
			if (s == null || terms == null)
				return false;
			foreach (string term in terms) {
				if (term != null && s.IndexOf(term, comparisonType) >= 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Parses the string as a member of the enum T, or gives the default value.
		/// </summary>
		public static T TryParse<T>(this string value, T defaultValue, bool ignoreCase) where T : struct {
			return EnumExtensions.TryParse<T>(value, defaultValue, ignoreCase);
		}
	}

	/// <summary>
	/// Helpers for enums.
	/// </summary>
	public static class EnumExtensions {
		/// <summary>
		/// Parses the string as a member of the enum T, or gives the default value.
		/// </summary>
		public static T TryParse<T>(string value, T defaultValue, bool ignoreCase) where T : struct {
			T result;
			if (String.IsNullOrEmpty(value) || !Enum.TryParse<T>(value.Trim(), ignoreCase, out result))
				return defaultValue;
			return result;
		}
	}
}
