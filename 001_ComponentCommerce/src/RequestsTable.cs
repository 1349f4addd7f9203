/*
 * Five-column table adapter for requests, shared through one static instance: ContentName,
 * MusicDirector, RequestsCounter, RequestDate and an unlabeled choose column. Each per-column
 * method switches on the index constants and throws ArgumentException for any other column. The
 * header labels for the first two columns are read from CommerceUtility on every call. The first
 * four columns size relatively with minimum sizes, while the choose column has a fixed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

namespace Component_Commerce {
	public class RequestsTable : TableViewAdapter {
		public static readonly RequestsTable Instance = new RequestsTable();

		#region Constants

		private const Int32 SongIndex = 0;
		private const Int32 ArtistIndex = 1;
		private const Int32 RequestsIndex = 2;
		private const Int32 RequestDate = 3;
		private const Int32 ChooseIndex = 4;

		#endregion

		private RequestsTable() : base(5) { }

		public override Int32 GetColumnCount() {
			return 5;
		}

		public override String GetHeaderLabelForColumn(Int32 column) {
			switch(column) {
				case SongIndex: return (String) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME);
				case ArtistIndex: return (String) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SELLER_PROFESSION);
				case RequestsIndex: return "requests";
				case RequestDate: return "date requested";
				case ChooseIndex: return String.Empty;
			}

			throw new ArgumentException();
		}

		public override Boolean GetIsSizeRelativeForColumn(Int32 column) {
			switch(column) {
				case SongIndex: return true;
				case ArtistIndex: return true;
				case RequestsIndex: return true;
				case RequestDate: return true;
				case ChooseIndex: return false;
			}

			throw new ArgumentException();
		}

		public override Boolean GetIsTextCenteredForColumn(Int32 column) {
			switch(column) {
				case SongIndex: return false;
				case ArtistIndex: return false;
				case RequestsIndex: return true;
				case RequestDate: return true;
				case ChooseIndex: return false;
			}

			throw new ArgumentException();
		}

		public override string GetItemLabelForColumn(Object value, Int32 column) {
			switch(column) {
				case SongIndex: return ((Request) value).ContentName;
				case ArtistIndex: return ((Request) value).MusicDirector;
				case RequestsIndex: return ((Request) value).RequestsCounter.ToString();
				// Day, month and four-digit year in that order.
				case RequestDate: return ((Request) value).RequestDate.ToString("dd/MM/yyyy");
				case ChooseIndex: return string.Empty;
			}

			throw new ArgumentException();
		}

		public override Single GetMinSizeForColumn(Int32 column) {
			switch(column) {
				case SongIndex: return 252;
				case ArtistIndex: return 165;
				case RequestsIndex: return 165;
				case RequestDate: return 165;
				case ChooseIndex: return 50;
			}

			throw new ArgumentException();
		}

		/// <summary>
		/// Relative columns return fractions of the width: 0.35 plus three times 0.15 makes 0.8,
		/// with GetMinSizeForColumn as a floor. The choose column is not relative, so its 50 is an
		/// absolute size.
		/// </summary>
		public override Single GetSizeForColumn(Int32 column) {
			switch(column) {
				case SongIndex: return 0.35f;
				case ArtistIndex: return 0.15f;
				case RequestsIndex: return 0.15f;
				case RequestDate: return 0.15f;
				case ChooseIndex: return 50;
			}

			throw new ArgumentException();
		}

		public override IEnumerable<Object> GetSortedSourceForColumn(IEnumerable<Object> input, Int32 column, Boolean changedSorting) {
			// A user-driven re-sort on the same column flips the direction, and switching to a new
			// column resets it to descending. Calls with changedSorting false keep the current
			// direction.
			if (changedSorting) {
				invertedSort = currentSortedColumn == column ? !invertedSort : false;
			}
			
			currentSortedColumn = column;

			switch(column) {
				case SongIndex: return !invertedSort ? input.OrderByDescending(value => ((Request) value).ContentName) : input.OrderBy(value => ((Request) value).ContentName);
				case ArtistIndex: return !invertedSort ? input.OrderByDescending(value => ((Request) value).MusicDirector) : input.OrderBy(value => ((Request) value).MusicDirector);
				case RequestsIndex: return !invertedSort ? input.OrderByDescending((value => ((Request) value).RequestsCounter)) : input.OrderBy((value => ((Request) value).RequestsCounter));
				case RequestDate: return !invertedSort ? input.OrderByDescending(value => ((Request) value).RequestDate) : input.OrderBy(value => ((Request) value).RequestDate);
				// The choose column has no sort key, so the input keeps its order, but
				// currentSortedColumn still moves to it.
				case ChooseIndex: return input;
			}

			throw new ArgumentException();
		}
	}
}
