/*
 * Event data carrying a render mode that handlers can read and, through the public setter, change.
 */
namespace WPFLibrary.TableViews
{
    using System;

    public class TableViewPreRenderEventArgs : EventArgs
    {
        public TableViewRenderMode RenderMode { get; set; }

        public TableViewPreRenderEventArgs(TableViewRenderMode renderMode)
        {
            this.RenderMode = renderMode;
        }
    }
}
