/*
 * Narrows a category's build pieces to those whose lowercased, localized name or resource names
 * match a search term. Callers fill CurrentPieces, and ApplySearch writes the matches into
 * FilteredPieces. Each piece's search string is built once and cached by prefab name; the cache is
 * cleared when the language changes, because the strings hold localized text. When a new term
 * extends the previous one, only the last result is searched again.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BetterBuildMenu
{
    internal static class PieceSearchFilter
    {
        /// <summary>
        /// Separators for splitting a term into words when not in vanilla mode.
        /// </summary>
        private static readonly char[] s_whitespace = { ' ', '\t', '\n', '\r' };

        public static readonly List<Piece> CurrentPieces = new List<Piece>();
        public static readonly List<Piece> FilteredPieces = new List<Piece>();

        /// <summary>
        /// Built with the search mode in force at the first lookup for that prefab name, and kept
        /// until ResetSearch.
        /// </summary>
        private static readonly Dictionary<string, string> s_searchStrings = new Dictionary<string, string>();
        private static readonly List<Piece> s_matches = new List<Piece>();
        private static readonly StringBuilder s_builder = new StringBuilder();
        /// <summary>
        /// The normalised form of the last applied term. While it is empty, the next search starts
        /// from CurrentPieces.
        /// </summary>
        private static string s_previousTerm = string.Empty;

        /// <summary>
        /// Removing the handler before adding it keeps a repeated call from subscribing it twice.
        /// </summary>
        public static void Initialize()
        {
            Localization.OnLanguageChange -= ResetSearch;
            Localization.OnLanguageChange += ResetSearch;
        }

        public static void Destroy()
        {
            Localization.OnLanguageChange -= ResetSearch;
            CurrentPieces.Clear();
            FilteredPieces.Clear();
            ResetSearch();
        }

        public static void ResetSearch()
        {
            // Clearing the cache makes every string be rebuilt in the new language on its next
            // lookup.
            s_searchStrings.Clear();
            s_previousTerm = string.Empty;
        }

        /// The cached pieces can change without the search box changing. The stored list is reused
        /// for refines, so it must not be used after the category changes.
        public static void ResetSearchTerm()
        {
            s_previousTerm = string.Empty;
        }

        private static void ResetFilteredPieces()
        {
            // An empty term shows every piece of the category.
            FilteredPieces.Clear();
            FilteredPieces.AddRange(CurrentPieces);
            s_previousTerm = string.Empty;
        }

        public static bool TryFindFilteredPieceIndex(Piece piece, out int index)
        {
            if (piece)
            {
                string pieceName = piece.gameObject.name;
                for (int pieceIndex = 0; pieceIndex < FilteredPieces.Count; pieceIndex++)
                {
                    Piece filteredPiece = FilteredPieces[pieceIndex];
                    // Checking the prefab name as well as the reference also finds a different
                    // instance of the same prefab in the list.
                    if (filteredPiece == piece || filteredPiece.gameObject.name == pieceName)
                    {
                        index = pieceIndex;
                        return true;
                    }
                }
            }

            // A null piece, or one not in the list, gives -1.
            index = -1;
            return false;
        }

        public static void ApplySearch(string term)
        {
            if (string.IsNullOrEmpty(term))
            {
                ResetFilteredPieces();
                return;
            }

            // Vanilla strips every space, so "Wood Wall" becomes "woodwall". The other mode trims
            // and splits, so " Wood  Wall " becomes the words "wood" and "wall".
            bool vanillaSearch = MainConfig.searchMode.Value == MainConfig.SearchMode.Vanilla;
            string normalised = vanillaSearch
                ? term.Replace(" ", string.Empty).ToLowerInvariant()
                : term.Trim().ToLowerInvariant();
            string[] words = vanillaSearch
                ? null
                : normalised.Split(s_whitespace, StringSplitOptions.RemoveEmptyEntries);

            // A term made only of spaces counts as empty.
            if (normalised.Length == 0 || (!vanillaSearch && words.Length == 0))
            {
                ResetFilteredPieces();
                return;
            }

            // Skipping an unchanged term avoids rescanning on every keystroke that does not change
            // the normalised text.
            if (normalised == s_previousTerm)
            {
                return;
            }

            // Adding characters can only narrow the result, so the filtered list is refined rather than started over.
            List<Piece> source = s_previousTerm.Length > 0 && normalised.StartsWith(s_previousTerm, StringComparison.Ordinal)
                ? FilteredPieces
                : CurrentPieces;

            // Matches go into a separate list because the source may be FilteredPieces itself,
            // which is cleared only once the scan is done.
            s_matches.Clear();
            foreach (Piece piece in source)
            {
                if (Matches(GetSearchString(piece, vanillaSearch), normalised, words))
                {
                    s_matches.Add(piece);
                }
            }

            FilteredPieces.Clear();
            FilteredPieces.AddRange(s_matches);
            s_matches.Clear();
            s_previousTerm = normalised;
        }

        private static bool Matches(string searchString, string term, string[] words)
        {
            // Vanilla searches for the whole term anywhere in the string.
            if (words == null)
            {
                return searchString.IndexOf(term, StringComparison.Ordinal) >= 0;
            }

            // Every word must appear somewhere, in any order, so "wall wood" matches "wood wall".
            // Words can also match in different names.
            foreach (string word in words)
            {
                if (searchString.IndexOf(word, StringComparison.Ordinal) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// Cached by the piece's prefab name.
        private static string GetSearchString(Piece piece, bool stripSpaces)
        {
            string pieceName = piece.gameObject.name;
            if (!s_searchStrings.TryGetValue(pieceName, out string searchString))
            {
                searchString = CreateSearchString(piece, stripSpaces);
                s_searchStrings[pieceName] = searchString;
            }
            return searchString;
        }

        /// The piece's name followed by the names of its resources, each after a '\0' separator so
        /// that a term does not match across two names.
        private static string CreateSearchString(Piece piece, bool stripSpaces)
        {
            // The builder is shared, so only one search string can be built at a time.
            s_builder.Clear();
            AppendLocalized(piece.m_name, stripSpaces);

            if (piece.m_resources != null)
            {
                foreach (Piece.Requirement requirement in piece.m_resources)
                {
                    // Missing requirements and requirements without an item are skipped.
                    if (requirement != null && requirement.m_resItem)
                    {
                        s_builder.Append('\0');
                        AppendLocalized(requirement.m_resItem.m_itemData.m_shared.m_name, stripSpaces);
                    }
                }
            }
            return s_builder.ToString();
        }

        private static void AppendLocalized(string text, bool stripSpaces)
        {
            // In vanilla mode spaces are stripped here too, so the string compares like a term
            // stripped the same way.
            string localized = Localization.instance.Localize(text).ToLowerInvariant();
            s_builder.Append(stripSpaces ? localized.Replace(" ", string.Empty) : localized);
        }
    }
}
