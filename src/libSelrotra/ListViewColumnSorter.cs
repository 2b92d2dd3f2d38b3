using System;
using System.Collections;
using System.Windows.Forms;

namespace libSelrotra
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;
        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort;
        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;
        /// <summary>
        /// Off by default; once enabled, there is no way to turn it back off.
        /// </summary>
        private bool _enableIntegerSorting;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new CaseInsensitiveComparer();

            _enableIntegerSorting = false;
        }

        /// <summary>
        /// this causes the sort to treat all numbers as integers
        /// </summary>
        public void EnableIntegerSorting()
        {
            // Applies to every column, not just the current SortColumn.
            _enableIntegerSorting = true;
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y)
        {
            int compareResult;
            ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (ListViewItem)x;
            // Both items must be ListViewItems with a subitem at SortColumn, or the cast or index
            // throws.
            listviewY = (ListViewItem)y;

            // Compare the two items
            String xs = listviewX.SubItems[ColumnToSort].Text;
            String ys = listviewY.SubItems[ColumnToSort].Text;

            // Text that fails to parse counts as 0, so blank or non-numeric cells sort with zero.
            if (_enableIntegerSorting)
            {
                int xi = 0;
                int yi = 0;
                Int32.TryParse(xs, out xi);
                Int32.TryParse(ys, out yi);
                // Compares whole numbers, so "10" sorts after "9" instead of before it.
                compareResult = xi.CompareTo(yi);
            }
            else
            {
                // Case-insensitive text comparison, so "abc" and "ABC" are equal.
                compareResult = ObjectCompare.Compare(
                    xs, ys);
            }

            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation
                return compareResult;
            }
            else if (OrderOfSort == SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            set
            {
                // Not range-checked; an index past an item's subitems throws in Compare.
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order
        {
            set
            {
                // With None, Compare returns 0 for every pair, so no order is imposed.
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }

    }
}
