namespace WPFLibrary.TableViews
{
    /// <summary>
    /// 内容列的种类
    /// </summary>
    public enum TableContentColumnCategory
    {
        /// <summary>
        /// 文本
        /// </summary>
        Text,
        /// <summary>
        /// 可编辑文本
        /// </summary>
        EditableText,
        /// <summary>
        /// 复选框
        /// </summary>
        CheckBox
    }
}
