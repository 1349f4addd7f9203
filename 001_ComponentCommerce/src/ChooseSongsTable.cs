/*
 * Describes a five-column table for picking content: song, artist, type, creation date and an
 * empty choose column. Each method switches on the same index constants and throws
 * ArgumentException for an unknown column. The date cell is rebuilt from how long ago the content
 * was added.
 */
using System;

namespace Component_Commerce {

    public class ChooseSongsTable : TableViewAdapter {

        private const int SongIndex   = 0;
        private const int ArtistIndex = 1;
        private const int TypeIndex   = 2;
        private const int DateIndex   = 3;
        private const int ChooseIndex = 4;

        /// <summary>
        /// The constructor is private and passes the column count of 5, which GetColumnCount also
        /// returns.
        /// </summary>
        public static readonly ChooseSongsTable Instance = new ChooseSongsTable();
        
        private readonly ContentState state;

        private ChooseSongsTable() : base(5) {}

        public override int GetColumnCount() {
            return 5;
        }

        public override string GetHeaderLabelForColumn(int column) {
            switch (column) {
                case SongIndex:
                    return (string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME);
                case ArtistIndex:
                    return (string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SELLER_PROFESSION);
                case DateIndex:
                    return "date created";
                case TypeIndex:
                    return "type";
                case ChooseIndex:
                    return string.Empty;
                default:
                    throw new ArgumentException();
            }
        }
        
        public override bool GetIsSizeRelativeForColumn(int column)
        {
            switch (column) {
                case SongIndex:
                    return true;
                case ArtistIndex:
                    return true;
                case DateIndex:
                    return false;
                case TypeIndex:
                    return true;
                case ChooseIndex:
                    return false;
                default:
                    throw new ArgumentException();
            }
        }
        
        public override bool GetIsTextCenteredForColumn(int column)
        {
            switch (column) {
                case SongIndex:
                    return false;
                case ArtistIndex:
                    return false;
                case DateIndex:
                    return true;
                case TypeIndex:
                    return false;
                case ChooseIndex:
                    return false;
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
                case DateIndex:
                    // The cell shows the derived calendar date, not the elapsed span.
                    return GetDateFormat(cont.ElapsedTimeSinceAdded);
                case TypeIndex:
                    return cont.IsLesson ? "lesson" : "request";
                case ChooseIndex:
                    return string.Empty;
                default:
                    throw new ArgumentException();
            }
        }


        /// <summary>
        /// Relative columns return fractions (Song 0.65, Artist 0.35, Type 0.35), and fixed columns
        /// return widths (Date 220, Choose 50). This matches GetIsSizeRelativeForColumn.
        /// </summary>
        public override float GetSizeForColumn(int column) {
            switch (column) {
                case SongIndex:
                    return 0.65f;
                case ArtistIndex:
                    return 0.35f;
                case DateIndex:
                    return 220;
                case TypeIndex:
                    return 0.35f;
                case ChooseIndex:
                    return 50;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Subtracts the elapsed span from the current local time to recover the date the item was
        /// added, then formats it as day, abbreviated month and year. The month name follows the
        /// current culture.
        /// </summary>
        private string GetDateFormat(TimeSpan elapsedTime) 
        {
            return (System.DateTime.Now - elapsedTime).ToString("dd MMM yyyy");
        }
    }

}
