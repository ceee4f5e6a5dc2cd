/*
 * An IComparer for WinForms ListView items that orders them by the text of one sub-item column,
 * ignoring case, in the direction set by Order. The caller sets SortColumn and Order before
 * sorting. With SortOrder.None, the default, every pair compares as equal.
 */
using System;
using System.Collections;
using System.Windows.Forms;

public class ListViewColumnSorter : IComparer
{
    private int ColumnToSort;
    private SortOrder OrderOfSort;
    private CaseInsensitiveComparer ObjectCompare;

    public ListViewColumnSorter()
    {
        ColumnToSort = 0;
        OrderOfSort = SortOrder.None;
        ObjectCompare = new CaseInsensitiveComparer();
    }

    public int Compare(object x, object y)
    {
        try
        {
            int compareResult;
            ListViewItem listviewX = (ListViewItem)x;
            ListViewItem listviewY = (ListViewItem)y;

            // Text is compared, not numbers, so "10" sorts before "9". CaseInsensitiveComparer
            // uses the current culture.
            compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

            if (OrderOfSort == SortOrder.Ascending)
            {
                return compareResult;
            }
            if (OrderOfSort == SortOrder.Descending)
            {
                return -compareResult;
            }
            return 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public int SortColumn
    {
        get { return ColumnToSort; }
        set { ColumnToSort = value; }
    }

    public SortOrder Order
    {
        get { return OrderOfSort; }
        set { OrderOfSort = value; }
    }
}
