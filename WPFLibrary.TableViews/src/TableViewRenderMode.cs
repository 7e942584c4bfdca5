/*
 * Render modes for a table view: normal or lazy loading.
 */
namespace WPFLibrary.TableViews
{
    public enum TableViewRenderMode
    {
        Normal,
        LazyLoad
    }
}
