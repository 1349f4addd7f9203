/*
 * Describes a three-column table of collections: name, visible artists and an empty edit column.
 * It provides configured header text, sizing and sorting. WorkingInstance and PublishedInstance
 * are separate objects, so each list keeps its own sort column. Sorting here is always ascending
 * and ignores changedSorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Component_Commerce {

    public class CollectionsTable : TableViewAdapter {

        private const int AlbumIndex  = 0;
        private const int ArtistIndex = 1;
        private const int EditIndex   = 2;
        
        /// <summary>
        /// Two instances with the same layout, so one list's currentSortedColumn does not affect
        /// the other.
        /// </summary>
        public static readonly CollectionsTable WorkingInstance = new CollectionsTable();
        public static readonly CollectionsTable PublishedInstance = new CollectionsTable();
        
        private CollectionsTable() : base(3) {}

        public override int GetColumnCount()
        {
            return 3;
        }

        public override string GetHeaderLabelForColumn(int column)
        {
            switch (column) {
                case AlbumIndex:
                    return (string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_COLLECTION_NAME);
                case ArtistIndex:
                    return (string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SELLER_PROFESSION);
                case EditIndex:
                    return string.Empty;
                default:
                    throw new ArgumentException();
            }
        }

        public override bool GetIsSizeRelativeForColumn(int column)
        {
            switch (column) {
                case AlbumIndex:
                    return true;
                case ArtistIndex:
                    return true;
                case EditIndex:
                    return false;
                default:
                    throw new ArgumentException();
            }
        }

        public override bool GetIsTextCenteredForColumn(int column)
        {
            switch (column) {
                case AlbumIndex:
                    return false;
                case ArtistIndex:
                    return false;
                case EditIndex:
                    return false;
                default:
                    throw new ArgumentException();
            }
        }


        public override string GetItemLabelForColumn(object value, int column) {
            Collection col = (Collection) value;
            switch (column) {
                case AlbumIndex:
                    return col.Name;
                case ArtistIndex:
                    // The artist text comes from GetVisibleCollectionArtists().
                    return col.GetVisibleCollectionArtists();
                case EditIndex:
                    return string.Empty;
                default:
                    throw new ArgumentException();
            }
        }

        public override bool GetShouldItemBeInteractive(object value)
        {
            return true;
        }
        

        /// <summary>
        /// Album and artist take 0.65 and 0.35 as relative fractions, and the edit column is fixed
        /// at 70.
        /// </summary>
        public override float GetSizeForColumn(int column) {
            switch (column) {
                case AlbumIndex:
                    return 0.65f;
                case ArtistIndex:
                    return 0.35f;
                case EditIndex:
                    return 70;
                default:
                    throw new ArgumentException();
            }
        }
        
        /// <summary>
        /// There is no inverted direction: every call sorts ascending by the chosen column and
        /// records it in currentSortedColumn.
        /// </summary>
        public override IEnumerable<object> GetSortedSourceForColumn(IEnumerable<object> input, int column, bool changedSorting)
        {
            currentSortedColumn = column;
            switch (column) {
                case AlbumIndex:
                    return input.OrderBy(value => ((Collection) value).Name);
                case ArtistIndex:
                    // Orders by CollectionArtists using that type's default comparer.
                    return input.OrderBy(value => ((Collection) value).CollectionArtists);
                case EditIndex:
                    return input;
                default:
                    throw new ArgumentException();
            }
        }
        
    }

}
