/*
 * Sort directions; None is zero and is therefore the enum's default value.
 */
namespace WPFLibrary.TableViews
{
    /// <summary>
    /// 排序的方式：不排序、升序、降序
    /// </summary>
    public enum TableViewSortByDirection
    {
        None,
        Desc,
        Asc
    }
}
