namespace WPFLibrary.TableViews
{
    /// <summary>
    /// 内部图标集合
    /// </summary>
    public enum BehaviorSigns
    {
        /// <summary>
        /// 选中
        /// </summary>
        SelectSign = 0,
        /// <summary>
        /// 右侧选中，优先显示
        /// </summary>
        RightSelectSign = 1,
        /// <summary>
        /// 左侧选中
        /// </summary>
        LeftSelectSign = 2,
        /// <summary>
        /// 右箭头
        /// </summary>
        RightArrow = 10,
        /// <summary>
        /// 加号
        /// </summary>
        Plus = 11,
        /// <summary>
        /// X
        /// </summary>
        X = 12,
        /// <summary>
        /// 向下的箭头
        /// </summary>
        DownArrow = 13,
        /// <summary>
        /// 向上的箭头
        /// </summary>
        UpArrow = 14
    }
}
