using System;
using System.Xml;

using Alvotor.Utilities.Extensions;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.Media.Extensions
{
	/// <summary>
	/// Reads and writes the media model's values as XML attributes and elements (the medium
	/// metadata files). Plain types (bool, int, Guid, dates, text) are in Alvotor.Utilities.Extensions.
	/// SetElement_As* appends a child element of the given name; GetElement_As* reads the child of
	/// that name if there is one, otherwise the element itself.
	/// </summary>
	public static class MediaXmlElementExtensions {
		#region Attributes

		public static void SetAttribute_AsAspectRatio(this XmlElement element, string name, AspectRatio value) {
			element.SetAttribute(name, AspectRatioHelper.ToString(value));
		}

		public static AspectRatio GetAttribute_AsAspectRatio(this XmlElement element, string name) {
			return AspectRatioHelper.Parse(element.GetAttribute(name));
		}

		public static void SetAttribute_AsAudienceRating(this XmlElement element, string name, AudienceRating value) {
			element.SetAttribute(name, AudienceRatingHelper.ToString(value));
		}

		public static AudienceRating GetAttribute_AsAudienceRating(this XmlElement element, string name) {
			return AudienceRatingHelper.Parse(element.GetAttribute(name));
		}

		public static void SetAttribute_AsMediumKind(this XmlElement element, string name, MediumKind value) {
			element.SetAttribute(name, MediumKindHelper.ToString(value));
		}

		public static MediumKind GetAttribute_AsMediumKind(this XmlElement element, string name) {
			return MediumKindHelper.Parse(element.GetAttribute(name));
		}

		public static void SetAttribute_AsZoomMode(this XmlElement element, string name, ZoomMode value) {
			element.SetAttribute(name, ZoomModeHelper.ToString(value));
		}

		public static ZoomMode GetAttribute_AsZoomMode(this XmlElement element, string name) {
			return ZoomModeHelper.Parse(element.GetAttribute(name));
		}

		public static void SetAttribute_AsParticipantKind(this XmlElement element, string name, ParticipantKind value) {
			element.SetAttribute(name, ParticipantKindHelper.ToString(value));
		}

		public static ParticipantKind GetAttribute_AsParticipantKind(this XmlElement element, string name) {
			return ParticipantKindHelper.Parse(element.GetAttribute(name));
		}

		public static void SetAttribute_AsReleaseDate(this XmlElement element, string name, ReleaseDate value) {
			element.SetAttribute(name, value == null ? "" : value.ToString());
		}

		public static ReleaseDate GetAttribute_AsReleaseDate(this XmlElement element, string name) {
			string s = element.GetAttribute(name);
			if (string.IsNullOrEmpty(s)) return new ReleaseDate(0, 0, 0);
			return new ReleaseDate(s);
		}

		#endregion

		#region Elements

		private static XmlElement AppendChild(XmlElement parent, string name) {
			XmlElement child = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(child);
			return child;
		}

		private static XmlElement Source(XmlElement element, string name) {
			XmlElement child = element.GetChildElement(name);
			return child ?? element;
		}

		public static XmlElement SetElement_AsDiscIdentifier(this XmlElement parent, DiscIdentifier discId, string name) {
			XmlElement xe = AppendChild(parent, name);
			xe.SetAttribute("kind", discId.Kind.ToString());
			xe.SetAttribute("id", discId.Identifier);
			return xe;
		}

		public static DiscIdentifier GetElement_AsDiscIdentifier(this XmlElement element, string name) {
			XmlElement xe = Source(element, name);
			return new DiscIdentifier(xe.GetAttribute("id"), xe.GetAttribute("kind").TryParse(DiscIDKind.Unknown, true));
		}

		public static XmlElement SetElement_AsVideoBookmark(this XmlElement parent, VBookmark bookmark, string name) {
			XmlElement xe = AppendChild(parent, name);
			xe.SetAttribute_AsGuid("guid", bookmark.ID);
			xe.SetAttribute("type", bookmark.Type.ToString());
			xe.SetAttribute_AsInt("title", bookmark.Title);
			xe.SetAttribute_AsLong("position", bookmark.Position);
			xe.SetAttribute_AsInt("audio", bookmark.Audio);
			xe.SetAttribute_AsInt("subpic", bookmark.Subpic);
			xe.SetAttribute("msdvd", bookmark.MSDvdBookmark ?? "");
			xe.SetAttribute("location", XmlConvert.ToString(bookmark.Location));
			xe.SetText(bookmark.Description);
			return xe;
		}

		public static VBookmark GetElement_AsVideoBookmark(this XmlElement element, string name) {
			XmlElement xe = Source(element, name);
			VBookmark bookmark = new VBookmark();
			bookmark.ID = xe.GetAttribute_AsGuid("guid");
			bookmark.Type = xe.GetAttribute("type").TryParse(VBookmarkType.Unknown, true);
			bookmark.Title = xe.GetAttribute_AsInt("title", 0);
			bookmark.Position = xe.GetAttribute_AsLong("position", 0L);
			bookmark.Audio = xe.GetAttribute_AsInt("audio", 0);
			bookmark.Subpic = xe.GetAttribute_AsInt("subpic", 0);
			bookmark.MSDvdBookmark = xe.GetAttribute("msdvd");
			try { bookmark.Location = XmlConvert.ToTimeSpan(xe.GetAttribute("location")); }
			catch (FormatException) { bookmark.Location = TimeSpan.Zero; }
			bookmark.Description = xe.GetText();
			return bookmark;
		}

		public static XmlElement SetElement_AsCategoryInSomething(this XmlElement parent, CategoryInSomething category, string name) {
			XmlElement xe = AppendChild(parent, name);
			xe.SetAttribute("name", category.Name);
			xe.SetAttribute_AsInt("rank", category.Rank);
			return xe;
		}

		public static XmlElement SetElement_AsGenreInSomething(this XmlElement parent, GenreInSomething genre, string name) {
			XmlElement xe = AppendChild(parent, name);
			xe.SetAttribute("name", genre.Name);
			xe.SetAttribute_AsInt("rank", genre.Rank);
			return xe;
		}

		public static XmlElement SetElement_AsParticipantInSomething(this XmlElement parent, ParticipantInSomething participant, string name) {
			XmlElement xe = AppendChild(parent, name);
			xe.SetAttribute("name", participant.Part == null ? "" : participant.Part.Name);
			xe.SetAttribute_AsParticipantKind("kind", participant.Kind);
			xe.SetAttribute_AsInt("rank", participant.Rank);
			return xe;
		}

		#endregion
	}
}
