/*
 * Carries a row's data into an asynchronous load and reports the result back: the loader calls
 * SetLoadedData, which stores the data and then calls the callback given at construction.
 */
namespace WPFLibrary.TableViews
{
    public class TableRowAsyncLoadContext
    {
        private TableRowAsyncLoadCallback _callback;

        public TableRowAsyncLoadContext(object rowData, TableRowAsyncLoadCallback callback)
        {
            this.RowData = rowData;
            _callback = callback;
        }

        /// <summary>
        /// LoadedData is set before the callback runs, so the callback can read it from the
        /// context; with a null callback the data is only stored.
        /// </summary>
        public void SetLoadedData(object data)
        {
            this.LoadedData = data;
            if (_callback != null)
                _callback.Invoke(this);
        }

        /// <summary>
        /// 加载数据所需的行信息
        /// </summary>
        public object RowData { get; private set; }

        /// <summary>
        /// 加载的数据
        /// </summary>
        public object LoadedData { get; private set; }
    }
}
