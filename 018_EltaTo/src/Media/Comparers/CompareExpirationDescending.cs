using System;
using System.Collections.Generic;

namespace EltaTo.Media.Comparers {
	/// <summary>
	/// Implements DateTime comparer that compares <see cref="DateTime.MinValue">DateTime.MinValue</see> to a valid date
	/// and is greater and valid.
	/// </summary>
	public class CompareExpirationDescending : IComparer<DateTime> {
		/// <summary>
		/// Compares two objects and returns a value indicating whether one is
		/// less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>
		///		Value  Condition<p />
		///			Less than zero x is less than y <p />
		///			Zero x equals y. <p />
		///			Greater than zero x is greater than y
		/// </returns>
		public int Compare(DateTime x, DateTime y) {
			// This is the same ordering as the ascending comparer: an unset MinValue date sorts
			// after any real date.
			if (x != DateTime.MinValue && y == DateTime.MinValue) {
				return -1; // y is greater than x
			}
			if (x == DateTime.MinValue && y != DateTime.MinValue) {
				return 1; // x is greater than y
			}

			// Real dates are compared with CompareTo in ascending order, so this alone does not
			// reverse the order.
			return x.CompareTo(y);
		}
	}
}
