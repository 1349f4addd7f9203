/*
 * Builds the ordered list of row data that a scrolling table shows for one group of records.
 * Initialize picks an adapter from the serialized adapter type and applies the stored sort column.
 * It also hides the prototype row and each assigned template, storing each template's preferred
 * height in a reusable data entry. SetSource stores the records and raises RequestUpdateScroll and
 * Changed, and GetViewElementsList rebuilds the list from the sorted source with header, title,
 * spacer or empty-state entries in front. Initialize must run first, because the other methods
 * rely on the adapter and on these prebuilt entries.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;



namespace Component_Commerce
{
  public class TableDataGroup : MonoBehaviour
  {
    [SerializeField]
    TableAdapterType tableAdapterType;
  
    [SerializeField]
    ScrollObject emptySpaceItem;
    [SerializeField]
    TableViewMessage emptyMessage;
    [SerializeField]
    TableViewTitle titleItem;
    [SerializeField]
    TableViewHeader headerPrefab;
    [SerializeField]
    TableViewItem prototypeItem;

    [SerializeField]
    ScrollObject buttonObject;
	
		/// <summary>
		/// Starting sort column index, applied to the adapter in Initialize and reused on every
		/// rebuild; Sort overwrites it.
		/// </summary>
		[SerializeField]
		int sortColumn;

    public System.Action RequestUpdateScroll;
    /// <summary>
    /// Stays null until SetSource is called, and while it is null GetViewElementsList returns an
    /// empty list.
    /// </summary>
    IEnumerable<object> source;

    TableViewHeaderData headerData;
    TableViewTitleData titleData;
    TableViewMessageData messageData;
    TableViewObjectData emptySpaceData;

    ScrollObjectData buttonObjectData;

		/// <summary>
		/// The same list instance is cleared and refilled on every rebuild, so a caller holding an
		/// earlier result sees it change.
		/// </summary>
		List<ScrollObjectData> tableViewElements = new List<ScrollObjectData>();
    
    public TableViewAdapter adapter { get; private set; }

    public event System.Action Changed;
    public event System.Action<string, object> CustomAction;
    public event System.Action<object> Selected;

    public TableAdapterType TableAdapterType { get { return tableAdapterType; } }
    
		public void Initialize()
		{
      InitializeGroupTableAdapter();
      // Must come after InitializeGroupTableAdapter, which assigns adapter, and before
      // InitializeHeaderItem, which copies adapter into the header entry.
      adapter.SetCurrentSortedColumn(sortColumn);
      prototypeItem.gameObject.SetActive(false);
      InitializeEmptySpaceItem();
      InitializeEmptyMessageItem();
      InitializeTitleItem();
      InitializeHeaderItem();
      InitializeButtonItem();
		}

		/// <summary>
		/// Sorts elements based on the sortColumn
		/// </summary>
		/// <param name="sortColumn"></param>
		public void Sort(int sortColumn)
		{
			this.sortColumn = sortColumn;
      headerPrefab.HighlightButton(sortColumn);
			// The result is discarded here; the new order reaches the view only through the later
			// rebuild, which sorts again by the stored column.
			adapter.GetSortedSourceForColumn(source, this.sortColumn, true);
      if (RequestUpdateScroll != null) RequestUpdateScroll();
		}

		/// <summary>
		/// Loads instance list of content
		/// </summary>
		public void SetSource(IEnumerable<object> source, bool requestUpdate = true)
		{
			this.source = source;
			if (requestUpdate) RequestUpdateScroll?.Invoke();
			Changed?.Invoke();
		}

		/// <summary>
		/// Builds the view elements of the table.
		/// </summary>
		/// <returns>The table view elements</returns>
    public List<ScrollObjectData> GetViewElementsList()
		{
      Clear();
      if (source == null)
      {
        if (headerPrefab != null) headerPrefab.gameObject.SetActive(false);
        return new List<ScrollObjectData>();
      }


      // ToList enumerates the sorted source once, so the loop below does not sort a second time.
      IEnumerable<object> itemDataArray = adapter.GetSortedSourceForColumn(source, sortColumn, false).ToList();

      InitializeItemData(itemDataArray);
      return tableViewElements;
		}

    private void InitializeItemData(IEnumerable<object> itemDataArray)
    {
      foreach(var data in itemDataArray)
      {
        TableViewObjectData objectData = new TableViewObjectData()
        {
          ItemReference = prototypeItem,
          Data = data,
          Adapter = adapter,
          OnCustomAction = OnItemCustomAction,
          OnSelected = OnItemSelected,
          ElementHeight = prototypeItem.GetComponent<LayoutElement>().preferredHeight
        };

        tableViewElements.Add(objectData);
      }

      // Each Insert at index 0 pushes earlier inserts down. With rows and all templates set, the
      // order is spacer, title, header, rows. With no rows, it is spacer, title, message, button.
      if (tableViewElements.Count == 0) CheckObjectsInEmptyListToShow();
      else CheckObjectsToShow();

      // The check is on titleItem, but titleData is what gets inserted; InitializeTitleItem sets
      // titleData only when titleItem is assigned.
      if (titleItem != null) tableViewElements.Insert(0, titleData);
      if (emptySpaceData != null) tableViewElements.Insert(0, emptySpaceData);
    }

    private void CheckObjectsToShow()
    {
      // Hides the empty-state message whenever the source has at least one row.
      if (emptyMessage != null) emptyMessage.gameObject.SetActive(false);
      if (headerPrefab != null) tableViewElements.Insert(0, headerData);
    }

    private void CheckObjectsInEmptyListToShow()
    {
      if (buttonObject != null) tableViewElements.Insert(0, buttonObjectData);
      if (emptyMessage != null) tableViewElements.Insert(0, messageData);
    }

    private void InitializeEmptySpaceItem()
    {
      if(emptySpaceItem != null)
      {
        emptySpaceItem.gameObject.SetActive(false);
        emptySpaceData = new TableViewObjectData()
        {
          ElementHeight = emptySpaceItem.GetComponent<LayoutElement>().preferredHeight,
          ItemReference = emptySpaceItem
        };
      }
    }

    private void InitializeEmptyMessageItem()
    {
      if(emptyMessage != null)
      {
        emptyMessage.gameObject.SetActive(false);
        messageData = new TableViewMessageData()
        {
          message = emptyMessage.GetComponent<Text>().text,
          ItemReference = emptyMessage,
          ElementHeight = emptyMessage.GetComponent<LayoutElement>().preferredHeight
        };
      }
    }

    private void InitializeTitleItem()
    {
      if(titleItem != null)
      {
        titleItem.gameObject.SetActive(false);
        titleData = new TableViewTitleData()
        {
          title = titleItem.GetComponentInChildren<Text>().text,
          ItemReference = titleItem,
          ElementHeight = titleItem.GetComponentInChildren<LayoutElement>().preferredHeight
        };
      }
    }

    private void InitializeHeaderItem()
    {
      if(headerPrefab != null)
      {
        headerPrefab.gameObject.SetActive(false);
        headerData = new TableViewHeaderData()
        {
          Adapter = adapter,
          onClicked = (int idx) => { Sort(idx); },
          ItemReference = headerPrefab,
          ElementHeight = headerPrefab.GetComponent<LayoutElement>().preferredHeight
        };
      }
    }

    private void InitializeButtonItem()
    {
      if(buttonObject != null)
      {
        buttonObject.gameObject.SetActive(false);
        buttonObjectData = new ScrollObjectData()
        {
          ItemReference = buttonObject,
          ElementHeight = buttonObject.GetComponentInChildren<LayoutElement>().preferredHeight
        };
      }
    }

    private void InitializeGroupTableAdapter()
    {
      // If the type matches no case, adapter stays null.
      switch(tableAdapterType)
      {
        case TableAdapterType.ApprovedInstance:
          adapter = AcceptedContentsTable.Instance;
        break;
        case TableAdapterType.ReviewInstance:
          adapter = ContentsTable.ToApproveInstance;
        break;
        case TableAdapterType.WorkingInstace:
          adapter = ContentsTable.WorkingInstance;
        break;
        case TableAdapterType.RequestInstance:
          adapter = RequestsTable.Instance;
        break;
        case TableAdapterType.SalesMonthTableInstance:
          adapter = SalesMonthTable.Instance;
        break;
        case TableAdapterType.PaymentsTableInstance:
          adapter = PaymentsTable.Instance;
        break;
        case TableAdapterType.WorkingCollection:
          adapter = CollectionsTable.WorkingInstance;
        break;
        case TableAdapterType.PublishedCollection:
          adapter = CollectionsTable.PublishedInstance;
        break;
        // Shares the same adapter instance as RequestInstance.
        case TableAdapterType.SimilarRequests:
          adapter = RequestsTable.Instance;
        break;
        case TableAdapterType.ChooseSongsCollection:
          adapter = ChooseSongsTable.Instance;
        break;
      }
    }

    void Clear() { tableViewElements.Clear(); }

    /// <summary>
    /// Forwards a row's custom action id and data; with no subscribers, nothing happens.
    /// </summary>
    void OnItemCustomAction(string id, object obj)  { CustomAction?.Invoke(id, obj); }
    void OnItemSelected(object obj) { Selected?.Invoke(obj); }
  }
}
