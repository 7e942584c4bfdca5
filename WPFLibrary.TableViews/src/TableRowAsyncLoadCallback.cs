/*
 * Callback that receives the load context once a row's data has been loaded.
 */
namespace WPFLibrary.TableViews
{
    public delegate void TableRowAsyncLoadCallback(TableRowAsyncLoadContext context);
}
