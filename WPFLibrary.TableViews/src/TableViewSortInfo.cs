/*
 * Direction and field name of a sort, set only through the constructor. The header group builds
 * one when a sortable header is clicked and passes it to its sort command.
 */
namespace WPFLibrary.TableViews
{
    public class TableViewSortInfo
    {
        /// <summary>
        /// 排序的方式：不排序、升序、降序
        /// </summary>
        public TableViewSortByDirection SortByDirection { get; private set; }

        /// <summary>
        /// 排序的列名
        /// </summary>
        public string SortByField { get; private set; }

        public TableViewSortInfo(TableViewSortByDirection sortByDirection, string sortByField)
        {
            this.SortByDirection = sortByDirection;
            this.SortByField = sortByField;
        }
    }
}
