using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

/// This class is an implementation of the 'IComparer' interface.
public class CListViewColumnSorter : IComparer
{
    /// Specifies the column to be sorted
    private int ColumnToSort;
    /// Specifies the order in which to sort (i.e. 'Ascending').
    private SortOrder OrderOfSort;
    /// Case insensitive comparer object 
    private CaseInsensitiveComparer ObjectCompare;

    /// Class constructor. Initializes various elements 
    public CListViewColumnSorter()
    {
        // Initialize the column to '0'
        ColumnToSort = 0;

        // Initialize the sort order to 'none'
        OrderOfSort = SortOrder.None;

        // Initialize the CaseInsensitiveComparer object
        ObjectCompare = new CaseInsensitiveComparer();
    }

    /// This method is inherited from the IComparer interface.  It 
    /// compares the two objects passed using a case insensitive 
    /// comparison. 
    /// <param name="x">First object to be compared</param> 
    /// <param name="y">Second object to be compared</param> 
    /// <returns>The result of the comparison. "0" if equal, 
    /// negative if 'x' is less than 'y' and positive if 'x' is greater
    /// than 'y'</returns>
    public int Compare(object x, object y)
    {
        // The text is compared, not the value, so "10" sorts before "9".
        int compareResult;
        ListViewItem listviewX, listviewY;

        // Cast the objects to be compared to ListViewItem objects 
        listviewX = (ListViewItem)x;
        // Only ListViewItem arguments are accepted. ColumnToSort must be below both items'
        // SubItems count, or the indexer throws.
        listviewY = (ListViewItem)y;

        // Compare the two items 
        compareResult = ObjectCompare.Compare(
          listviewX.SubItems[ColumnToSort].Text,
          listviewY.SubItems[ColumnToSort].Text);

        // Calculate correct return value based on object comparison 
        if (OrderOfSort == SortOrder.Ascending)
        {
            // Ascending sort is selected, return normal result of compare 
            return (compareResult);
        }
        else if (OrderOfSort == SortOrder.Descending)
        {
            // Descending sort is selected, return negative result of compare 
            return (-compareResult);
        }
        else
        {
            // With SortOrder.None every pair compares equal, so the content sets no order.
            return 0;
        }
    }

    /// Gets or sets the number of the column to which to apply the sorting 
    /// operation (Defaults to '0'). 
    public int SortColumn
    {
        set
        {
            // Changing the column does not re-sort by itself; the ListView sorts again only when
            // Sort is called.
            ColumnToSort = value;
        }
        get
        {
            return ColumnToSort;
        }
    }

    // Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending'). 
    public SortOrder Order
    {
        set
        {
            OrderOfSort = value;
        }
        get
        {
            return OrderOfSort;
        }
    }
}
