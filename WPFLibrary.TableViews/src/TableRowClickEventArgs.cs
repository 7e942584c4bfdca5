/*
 * Click event data for a table row, with a settable Handled flag.
 */
namespace WPFLibrary.TableViews
{
    public class TableRowClickEventArgs : TableRowEventArgs
    {
        public bool Handled { get; set; }

        public TableRowClickEventArgs(BaseTableRow tableRow) :
            base(tableRow)
        {
        }
    }
}
