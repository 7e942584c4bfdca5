/*
 * Command called with the data of a clicked table row.
 */
namespace WPFLibrary.TableViews
{
    public delegate void TableViewRowClickCommand(object rowData);
}
