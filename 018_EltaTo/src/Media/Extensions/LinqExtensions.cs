using System;
using System.Collections.Generic;

using EltaTo.Media.Generic;

namespace EltaTo.Media.Extensions {
	/// <summary>
	/// Query helpers for categories, genres and participants.
	/// </summary>
	public static class LinqExtensions {
		/// <summary>
		/// Determines whether a category with the given name is in the sequence.
		/// </summary>
		public static bool Contains(this IEnumerable<CategoryInSomething> source, string name, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase) {
			// A null sequence is rejected at once; an empty sequence simply yields false.
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			// An empty name counts as missing, so it throws the same exception as null.
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}

			foreach (CategoryInSomething category in source) {
				// Ordinal, case-insensitive matching is the default, so "Drama" matches "drama".
				if (category.Name.Equals(name, stringComparison)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether a genre with the given name is in the sequence.
		/// </summary>
		public static bool Contains(this IEnumerable<GenreInSomething> source, string name, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}

			foreach (GenreInSomething genre in source) {
				if (genre.Name.Equals(name, stringComparison)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether a participant with the given name is in the sequence.
		/// If kind is Unknown the kind of the participant is not checked.
		/// </summary>
		public static bool Contains(this IEnumerable<ParticipantInSomething> source, string name, ParticipantKind kind = ParticipantKind.Unknown, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}

			foreach (ParticipantInSomething participant in source) {
				// Unknown acts as a wildcard: any participant whose Part.Name matches counts,
				// whatever its kind.
				if (kind == ParticipantKind.Unknown) {
					if (participant.Part.Name.Equals(name, stringComparison)) {
						return true;
					}
				} else if (participant.Kind == kind && participant.Part.Name.Equals(name, stringComparison)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts the participants of the given kind.
		/// </summary>
		public static int Count(this IEnumerable<ParticipantInSomething> source, ParticipantKind kind) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			int count = 0;
			foreach (ParticipantInSomething participant in source) {
				if (participant.Kind == kind) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the participants of the given kind.
		/// </summary>
		public static IEnumerable<ParticipantInSomething> OfKind(this IEnumerable<ParticipantInSomething> source, ParticipantKind kind) {
			// Because this is an iterator, the null check runs only when enumeration starts, not
			// when OfKind is called.
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			foreach (ParticipantInSomething participant in source) {
				if (participant.Kind == kind) {
					yield return participant;
				}
			}
		}

		/// <summary>
		/// Returns a list of the participants of the given kind.
		/// </summary>
		public static List<ParticipantInSomething> ToList(this IEnumerable<ParticipantInSomething> source, ParticipantKind kind) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			// A fresh list is built on every call, so changing it leaves the source untouched.
			List<ParticipantInSomething> list = new List<ParticipantInSomething>();
			foreach (ParticipantInSomething participant in source) {
				if (participant.Kind == kind) {
					list.Add(participant);
				}
			}
			return list;
		}
	}
}
