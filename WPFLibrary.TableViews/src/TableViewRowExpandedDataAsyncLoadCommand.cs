/*
 * Command handed a load context; the loader finishes by calling SetLoadedData on it.
 */
namespace WPFLibrary.TableViews
{
    public delegate void TableViewRowExpandedDataAsyncLoadCommand(TableRowAsyncLoadContext context);
}
