using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Alvotor.Utilities.Extensions {
	/// <summary>
	/// Extension methods for numbers, sequences and the registry.
	/// </summary>
	public static class MiscExtensions {
		/// <summary>
		/// Division that gives the fallback when the divisor is 0.
		/// </summary>
		public static int SafeDivide(this int dividend, int divisor, int fallback) {
			return divisor == 0 ? fallback : dividend / divisor;
		}

		/// <summary>
		/// Division that gives the fallback when the divisor is 0.
		/// </summary>
		public static double SafeDivide(this double dividend, double divisor, double fallback) {
			return divisor == 0 ? fallback : dividend / divisor;
		}

		/// <summary>
		/// True when the value equals any of the values.
		/// </summary>
		public static bool EqualsAny<T>(this T value, IEnumerable<T> values) {
			return values != null && values.Contains(value);
		}

		/// <summary>
		/// True when the sequence holds any of the values.
		/// </summary>
		public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> values, IEqualityComparer<T> comparer = null) {
			if (items == null || values == null)
				return false;
			return items.Intersect(values, comparer ?? EqualityComparer<T>.Default).Any();
		}

		/// <summary>
		/// Writes a string value.
		/// </summary>
		public static void SetStringValue(this RegistryKey key, string name, string value) {
			key.SetValue(name, value, RegistryValueKind.String);
		}
	}
}
