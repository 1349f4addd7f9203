/*
 * Provides the table adapter for content rows in the Working and ToApprove states. It describes
 * six columns: headers, sizing, alignment, cell text and sorting. Each lookup switches on the
 * column index and throws ArgumentException for an unknown index. The adapter's state only changes
 * the time column's header and the text of its cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Component_MnkEditor;
using Component_MnkPlayer;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class ContentsTable : TableViewAdapter
    {
        #region Parameters

        /// <summary>
        /// The constructor is private, so these two are the only instances. They cover the Working
        /// and ToApprove states.
        /// </summary>
        public readonly static ContentsTable WorkingInstance = new ContentsTable(ContentState.Working);
        public readonly static ContentsTable ToApproveInstance = new ContentsTable(ContentState.ToApprove);    

        /// <summary>
        /// These column indexes, 0 to 5, must match the count of 6 passed to the base constructor
        /// and returned by GetColumnCount.
        /// </summary>
        private const int SongIndex = 0;
        private const int ArtistIndex = 1;
        private const int TypeIndex = 2;
        private const int TimeIndex = 3;
        private const int ExpirationIndex = 4;
        private const int EditIndex = 5;

        /// <summary>
        /// Selects the time-column header. GetTimeHeaderLabel throws for any state other than
        /// Working or ToApprove.
        /// </summary>
        private readonly ContentState state;

        #endregion

        #region Constructors

        private ContentsTable(ContentState state) : base(6)
        {
            this.state = state;
        }

        #endregion

        #region Public Methods

        public override int GetColumnCount()
        {
            return 6;
        }

        public override string GetHeaderLabelForColumn(int column)
        {

            switch (column)
            {
                case (SongIndex):
                    return (string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME);
                case (ArtistIndex):
                    return (string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SELLER_PROFESSION);
                case (TimeIndex):
                    return GetTimeHeaderLabel(state);
                case (ExpirationIndex):
                    return "time left";
                case (TypeIndex):
                    return "type";
                case (EditIndex):
                    return string.Empty;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// A true result means GetSizeForColumn returns a fraction for that column rather than a
        /// fixed width. The song, artist and type columns are relative (0.65, 0.35 and 0.35). Time,
        /// expiration and edit use fixed widths (120, 160 and 40).
        /// </summary>
        public override bool GetIsSizeRelativeForColumn(int column)
        {
            switch (column)
            {
                case (SongIndex):
                    return true;
                case (ArtistIndex):
                    return true;
                case (TimeIndex):
                    return false;
                case (ExpirationIndex):
                    return false;
                case (EditIndex):
                    return false;
                case (TypeIndex):
                    return true;
                default:
                    throw new System.ArgumentException();
            }
        }

        public override bool GetIsTextCenteredForColumn(int column)
        {
            switch (column)
            {
                case (SongIndex):
                    return false;
                case (ArtistIndex):
                    return false;
                case (TimeIndex):
                    return true;
                case (ExpirationIndex):
                    return true;
                case (EditIndex):
                    return false;
                case (TypeIndex):
                    return false;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// The value is cast directly to Content, so a row of any other type throws
        /// InvalidCastException.
        /// </summary>
        public override string GetItemLabelForColumn(object value, int column)
        {
            var content = (Content)value;
            switch (column)
            {
                case (SongIndex):
                    return content.Name;
                case (ArtistIndex):
                    return content.artist;
                case (TimeIndex):
                    return GetTimeItemLabel(content, state);
                case (ExpirationIndex):
                    return GetExpirationItemLabel(content);
                case (EditIndex):
                    return string.Empty;
                case (TypeIndex):
                    return content.IsLesson ? "lesson" : "request";
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Both existing instances hold the Working or ToApprove state, so this returns true for
        /// every row.
        /// </summary>
        public override bool GetShouldItemBeInteractive(object value)
        {
            Content content = (Content)value;
            return content.IsLesson || (state == ContentState.Working || state == ContentState.ToApprove);
        }

        /// <summary>
        /// These minimum widths apply whether a column's size is relative or fixed.
        /// </summary>
        public override float GetMinSizeForColumn(int column)
        {
            switch (column)
            {
                case (SongIndex):
                    return 252f;
                case (ArtistIndex):
                    return 165f;
                case (TimeIndex):
                    return 165f;
                case (ExpirationIndex):
                    return 195f;
                case (EditIndex):
                    return 85f;
                case (TypeIndex):
                    return 50f;
                default:
                    throw new System.ArgumentException();
            }
        }

        public override float GetSizeForColumn(int column)
        {
            switch (column)
            {
                case (SongIndex):
                    return 0.65f;
                case (ArtistIndex):
                    return 0.35f;
                case (TimeIndex):
                    return 120f;
                case (ExpirationIndex):
                    return 160f;
                case(EditIndex):
                    return 40f;
                case (TypeIndex):
                    return 0.35f;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Sorting is toggled by clicking. When changedSorting is true, a second click on the same
        /// column flips invertedSort, and a click on a new column resets it to false. For example,
        /// clicking the song column twice gives ascending names, then descending names. When
        /// changedSorting is false, the current direction is applied again.
        /// </summary>
        public override IEnumerable<object> GetSortedSourceForColumn(IEnumerable<object> input, int column, bool changedSorting)
        {
            // Prevent unecessary call from unity events        
            if (changedSorting)
            {
                invertedSort = currentSortedColumn == column ? !invertedSort : false;      
            }

            currentSortedColumn = column;

            switch (column)
            {
                case (SongIndex):
                    if (invertedSort)
                    {
                        return input.OrderByDescending(value => ((Content)value).Name);
                    }
                    return input.OrderBy(value => ((Content)value).Name);
                case (ArtistIndex):
                    if (invertedSort)
                    {
                        return input.OrderByDescending(value => ((Content)value).artist);
                    }
                    return input.OrderBy(value => ((Content)value).artist);
                // The time, expiration and type columns default to descending, which puts the
                // largest elapsed time, the longest time left and lessons first. The inverted flag
                // turns them ascending.
                case (TimeIndex):
                    if (invertedSort)
                    {
                        return input.OrderBy(value => ((Content)value).ElapsedTimeSinceAdded);
                    }
                    return input.OrderByDescending(value => ((Content)value).ElapsedTimeSinceAdded);
                case (ExpirationIndex):
                    if (invertedSort)
                    {
                        return input.OrderBy(value => ((Content)value).TimeForExpiration);
                    }
                    return input.OrderByDescending(value => ((Content)value).TimeForExpiration);
                case (TypeIndex):
                    if (invertedSort)
                    {
                        return input.OrderBy(value => ((Content)value).IsLesson);
                    }
                    return input.OrderByDescending(value => ((Content)value).IsLesson);
                // The edit column holds no text, so the input order is returned unchanged.
                case (EditIndex):
                    return input;
                default:
                    throw new System.ArgumentException();
            }
        }

        #endregion

        #region Private Methods

        private static string GetTimeHeaderLabel(ContentState state)
        {
            switch (state)
            {
                case ContentState.Working:
                    return "time started";
                case ContentState.ToApprove:
                    return "time submitted";
            }
            throw new System.ArgumentException();
        }

        /// <summary>
        /// An expiration span of -7300 days or less is shown as "endless" instead of a relative
        /// time.
        /// </summary>
        private static string GetExpirationItemLabel(Content content)
        {
            var timeSpan = content.TimeForExpiration;
            if (timeSpan.TotalDays <= -7300)
            {
                return "endless";
            }
            return DateTimeHelper.ToRelativeDateShorter(timeSpan);
        }

        /// <summary>
        /// All three handled states format elapsed time the same way. Any other state throws.
        /// </summary>
        private static string GetTimeItemLabel(Content content, ContentState state)
        {
            switch (state)
            {
                case ContentState.Working:
                    return DateTimeHelper.ToRelativeDateShorter(content.ElapsedTimeSinceAdded);
                case ContentState.ToApprove:
                    return DateTimeHelper.ToRelativeDateShorter(content.ElapsedTimeSinceAdded);
                case ContentState.Expired:
                    return DateTimeHelper.ToRelativeDateShorter(content.ElapsedTimeSinceAdded);
            }
            throw new System.ArgumentException();
        }

        #endregion
    }
}
