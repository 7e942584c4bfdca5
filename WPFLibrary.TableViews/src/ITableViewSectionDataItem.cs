/*
 * A table data item that names its own section as well as its parent section.
 */
namespace WPFLibrary.TableViews
{
    public interface ITableViewSectionDataItem : ITableViewDataItem
    {
        string SectionName { get; }
    }
}
