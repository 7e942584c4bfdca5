/*
 * Command that receives the direction and field of a requested sort.
 */
namespace WPFLibrary.TableViews
{
    public delegate void TableViewSortCommand(TableViewSortInfo sortInfo);
}
