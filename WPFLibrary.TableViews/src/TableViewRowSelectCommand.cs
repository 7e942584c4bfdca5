namespace WPFLibrary.TableViews
{
    /// <summary>
    /// 表格行选中后的响应命令
    /// </summary>
    public delegate void TableViewRowSelectCommand(object rowData);
}
