/*
 * Event data carrying a row index, which handlers can also set.
 */
namespace WPFLibrary.TableViews
{
    using System;

    public class TableViewSelectedIndexEventArgs : EventArgs
    {
        public int RowIndex { get; set; }

        public TableViewSelectedIndexEventArgs(int rowIndex)
        {
            this.RowIndex = rowIndex;
        }
    }
}
