using System;

namespace WPFLibrary.TableViews
{
    public class TableRowEventArgs : EventArgs
    {
        /// <summary>
        /// The row that raised the event, a data row or a group row.
        /// </summary>
        public BaseTableRow TableRow { get; private set; }

        public TableRowEventArgs(BaseTableRow tableRow)
        {
            this.TableRow = tableRow;
        }
    }
}
