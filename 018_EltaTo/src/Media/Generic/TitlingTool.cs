using System;

namespace EltaTo.Media.Generic
{
    /// <summary>
    /// Titles in the form used for sorting.
    /// </summary>
    public static class TitlingTool
    {
        private static readonly string[] LEADING_ARTICLES = new string[] { "The ", "A ", "An " };

        /// <summary>
        /// Moves a leading English article to the end ("The Matrix" sorts as "Matrix, The").
        /// </summary>
        public static string StrU_ForSortingPurposes(string title)
        {
            if (String.IsNullOrEmpty(title)) return "";
            string t = title.Trim();
            foreach (string article in LEADING_ARTICLES)
            {
                if (t.Length > article.Length && t.StartsWith(article, StringComparison.OrdinalIgnoreCase))
                    return t.Substring(article.Length).TrimStart() + ", " + t.Substring(0, article.Length - 1);
            }
            return t;
        }
    }
}
