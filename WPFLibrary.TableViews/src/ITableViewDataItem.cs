/*
 * Exposes the name of the section a table data item belongs to.
 */
namespace WPFLibrary.TableViews
{
    public interface ITableViewDataItem
    {
        string ParentSectionName { get; }
    }
}
