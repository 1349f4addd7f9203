/*
 * Describes a seven-column table of content items for a TableViewAdapter-based view. It supplies
 * header text, column layout (relative or fixed size, minimum size, centering), cell text read
 * from each Content, and sorting. Every per-column method maps the column index through the same
 * constants and throws ArgumentException for any index outside 0 to 6. Sorting keeps state between
 * calls in the inherited invertedSort and currentSortedColumn fields, so clicking the same column
 * again reverses the order and clicking a new one starts ascending. The Edit and Publish columns
 * have no text and leave the input order as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Component_Commerce {

    public class AcceptedContentsTable : TableViewAdapter {
        
        /// <summary>
        /// Column positions. Every switch below depends on these values matching the layout order
        /// and the count of 7 that is passed to the base constructor and returned by
        /// GetColumnCount.
        /// </summary>
        private const int SongIndex         = 0;
        private const int ArtistIndex       = 1;
        private const int TypeIndex         = 2;
        private const int TotalPlaysIndex   = 3;
        private const int UniqueUserIndex   = 4;
        private const int EditIndex         = 5;
        private const int PublishIndex      = 6;
        
        /// <summary>
        /// The constructor is private, so callers use this one instance, and the sort state it
        /// holds is shared by every view that uses it.
        /// </summary>
        public static readonly AcceptedContentsTable Instance = new AcceptedContentsTable();
        
        private AcceptedContentsTable() : base(7) {}

        public override int GetColumnCount()
        {
            return 7;
        }

        public override string GetHeaderLabelForColumn(int column)
        {
            switch (column) {
                case SongIndex:
                    // The song and artist headers come from CommerceUtility.Intance lookups cast
                    // to string, so their wording comes from configured values rather than fixed
                    // text.
                    return (string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME);
                case ArtistIndex:
                    return (string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SELLER_PROFESSION);
                case TypeIndex:
                    return "type";
                case TotalPlaysIndex:
                    return "plays";
                case UniqueUserIndex:
                    return "users";
                case EditIndex:
                case PublishIndex:
                    // The two button columns have empty headers.
                    return string.Empty;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Only the two button columns report false, so they are the only fixed-size columns.
        /// </summary>
        public override bool GetIsSizeRelativeForColumn(int column)
        {
            switch (column) {
                case SongIndex:
                case ArtistIndex:
                case TypeIndex:
                case TotalPlaysIndex:
                case UniqueUserIndex:
                    return true;
                case EditIndex:
                case PublishIndex:
                    return false;
                default:
                    throw new ArgumentException();
            }
        }

        public override bool GetIsTextCenteredForColumn(int column)
        {
            switch (column) {
                case SongIndex:
                case ArtistIndex:
                case TypeIndex:
                case EditIndex:
                case PublishIndex:
                    return false;
                case TotalPlaysIndex:
                case UniqueUserIndex:
                    return true;
                default:
                    throw new ArgumentException();
            }
        }

        public override string GetItemLabelForColumn(object value, int column) {
            Content cont = (Content) value;
            switch (column) {
                case SongIndex:
                    return cont.Name;
                case ArtistIndex:
                    return cont.artist;
                case EditIndex:
                case PublishIndex:
                    return string.Empty;
                case TypeIndex:
                    // The type cell shows "lesson" when IsLesson is true and "request" otherwise.
                    return cont.IsLesson ? "lesson" : "request";
                case TotalPlaysIndex:
                    return cont.playedTimes.ToString();    
                case UniqueUserIndex:
                    return cont.uniqueUsersPlay.ToString();
                default:
                    throw new ArgumentException();
            }
        }

        public override bool GetShouldItemBeInteractive(object value)
        {
            return true;
        }

        /// <summary>
        /// Minimum widths: the two numeric columns share 75 and the two button columns share 105.
        /// </summary>
        public override float GetMinSizeForColumn(int column)
        {
            switch (column) {
                case SongIndex:
                    return 150.0f;
                case ArtistIndex:
                    return 100.0f;
                case TotalPlaysIndex:
                case UniqueUserIndex:
                    return 75.0f;
                case EditIndex:
                case PublishIndex:
                    return 105.0f;
                case TypeIndex:
                    return 70.0f;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Preferred sizes. Type asks for 80 against its minimum of 70, and the two numeric columns
        /// return 0 here.
        /// </summary>
        public override float GetSizeForColumn(int column) {
            switch (column) {
                case SongIndex:
                    return 150;
                case ArtistIndex:
                    return 100;
                case TotalPlaysIndex:
                case UniqueUserIndex:
                    return 0;
                case EditIndex:
                case PublishIndex:
                    return 105;
                case TypeIndex:
                    return 80;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// changedSorting marks a sort the user requested. When it is false the current direction
        /// is reused, so a refresh keeps the current order.
        /// </summary>
        public override IEnumerable<object> GetSortedSourceForColumn(IEnumerable<object> input, int column, bool changedSorting) {
            // Clicking the column that is already sorted flips the direction, and choosing a
            // different column resets it to ascending. Example: click Song (ascending), click Song
            // again (descending), then click Artist (ascending).
            if(changedSorting)
                invertedSort = currentSortedColumn == column ? !invertedSort : false;
            
            currentSortedColumn = column;
            switch (column) {
                case SongIndex:
                    if (!invertedSort)
                        return input.OrderBy(value => ((Content) value).Name);
                    else
                        return input.OrderByDescending(value => ((Content)value).Name);
                case ArtistIndex:
                    if(!invertedSort)
                        return input.OrderBy(value => ((Content) value).artist);
                    else
                        return input.OrderByDescending(value => ((Content) value).artist);
                case TotalPlaysIndex:
                    if(!invertedSort)
                        return input.OrderBy(value => ((Content) value).NumberBorrows);
                    else
                        return input.OrderByDescending(value => ((Content)value).NumberBorrows);
                case UniqueUserIndex:
                    if (!invertedSort)
                        return input.OrderBy(value => ((Content) value).NumberPurchases);
                    else
                        return input.OrderByDescending(value => ((Content)value).NumberPurchases);
                // A descending order on the bool puts lessons (true) first in the default
                // direction. The inverted direction lists requests first.
                case TypeIndex:
                    if(!invertedSort)
                        return input.OrderByDescending(value => ((Content) value).IsLesson);
                    else
                        return input.OrderBy(value => ((Content)value).IsLesson);
                // Button columns cannot be sorted, but currentSortedColumn has already been set to
                // them above.
                case EditIndex:
                case PublishIndex:
                    return input;
                default:
                    throw new ArgumentException();
            }
        }
        
    }

}
