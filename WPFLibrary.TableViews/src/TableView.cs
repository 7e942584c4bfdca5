/*
 * Builds a table control from ItemsSource: each item becomes a group row (items implementing
 * ITableViewSectionDataItem) or a data row, stacked in a StackPanel that becomes the control's
 * Content. A Grid of column headers is placed once into a separate HeaderContainer element.
 * UpdateView does a full rebuild, driven by ItemsSource, CollectionDataChange and column changes,
 * while CollectionChanged events patch _rows and the panel in place. _rows is kept in the same
 * order as ItemsSource, and selection, scrolling and lookups convert between the two by index.
 * Data rows can be created without content and rendered later, when scrolling brings them into the
 * template's ScrollViewer viewport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// 自定義表格控件。
    /// </summary>
    public class TableView : InternalBaseTableView
    {
        /// <summary>
        /// Set by ConstructProc once the row and header lists exist, so later calls do not replace
        /// them.
        /// </summary>
        private bool _tableViewConstructed;
        private ScrollViewer _contentScrollViewer;
        /// <summary>
        /// One row per item of ItemsSource, in the same order; FindTableRow, UpdateSelectedItem and
        /// UpdateSelectedTableRow rely on an item's index in ItemsSource being its row's index
        /// here.
        /// </summary>
        private List<BaseTableRow> _rows;
        /// <summary>
        /// Row currently marked IsSelected, kept so it can be unmarked when another row is chosen
        /// or the selection is cleared.
        /// </summary>
        private BaseTableRow _internalSelectedTableRow;
        /// <summary>
        /// Item this control last wrote to SelectedItem; UpdateSelectedItem compares against it to
        /// ignore the change callback caused by its own write.
        /// </summary>
        private object _internalSelectedItem;
        /// <summary>
        /// True once headers have been placed into HeaderContainer; while true, UpdateView rebuilds
        /// only the rows. NotifyColumnsChanged and SetHeaderGroupCreated(false) reset it.
        /// </summary>
        private bool _headerGroupCreated;
        /// <summary>
        /// Header cells of the current header grid, walked by ClickSortHeader to reset the other
        /// headers.
        /// </summary>
        private List<TableHeaderElement> _headerElements;
        /// <summary>
        /// Header grid whose width follows the rows panel; it is kept across rebuilds that do not
        /// recreate the header.
        /// </summary>
        private Panel _curTableHeaderPanel;
        /// <summary>
        /// Rows panel that currently carries the SizeChanged handler, kept so the handler can be
        /// detached when the panel is replaced.
        /// </summary>
        private Panel _curTableRowsPanel;
        /// <summary>
        /// Empty-data message inside the current rows panel; null until first needed and reset for
        /// each new panel.
        /// </summary>
        private TextBlock _emptyDataDescriptionText;

        /// <summary>
        /// Cleared after the first scroll to SelectedItem in the LayoutUpdated handler, so that
        /// automatic scroll happens once per control.
        /// </summary>
        private bool _firstAutoScrollPending = true;
        private bool _autoScrollToItem = true;
        public bool AutoScrollToItem // 新增 AutoScrollToItem 屬性，默認為 true 預設表格控件會自動回到上次選取的位置
        {
            get { return _autoScrollToItem; }
            set { _autoScrollToItem = value; }
        }

        #region 屬性
        /// <summary>
        /// Assigning true forces a full rebuild and clears the selection; see the coerce callback
        /// below.
        /// </summary>
        public bool CollectionDataChange
        {
            get { return (bool)base.GetValue(CollectionDataChangeProperty); }
            set { base.SetValue(CollectionDataChangeProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<object> ItemsSource
        {
            get { return base.GetValue(ItemsSourceProperty) as IEnumerable<object>; }
            set
            {
                // Null clears the local value instead of storing null; the property then reads its
                // default, null, unless a style supplies a value.
                if (value == null)
                {
                    base.ClearValue(ItemsSourceProperty);
                    return;
                }

                base.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Copied to each row, together with its odd flag, when CreateRowsGroup builds it.
        /// </summary>
        public bool EveryOtherRowDisplayDifferently
        {
            get
            {
                return (bool)base.GetValue(EveryOtherRowDisplayDifferentlyProperty);
            }
            set
            {
                base.SetValue(EveryOtherRowDisplayDifferentlyProperty, value);
            }
        }

        /// <summary>
        /// Writing it selects the matching row through SelectedItemChanged, and row clicks write
        /// the clicked row's item back to it.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Scrolls only when the value changes; assigning the same item again does not scroll a
        /// second time.
        /// </summary>
        public object ScrollToItem
        {
            get { return GetValue(ScrollToItemProperty); }
            set { SetValue(ScrollToItemProperty, value); }
        }

        /// <summary>
        /// Applied to data rows as they are created; group rows do not receive it.
        /// </summary>
        public Thickness RowMargin
        {
            get
            {
                return (Thickness)GetValue(RowMarginProperty);
            }
            set
            {
                SetValue(RowMarginProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 0 because it is registered without metadata; CreateTableDataRow applies it
        /// only when greater than 0.
        /// </summary>
        public double RowMinHeight
        {
            get { return (double)GetValue(RowMinHeightProperty); }
            set { SetValue(RowMinHeightProperty, value); }
        }

        /// <summary>
        /// When false, UpdateSelectedTableRow returns at once, so clicks neither select nor clear a
        /// row and SelectedItem changes mark no row.
        /// </summary>
        public bool IsRowSelectedEnabled
        {
            get { return (bool)GetValue(IsRowSelectedEnabledProperty); }
            set { SetValue(IsRowSelectedEnabledProperty, value); }
        }

        /// <summary>
        /// Read only when the header grid is built, so a change shows after the next header
        /// rebuild.
        /// </summary>
        public int HeaderFontSize
        {
            get { return (int)GetValue(HeaderFontSizeProperty); }
            set { SetValue(HeaderFontSizeProperty, value); }
        }

        /// <summary>
        /// Gates both the selection and RowClickCommand on double click; the single-click handler
        /// runs regardless.
        /// </summary>
        public bool IsRowDoubleClickEnabled
        {
            get { return (bool)GetValue(IsRowDoubleClickEnabledProperty); }
            set { SetValue(IsRowDoubleClickEnabledProperty, value); }
        }

        /// <summary>
        /// Invoked as a delegate with the data row's item, on single click and on an enabled double
        /// click.
        /// </summary>
        public TableViewRowClickCommand RowClickCommand
        {
            get { return GetValue(RowClickCommandProperty) as TableViewRowClickCommand; }
            set { SetValue(RowClickCommandProperty, value); }
        }

        /// <summary>
        /// Invoked with the row's item after a data row raises Select.
        /// </summary>
        public TableViewRowSelectCommand RowSelectCommand
        {
            get { return GetValue(RowSelectCommandProperty) as TableViewRowSelectCommand; }
            set { SetValue(RowSelectCommandProperty, value); }
        }

        public Style RowExpandedContentStyle
        {
            get { return GetValue(RowExpandedContentStyleProperty) as Style; }
            set { SetValue(RowExpandedContentStyleProperty, value); }
        }

        public bool IsAlwaysRowExpanded
        {
            get { return (bool)GetValue(IsAlwaysRowExpandedProperty); }
            set { SetValue(IsAlwaysRowExpandedProperty, value); }
        }

        /// <summary>
        /// Read when a data row is created: only rows built while it is true forward
        /// AsyncLoadExpandedData to RowExpandedDataAsyncLoadCommand.
        /// </summary>
        public bool RowExpandedContentSupportAsyncLoad
        {
            get { return (bool)GetValue(RowExpandedContentSupportAsyncLoadProperty); }
            set { SetValue(RowExpandedContentSupportAsyncLoadProperty, value); }
        }

        public TableViewRowExpandedDataAsyncLoadCommand RowExpandedDataAsyncLoadCommand
        {
            get { return GetValue(RowExpandedDataAsyncLoadCommandProperty) as TableViewRowExpandedDataAsyncLoadCommand; }
            set { SetValue(RowExpandedDataAsyncLoadCommandProperty, value); }
        }

        /// <summary>
        /// Invoked with the clicked header's direction and field when a sortable header is clicked;
        /// this control does not reorder the rows itself.
        /// </summary>
        public TableViewSortCommand SortCommand
        {
            get { return GetValue(SortCommandProperty) as TableViewSortCommand; }
            set { SetValue(SortCommandProperty, value); }
        }

        /// <summary>
        /// NameReferenceConverter lets XAML refer to the header host by element name; UpdateView
        /// accepts a Border, Panel or ContentControl.
        /// </summary>
        [TypeConverter(typeof(NameReferenceConverter))]
        public UIElement HeaderContainer
        {
            get { return GetValue(HeaderContainerProperty) as UIElement; }
            set { SetValue(HeaderContainerProperty, value); }
        }

        /// <summary>
        /// Shown in the rows panel when there are no rows; a null or empty value shows nothing.
        /// </summary>
        public string EmptyDataDescription
        {
            get { return GetValue(EmptyDataDescriptionProperty) as string; }
            set { SetValue(EmptyDataDescriptionProperty, value); }
        }

        /// <summary>
        /// 注意: GroupRowStyle 或 GroupRowStyleSelector 選擇的資料列樣式中，資料列的 Height 或 MinHeight 屬性須設為 Auto，TableView 會根據最大高度呈現
        /// </summary>
        public Style GroupRowStyle
        {
            get { return GetValue(GroupRowStyleProperty) as Style; }
            set { SetValue(GroupRowStyleProperty, value); }
        }

        /// <summary>
        /// GroupRowStyleSelector 實現可依資料項目識別其類別，回傳對應的表格資料列樣式
        /// </summary>
        public StyleSelector GroupRowStyleSelector
        {
            get { return GetValue(GroupRowStyleSelectorProperty) as StyleSelector; }
            set { SetValue(GroupRowStyleSelectorProperty, value); }
        }

        /// <summary>
        /// Starts as LazyLoad; PreRender handlers may replace it before each rebuild, and
        /// CreateTableDataRow reads it for every data row.
        /// </summary>
        private TableViewRenderMode RenderMode { get; set; }

        #endregion

        #region 共用靜態方法

        public static void EveryOtherRowDisplayDifferentlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so only
        /// the current source patches rows, then rebuilds. A source without
        /// INotifyCollectionChanged is picked up only on rebuilds.
        /// </summary>
        public static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TableView tableView)
            {
                if (e.OldValue is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= tableView.ItemSourceCollectionChanged;
                }

                if (e.NewValue is INotifyCollectionChanged newCollection)
                {
                    newCollection.CollectionChanged += tableView.ItemSourceCollectionChanged;
                }

                tableView.UpdateView();
                tableView.SelectedItem = null; // 每次更新屬性 ItemsSource 須要清除已選擇的項目，否則僅設置新集合但未設置新集合中的有效選擇項目，會有已選擇的項目為不存在的錯誤
            }
        }

        /// <summary>
        /// A bool value is never null, so the check passes on every change, true to false as well
        /// as false to true, and each one rebuilds the view.
        /// </summary>
        public static void CollectionDataChangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TableView tableView && e.NewValue != null)
            {
                tableView.UpdateView();
                tableView.SelectedItem = null; // 每次更新屬性 ItemsSource 須要清除已選擇的項目，否則僅設置新集合但未設置新集合中的有效選擇項目，會有已選擇的項目為不存在的錯誤
            }
        }

        /// <summary>
        /// Coercion runs on each assignment, even when the value stays the same, so assigning true
        /// refreshes every time; an assignment that also changes the value reaches
        /// CollectionDataChangeChanged as well.
        /// </summary>
        public static object CollectionDataChangeCoerceCallback(DependencyObject d, object baseValue)
        {
            // 如果在命令模式中通過 ItemsSource 重新賦值來更新視圖的話，意義不大，反而會把實際不必需刷新視圖給反復刷新了。
            // 在 MVVM 模式下，不綁定 ItemsSource.然後引入 Binding Property 也來不及明確標明該數據集合是否已更新，視圖刷新由此致之。

            if (d is TableView tableView && baseValue != null && (bool)baseValue == true)
            {
                tableView.UpdateView();
                tableView.SelectedItem = null; // 每次更新屬性 ItemsSource 須要清除已選擇的項目，否則僅設置新集合但未設置新集合中的有效選擇項目，會有已選擇的項目為不存在的錯誤
            }
            return baseValue;
        }

        /// <summary>
        /// Forwards to UpdateSelectedItem, which ignores the values this control wrote itself.
        /// </summary>
        public static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TableView tableView)
            {
                tableView.UpdateSelectedItem(e.NewValue);
            }
        }

        /// <summary>
        /// Needs the template ScrollViewer; before OnApplyTemplate ScrollToRow does nothing.
        /// </summary>
        public static void ScrollToItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TableView tableView)
            {
                tableView.ScrollToRow(e.NewValue);
            }
        }

        /// <summary>
        /// Restyles existing group rows with the selector's choice, falling back to GroupRowStyle.
        /// </summary>
        public static void GroupRowStyleSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TableView tableView)
            {
                tableView.RefreshGroupRowStyle();
            }
        }
        #endregion

        #region 相依屬性

        /// <summary>
        /// Default header font size 18, passed to each TableHeaderElement when headers are built.
        /// </summary>
        public static readonly DependencyProperty HeaderFontSizeProperty =
             DependencyProperty.Register(nameof(HeaderFontSize), typeof(int), typeof(TableView)
                , new PropertyMetadata(18));

        public static readonly DependencyProperty EveryOtherRowDisplayDifferentlyProperty =
            DependencyProperty.Register(nameof(EveryOtherRowDisplayDifferently), typeof(bool), typeof(TableView)
                , new PropertyMetadata(false, EveryOtherRowDisplayDifferentlyChanged));

        /// <summary>
        /// Typed IEnumerable&lt;object&gt;, so by covariance a List&lt;string&gt; qualifies but a
        /// List&lt;int&gt; does not, since value types are not covariant.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
             DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(TableView)
                 , new PropertyMetadata(null, ItemsSourceChanged));

        public static readonly DependencyProperty CollectionDataChangeProperty =
            DependencyProperty.Register(nameof(CollectionDataChange), typeof(bool), typeof(TableView)
                , new PropertyMetadata(false, CollectionDataChangeChanged, CollectionDataChangeCoerceCallback));

        /// <summary>
        /// Default margin gives each data row 1 unit above and below.
        /// </summary>
        public static readonly DependencyProperty RowMarginProperty =
            DependencyProperty.Register(nameof(RowMargin), typeof(Thickness), typeof(TableView)
                , new PropertyMetadata(new Thickness(0, 1, 0, 1)));

        public static readonly DependencyProperty RowMinHeightProperty =
            DependencyProperty.Register(nameof(RowMinHeight), typeof(double), typeof(TableView));

        public static readonly DependencyProperty SelectedItemProperty =
             DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(TableView)
                 , new PropertyMetadata(null, SelectedItemChanged));

        public static readonly DependencyProperty ScrollToItemProperty =
            DependencyProperty.Register(nameof(ScrollToItem), typeof(object), typeof(TableView)
                , new PropertyMetadata(null, ScrollToItemChanged));

        public static readonly DependencyProperty IsRowSelectedEnabledProperty =
            DependencyProperty.Register(nameof(IsRowSelectedEnabled), typeof(bool), typeof(TableView)
                , new PropertyMetadata(true));

        public static readonly DependencyProperty IsRowDoubleClickEnabledProperty =
            DependencyProperty.Register(nameof(IsRowDoubleClickEnabled), typeof(bool), typeof(TableView)
                , new PropertyMetadata(true));

        public static readonly DependencyProperty RowClickCommandProperty =
            DependencyProperty.Register(nameof(RowClickCommand), typeof(TableViewRowClickCommand), typeof(TableView));

        public static readonly DependencyProperty RowSelectCommandProperty =
            DependencyProperty.Register(nameof(RowSelectCommand), typeof(TableViewRowSelectCommand), typeof(TableView));

        public static readonly DependencyProperty RowExpandedContentStyleProperty =
            DependencyProperty.Register(nameof(RowExpandedContentStyle), typeof(Style), typeof(TableView));

        public static readonly DependencyProperty IsAlwaysRowExpandedProperty =
            DependencyProperty.Register(nameof(IsAlwaysRowExpanded), typeof(bool), typeof(TableView));

        public static readonly DependencyProperty RowExpandedContentSupportAsyncLoadProperty =
            DependencyProperty.Register(nameof(RowExpandedContentSupportAsyncLoad), typeof(bool), typeof(TableView)
                , new PropertyMetadata(false));

        public static readonly DependencyProperty RowExpandedDataAsyncLoadCommandProperty =
            DependencyProperty.Register(nameof(RowExpandedDataAsyncLoadCommand), typeof(TableViewRowExpandedDataAsyncLoadCommand), typeof(TableView));

        public static readonly DependencyProperty SortCommandProperty =
            DependencyProperty.Register(nameof(SortCommand), typeof(TableViewSortCommand), typeof(TableView));

        /// <summary>
        /// Default null, so no header is built until a host element is set.
        /// </summary>
        public static readonly DependencyProperty HeaderContainerProperty =
             DependencyProperty.Register(nameof(HeaderContainer), typeof(UIElement), typeof(TableView)
                 , new PropertyMetadata(null));

        public static readonly DependencyProperty EmptyDataDescriptionProperty =
             DependencyProperty.Register(nameof(EmptyDataDescription), typeof(string), typeof(TableView)
                 , new PropertyMetadata(null));

        public static readonly DependencyProperty GroupRowStyleProperty =
            DependencyProperty.Register(nameof(GroupRowStyle), typeof(Style), typeof(TableView));

        public static readonly DependencyProperty GroupRowStyleSelectorProperty =
             DependencyProperty.Register(nameof(GroupRowStyleSelector), typeof(StyleSelector), typeof(TableView)
                 , new PropertyMetadata(null, GroupRowStyleSelectorChanged));

        #endregion

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by TableView, whose
        /// template is expected to hold the ContentScrollViewer part.
        /// </summary>
        static TableView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableView), new FrameworkPropertyMetadata(typeof(TableView)));
        }

        /// <summary>
        /// LazyLoad is the default, yet rows built before OnApplyTemplate still render at once,
        /// because no ScrollViewer exists yet.
        /// </summary>
        public TableView() : base()
        {
            RenderMode = TableViewRenderMode.LazyLoad;
            ConstructProc();
        }

        #region 建構與事件
        /// <summary>
        /// Allocates the lists on the first call only, whether that comes from the constructor or
        /// from UpdateView.
        /// </summary>
        private void ConstructProc()
        {
            if (!_tableViewConstructed)
            {
                _rows = new List<BaseTableRow>();
                _headerElements = new List<TableHeaderElement>();
                _tableViewConstructed = true;
            }
        }

        /// <summary>
        /// Gives PreRender handlers the current mode and keeps whatever mode they leave in the
        /// args; with no handler the mode is unchanged.
        /// </summary>
        private void OnPreRender()
        {
            if (PreRender != null)
            {
                TableViewPreRenderEventArgs args = new TableViewPreRenderEventArgs(RenderMode);
                PreRender.Invoke(this, args);
                RenderMode = args.RenderMode;
            }
        }

        /// <summary>
        /// Lets callers control header recreation on the next UpdateView; false makes it rebuild
        /// the header grid.
        /// </summary>
        public void SetHeaderGroupCreated(bool value)
        {
            _headerGroupCreated = value;
        }

        /// <summary>
        /// Full rebuild: builds the header once per column set, always builds a new rows panel from
        /// ItemsSource and swaps it into Content, then restores the empty message, the selection
        /// and the width sync. Rows of the old panel are dropped, not reused.
        /// </summary>
        public void UpdateView()
        {
            ConstructProc();

            OnPreRender();

            // 表頭與表格內容 UI 元素容器
            Panel tableHeaderPanel = null, tableRowsPanel = null;
            // With a null HeaderContainer the flag stays false, so a later rebuild tries again
            // once a container is set.
            if (!_headerGroupCreated)
            {
                UIElement headerContainer = HeaderContainer;
                if (headerContainer != null)
                {
                    // For each supported host the previous header content is replaced; any other
                    // element type gets no header, yet the flag below is still set.
                    if (headerContainer is Border)
                    {
                        tableHeaderPanel = CreateHeaderGroup(); // 表頭內容 UI 元素容器
                        ((Border)headerContainer).Child = tableHeaderPanel;
                    }
                    else if (headerContainer is Panel)
                    {
                        tableHeaderPanel = CreateHeaderGroup(); // 表頭內容 UI 元素容器
                        ((Panel)headerContainer).Children.Clear();
                        ((Panel)headerContainer).Children.Add(tableHeaderPanel);
                    }
                    else if (headerContainer is ContentControl)
                    {
                        tableHeaderPanel = CreateHeaderGroup(); // 表頭內容 UI 元素容器
                        ((ContentControl)headerContainer).Content = tableHeaderPanel;
                    }
                    _headerGroupCreated = true;
                }
            }

            tableRowsPanel = CreateRowsGroup(); // 表格內容 UI 元素容器
            // Replacing Content drops the previous panel and its rows; _rows already holds only
            // the new rows.
            Content = tableRowsPanel;

            // Needs Content to be the new panel, since the empty message is added to Content.
            ShowOrHideEmptyDataDescription();

            // UpdateSelectedItem acts only when SelectedItem differs from the item this control
            // last wrote, such as a value assigned before its row existed.
            if (SelectedItem != null)
            {
                UpdateSelectedItem(SelectedItem);
            }

            // Runs after the new panel exists so its SizeChanged can be hooked.
            TablePanelsPostAction(tableHeaderPanel, tableRowsPanel);
        }

        /// <summary>
        /// 當重新構建表格欄位和增減表格資料項目時，原先添加的 「SizeChanged」 事件需要移除， 否則會導致
        /// 表頭 UI 元素容器與表內容 UI 元素容器的寬度也重新計算，必須一致，造成 UI 不正確和崩潰
        /// </summary>
        /// <param name="tableHeaderPanel"></param>
        /// <param name="tableRowsPanel"></param>
        private void TablePanelsPostAction(Panel tableHeaderPanel, Panel tableRowsPanel)
        {
            // When the header was not rebuilt the argument is null, and the previous header keeps
            // following the width.
            if (tableHeaderPanel != null)
            {
                _curTableHeaderPanel = tableHeaderPanel;
                _curTableHeaderPanel.HorizontalAlignment = HorizontalAlignment.Left; // 讓表頭容器的寬度跟隨內部表格內容片容器的寬度
            }

            // Detaching from the old panel keeps a discarded panel from resizing the header.
            if (_curTableRowsPanel != null)
            {
                _curTableRowsPanel.SizeChanged -= TableRowsPanel_SizeChanged;
            }

            _curTableRowsPanel = tableRowsPanel;
            _curTableRowsPanel.SizeChanged += TableRowsPanel_SizeChanged;
        }

        /// <summary>
        /// Only the width is copied: a rows panel growing to 820 sets the header grid to 820, so
        /// the header columns line up with the row cells.
        /// </summary>
        private void TableRowsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && _curTableHeaderPanel != null)
            {
                _curTableHeaderPanel.Width = e.NewSize.Width; // 讓表頭容器的寬度跟隨內部表格內容片容器的寬度
            }
        }

        /// <summary>
        /// 滾動到指定資料項目
        /// <para>默認: 將指定項目置頂到可滾動的區域中</para>
        /// </summary>
        /// <param name="selectedItem"></param>
        public void ScrollToRow(object selectedItem)
        {
            if (_contentScrollViewer != null)
            {
                // Any exception from the lookup, the toggle or the transform, such as a row not in
                // the viewer's visual tree, is swallowed and leaves the scroll position as it was.
                try
                {
                    // Looks up the item by reference in ItemsSource; null or an item not in the
                    // source finds no row, and nothing scrolls.
                    var item = FindTableRow(selectedItem);
                    if (item != null)
                    {
                        // Scrolling to a collapsed group row toggles it open first, so its
                        // children are shown below it.
                        if (item.IsGroupRow)
                        {
                            var groupRow = item as TableGroupRow;
                            if (!groupRow.IsExpanded)
                            {
                                ShowOrHideChildrenOf(groupRow);
                            }
                        }

                        // p is the row's top relative to the viewer's visible top; adding the
                        // current offset gives its top in content coordinates, which places the
                        // row at the top. E.g. VerticalOffset 200 and p.Y 150 scroll to 350, and a
                        // negative p.Y scrolls up.
                        Point p = item.TransformToVisual(_contentScrollViewer).Transform(new Point(0, 0));
                        double offsetY = _contentScrollViewer.VerticalOffset + p.Y;

                        _contentScrollViewer.ScrollToVerticalOffset(offsetY);
                    }
                }
                catch { } // 忽略是捕獲錯誤
            }
        }

        /// <summary>
        /// Each scroll, including one caused by resizing or by content changes, renders lazy rows
        /// that have come into view.
        /// </summary>
        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateRowsInScrollViewerViewportArea();
        }

        /// <summary>
        /// Renders lazy data rows that intersect the viewport. Rows are checked top to bottom in
        /// _rows order; rendered, hidden and group rows are skipped, and the first unrendered row
        /// whose top lies below the viewport ends the loop, since every row after it is lower.
        /// </summary>
        private void UpdateRowsInScrollViewerViewportArea()
        {
            if (_contentScrollViewer != null)
            {
                // Viewport height is 0 before the first layout pass, and then nothing is rendered
                // yet.
                double Y_Max = _contentScrollViewer.ViewportHeight;
                if (Y_Max > 0)
                {
                    foreach (var row in _rows)
                    {
                        if (row is TableRow && row.IsVisible && !row.IsUIContentLoaded)
                        {
                            Point p = row.TransformToVisual(_contentScrollViewer).Transform(new Point(0, 0));
                            // A row whose top lies inside the viewport is rendered: with a
                            // viewport of 400, a row at p.Y 390 is rendered though most of it lies
                            // below.
                            if (p.Y >= 0 && p.Y <= Y_Max)
                            {
                                (row as TableRow).RenderTableRowContent();
                            }
                            else if (p.Y < 0)
                            {
                                // A row starting above the viewport is rendered when its bottom
                                // still reaches it: p.Y -30 with height 50 ends at 20 and is
                                // rendered, while p.Y -60 with height 50 ends at -10 and is not.
                                // Rows with no measured height are skipped.
                                if (row.ActualHeight > 0 && p.Y + row.ActualHeight >= 0)
                                {
                                    (row as TableRow).RenderTableRowContent();
                                }
                            }
                            else if (p.Y > Y_Max)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces a synchronous layout pass so rows just added or removed have positions before
        /// later viewport checks or scroll math.
        /// </summary>
        private void UpdateScrollViewerLayout()
        {
            if (_contentScrollViewer != null)
            {
                _contentScrollViewer.UpdateLayout();
            }
        }

        /// <summary>
        /// Applies rowEditFunc to each row matching rowSelectFunc, in _rows order; the filter is
        /// evaluated lazily over _rows, so an edit that adds or removes rows during the loop makes
        /// the enumeration throw.
        /// </summary>
        public void EditRows(Func<BaseTableRow, bool> rowSelectFunc, Action<BaseTableRow> rowEditFunc)
        {
            if (rowSelectFunc == null) { throw new ArgumentNullException(nameof(rowSelectFunc)); }
            if (rowEditFunc == null) { throw new ArgumentNullException(nameof(rowEditFunc)); }

            foreach (var row in _rows.Where(rowSelectFunc))
            {
                rowEditFunc(row);
            }
        }

        /// <summary>
        /// Toggles a group row and shows or hides the rows under it: those after it in _rows up to,
        /// but not including, the next group row.
        /// </summary>
        public void ShowOrHideChildrenOf(TableGroupRow tableGroupRow)
        {
            if (tableGroupRow == null)
            { return; }

            tableGroupRow.IsExpanded = !tableGroupRow.IsExpanded;

            // Becomes true on reaching the group row; rows before it are not touched.
            bool isChild = false;
            foreach (var row in _rows)
            {
                if (row == tableGroupRow)
                {
                    isChild = true;
                }
                else
                {
                    if (row.IsGroupRow && isChild)
                    {
                        // The next group row starts another section, so the walk ends there.
                        break;
                    }

                    if (isChild)
                    {
                        if (tableGroupRow.IsExpanded)
                        {
                            row.Show();
                        }
                        else
                        {
                            // 目前的需求只要隱藏所屬分組所有之資料列都會清除已選取之資料列
                            if (_internalSelectedTableRow != null && _internalSelectedTableRow == row)
                            {
                                UpdateSelectedTableRow(null);
                            }
                            row.Hide();
                        }
                    }
                }
            }

            // Showing rows can bring unrendered rows into the viewport, and hiding rows pulls rows
            // from below into it.
            UpdateRowsInScrollViewerViewportArea();
        }

        public void SetTableViewExpand(bool isExpanded)
        {
            if (_rows != null)
            {
                foreach (var row in _rows)
                {
                    if (row is TableGroupRow)
                    {
                        var groupRow = row as TableGroupRow;
                        // ShowOrHideChildrenOf toggles, so only groups not yet in the asked state
                        // are passed to it; every group then ends at isExpanded.
                        if (groupRow.IsExpanded != isExpanded)
                        {
                            ShowOrHideChildrenOf(groupRow);
                        }
                    }
                }
            }
        }

        private void ItemSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Each action is mirrored in _rows and the panel, so _rows keeps matching
                // ItemsSource one row per item. Replace and Move remove the rows at the old index
                // and build new ones at the new index.
                case NotifyCollectionChangedAction.Add:
                    AddRowsOfItems(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveRowsOfItems(e);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveRowsOfItems(e);
                    AddRowsOfItems(e);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RemoveAllRows();
                    break;
            }

            // Runs for every action, so the empty message follows the row count.
            ShowOrHideEmptyDataDescription();
        }

        /// <summary>
        /// Inserts a row for each new item at its collection index, into both the panel and _rows.
        /// The empty message, when present, sits after all rows, so panel and _rows indexes match:
        /// adding at index 3 to three rows places the new row before the message.
        /// </summary>
        private void AddRowsOfItems(NotifyCollectionChangedEventArgs e)
        {
            // Does nothing when Content is not the StackPanel built by CreateRowsGroup.
            StackPanel mainPanel = Content as StackPanel;
            if (mainPanel == null) { return; }

            for (int i = 0; i < e.NewItems.Count; i++)
            {
                var row = CreateTableRow(e.NewItems[i]);
                mainPanel.Children.Insert(e.NewStartingIndex + i, row);
                _rows.Insert(e.NewStartingIndex + i, row);

                if (RowCreated != null)
                {
                    RowCreated(this, new TableRowEventArgs(row));
                }
            }

            UpdateScrollViewerLayout();
        }

        /// <summary>
        /// Rows are collected by index first and removed by reference afterwards, so a removal
        /// cannot shift the indexes still to be read: OldStartingIndex 2 with two old items takes
        /// rows 2 and 3.
        /// </summary>
        private void RemoveRowsOfItems(NotifyCollectionChangedEventArgs e)
        {
            StackPanel mainPanel = Content as StackPanel;
            if (mainPanel == null) { return; }

            List<BaseTableRow> removingRows = new List<BaseTableRow>();
            for (int i = 0; i < e.OldItems.Count; i++)
            {
                removingRows.Add(_rows[e.OldStartingIndex + i]);
            }

            foreach (BaseTableRow row in removingRows)
            {
                _rows.Remove(row);
                // Removing by reference leaves the empty message and the other rows in place.
                mainPanel.Children.Remove(row);
            }

            UpdateScrollViewerLayout();
        }

        /// <summary>
        /// Reset is raised when the collection is cleared; its rows are removed by reference, as in
        /// RemoveRowsOfItems, so the empty data description stays in the panel.
        /// </summary>
        private void RemoveAllRows()
        {
            StackPanel mainPanel = Content as StackPanel;
            if (mainPanel == null) { return; }

            foreach (BaseTableRow row in _rows)
            {
                mainPanel.Children.Remove(row);
            }
            // Cleared after the loop, since removing from _rows while enumerating it would throw.
            _rows.Clear();

            UpdateScrollViewerLayout();
        }

        /// <summary>
        /// Changed columns need a new header too, so the flag is reset before the full rebuild.
        /// </summary>
        protected override void NotifyColumnsChanged()
        {
            _headerGroupCreated = false;
            UpdateView();
        }

        /// <summary>
        /// Builds a new StackPanel with one row per ItemsSource item and refills _rows to match; a
        /// null source gives an empty panel.
        /// </summary>
        private StackPanel CreateRowsGroup()
        {
            // Empties _rows in place, keeping the same list object.
            while (_rows.Count > 0)
            {
                _rows.RemoveAt(0);
            }

            StackPanel mainPanel = new StackPanel() { Orientation = Orientation.Vertical };

            // The old message belonged to the old panel; the new panel gets its own when needed.
            _emptyDataDescriptionText = null;

            IEnumerable<object> dataSource = ItemsSource;
            if (dataSource != null)
            {
                int rowIndex = 0;
                foreach (var rowData in dataSource)
                {
                    var row = CreateTableRow(rowData);
                    // Alternation counts every row, group rows included: indexes 0, 2 and 4 are
                    // not odd rows, while 1, 3 and 5 are.
                    row.IsOodRow = (rowIndex % 2 == 0 ? false : true);
                    row.EveryOtherRowDisplayDifferently = EveryOtherRowDisplayDifferently;
                    rowIndex++;

                    mainPanel.Children.Add(row);
                    _rows.Add(row);

                    // RowCreated is raised after the row is in both the panel and _rows.
                    if (RowCreated != null)
                    {
                        RowCreated(this, new TableRowEventArgs(row));
                    }
                }
            } // end if

            return mainPanel;
        }

        /// <summary>
        /// Items implementing ITableViewSectionDataItem become group rows and everything else
        /// becomes a data row; both kinds route clicks to TableRowClick.
        /// </summary>
        private BaseTableRow CreateTableRow(object rowData)
        {
            BaseTableRow row;
            var itemData = rowData as ITableViewSectionDataItem;
            if (itemData != null)
            {
                row = CreateTableGroupRow(itemData);
            }
            else
            {
                row = CreateTableDataRow(rowData);
            }
            row.Click += TableRowClick;
            return row;
        }

        private TableRow CreateTableDataRow(object rowData)
        {
            // Content is built at once when no ScrollViewer exists yet or the mode is Normal;
            // otherwise it waits for UpdateRowsInScrollViewerViewportArea.
            bool renderUIImmediately = _contentScrollViewer == null || RenderMode == TableViewRenderMode.Normal;
            TableRow row = new TableRow(this, rowData, renderUIImmediately);

            if (RowMinHeight > 0)
            {
                row.SetMinHeight(RowMinHeight);
            }

            row.Margin = RowMargin;
            row.Select += TableRowSelect;
            row.DoubleClick += TableRowDoubleClick;

            if (RowExpandedContentSupportAsyncLoad)
            {
                row.AsyncLoadExpandedData += TableRowAsyncLoad;
            }

            return row;
        }

        /// <summary>
        /// The style is chosen at creation; RefreshGroupRowStyle reapplies it when the selector
        /// changes.
        /// </summary>
        private TableGroupRow CreateTableGroupRow(ITableViewSectionDataItem rowData)
        {
            return new TableGroupRow(this, rowData, GetGroupRowStyle(rowData));
        }

        private void RefreshGroupRowStyle()
        {
            if (_rows != null)
            {
                foreach (var row in _rows)
                {
                    if (row is TableGroupRow)
                    {
                        row.Style = GetGroupRowStyle(row.RowData);
                    }
                }
            }
        }

        /// <summary>
        /// The selector wins when it returns a style; a null result or no selector falls back to
        /// GroupRowStyle, which may itself be null. The selector is called with a null container.
        /// </summary>
        private Style GetGroupRowStyle(object dataItem)
        {
            Style style = null;
            if (GroupRowStyleSelector != null)
            {
                style = GroupRowStyleSelector.SelectStyle(dataItem, null);
            }

            if (style == null)
            {
                style = GroupRowStyle;
            }

            return style;
        }

        /// <summary>
        /// Builds a Grid with one column per visible column definition, widths from GetActualWidth.
        /// Behavior columns, and custom-style columns that are not content columns, take a grid
        /// column but get no header, and columnIndex still advances for them.
        /// </summary>
        private Grid CreateHeaderGroup()
        {
            // The headers of the previous build are discarded with their grid, so they leave the
            // list and stop receiving the sort reset.
            foreach (TableHeaderElement header in _headerElements)
            {
                header.Click -= ClickSortHeader;
            }
            _headerElements.Clear();

            Grid headerGroup = new Grid();
            int columnIndex = 0;
            foreach (var column in ColumnDefinitions)
            {
                // Hidden columns get neither a grid column nor an index, so the header grid spans
                // the visible columns only.
                if (column.IsVisible)
                {
                    ColumnDefinition columnDef = new ColumnDefinition();
                    columnDef.Width = column.GetActualWidth();
                    headerGroup.ColumnDefinitions.Add(columnDef);

                    bool createHeader = true;
                    if (column is TableBehaviorColumnDefinition)
                    {
                        createHeader = false;
                    }
                    else if (column is TableCustomStyleColumnDefinition)
                    {
                        TableCustomStyleColumnDefinition customStyleColumn = column as TableCustomStyleColumnDefinition;
                        if (!customStyleColumn.IsContentColumn)
                        {
                            createHeader = false;
                        }
                    }

                    if (createHeader)
                    {
                        TableHeaderElement header = new TableHeaderElement(column, HeaderFontSize);
                        // With columns A (hidden), B and C, B goes to grid column 0 and C to grid
                        // column 1.
                        header.SetValue(Grid.ColumnProperty, columnIndex);
                        header.Click += ClickSortHeader;
                        headerGroup.Children.Add(header);
                        _headerElements.Add(header);
                    }
                    columnIndex++;
                }
            }

            return headerGroup;
        }

        private FrameworkElement GetRoot()
        {
            DependencyObject root = this,
                             parent = null;
            while (true)
            {
                parent = VisualTreeHelper.GetParent(root);
                if (parent == null)
                { break; }

                root = parent;
            }

            return root as FrameworkElement;
        }

        /// <summary>
        /// Decides by the count of _rows, not of ItemsSource, so _rows must already be up to date.
        /// </summary>
        private void ShowOrHideEmptyDataDescription()
        {
            if (_rows.Count == 0)
            {
                ShowEmptyDataDescription();
            }
            else
            {
                HideEmptyDataDescription();
            }
        }

        /// <summary>
        /// Does nothing when EmptyDataDescription is null or empty, or when Content is not a
        /// StackPanel. The TextBlock is created once per panel and appended after the rows; later
        /// calls only show it and refresh its text. FindResource throws when the
        /// EmptyDataDescriptionStyle resource cannot be found.
        /// </summary>
        private void ShowEmptyDataDescription()
        {
            StackPanel mainPanel = Content as StackPanel;
            if (mainPanel == null) { return; }

            if (!String.IsNullOrEmpty(EmptyDataDescription))
            {
                if (_emptyDataDescriptionText == null)
                {
                    _emptyDataDescriptionText = new TextBlock();
                    _emptyDataDescriptionText.FontSize = 16;
                    _emptyDataDescriptionText.Margin = new Thickness(0, 10, 0, 0);
                    _emptyDataDescriptionText.HorizontalAlignment = HorizontalAlignment.Center;
                    _emptyDataDescriptionText.Style = FindResource("EmptyDataDescriptionStyle") as Style;
                    mainPanel.Children.Add(_emptyDataDescriptionText);
                }
                _emptyDataDescriptionText.Visibility = Visibility.Visible;
                _emptyDataDescriptionText.Text = EmptyDataDescription;
            }
        }

        /// <summary>
        /// Collapses rather than removes, so the message can be shown again without adding it back.
        /// </summary>
        private void HideEmptyDataDescription()
        {
            if (_emptyDataDescriptionText != null)
            {
                _emptyDataDescriptionText.Visibility = Visibility.Collapsed;
            }
        }

        // 展開資料集事件
        private void TableRowAsyncLoad(object sender, TableRowAsyncLoadEventArgs e)
        {
            // Forwards the row's load context to the command; with no command the request is
            // dropped.
            if (RowExpandedDataAsyncLoadCommand != null)
            {
                RowExpandedDataAsyncLoadCommand(e.Context);
            }
        }

        /// <summary>
        /// Data rows become selected before RowClick is raised, while group rows only raise
        /// RowClick. A handler that sets Handled stops RowClickCommand; without handlers the
        /// command runs for data rows.
        /// </summary>
        private void TableRowClick(object sender, TableRowEventArgs e)
        {
            if (!e.TableRow.IsGroupRow)
            {
                UpdateSelectedTableRow(e.TableRow);
            }

            if (RowClick != null)
            {
                var args = new TableRowClickEventArgs(e.TableRow);
                RowClick(this, args);
                if (args.Handled) { return; }
            }

            if (!e.TableRow.IsGroupRow)
            {
                var command = RowClickCommand;
                if (command != null)
                {
                    command(e.TableRow.RowData);
                }
            }
        }

        /// <summary>
        /// Selects the row, then invokes RowClickCommand, the same command a single click uses;
        /// when IsRowDoubleClickEnabled is false nothing happens.
        /// </summary>
        private void TableRowDoubleClick(object sender, TableRowEventArgs e)
        {
            if (IsRowDoubleClickEnabled)
            {
                UpdateSelectedTableRow(sender as TableRow);

                var command = RowClickCommand;
                if (command != null)
                {
                    command(e.TableRow.RowData);
                }
            }
        }

        /// <summary>
        /// Selects the sending row, then passes its item to RowSelectCommand when one is set.
        /// </summary>
        private void TableRowSelect(object sender, TableRowEventArgs e)
        {
            TableRow row = sender as TableRow;
            UpdateSelectedTableRow(row);

            var command = RowSelectCommand;
            if (command != null)
            {
                command(e.TableRow.RowData);
            }
        }

        /// <summary>
        /// Maps an item to its row through the item's index in ItemsSource; returns null for null
        /// or unknown items.
        /// </summary>
        private BaseTableRow FindTableRow(object item)
        {
            if (item != null)
            {
                int itemIndex = IndexOfItemInItemsSource(item);
                if (itemIndex >= 0)
                {
                    return _rows[itemIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// The guard compares with the item this control last wrote, so the change callback
        /// triggered when UpdateSelectedTableRow writes SelectedItem returns at once. A non-null
        /// item not in ItemsSource leaves the current row selected; null clears it.
        /// </summary>
        public void UpdateSelectedItem(object item)
        {
            if (_internalSelectedItem != item)
            {
                int itemIndex = IndexOfItemInItemsSource(item);
                if (itemIndex >= 0)
                {
                    UpdateSelectedTableRow(_rows[itemIndex]);
                }
                else
                {
                    if (item == null)
                    {
                        UpdateSelectedTableRow(null);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selection: unmarks the old row, marks the new one, writes SelectedItem and
        /// raises RowSelectedIndexChanged.
        /// </summary>
        private void UpdateSelectedTableRow(BaseTableRow tableRow)
        {
            if (!IsRowSelectedEnabled)
            { return; }

            // Clearing raises RowSelectedIndexChanged with -1, even when nothing was selected.
            if (tableRow == null)
            {
                if (_internalSelectedTableRow != null)
                {
                    _internalSelectedTableRow.IsSelected = false;
                    _internalSelectedTableRow = null;
                }

                // _internalSelectedItem is written before SelectedItem so the resulting change
                // callback finds them equal and does not re-enter.
                _internalSelectedItem = null;
                SelectedItem = null;

                OnRowSelectedIndexChanged(-1);
            }
            else
            {
                // Choosing the current row again does nothing and raises no event.
                if (tableRow != _internalSelectedTableRow)
                {
                    if (_internalSelectedTableRow != null)
                    {
                        _internalSelectedTableRow.IsSelected = false;
                    }

                    _internalSelectedTableRow = tableRow;
                    _internalSelectedTableRow.IsSelected = true;

                    object selectedItem = null;
                    // A row's index is also its item's index: the row at _rows[4] reports
                    // ItemsSource.ElementAt(4). A row not in _rows gives -1 and a null
                    // SelectedItem.
                    int rowIndex = IndexOfRowInRows(_internalSelectedTableRow);
                    if (rowIndex >= 0)
                    {
                        selectedItem = ItemsSource.ElementAt(rowIndex);
                    }

                    _internalSelectedItem = selectedItem;
                    SelectedItem = selectedItem;

                    OnRowSelectedIndexChanged(rowIndex);
                }
            }
        }

        /// <summary>
        /// Linear search by reference (object ==) that returns the first match or -1; equal but
        /// distinct objects and boxed values are not found, and a duplicate item resolves to its
        /// first occurrence.
        /// </summary>
        private int IndexOfItemInItemsSource(object item)
        {
            var source = ItemsSource;
            if (source != null)
            {
                int i = 0;
                foreach (var o in source)
                {
                    if (o == item)
                    {
                        return i;
                    }
                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reference search in _rows; -1 when the row is not there.
        /// </summary>
        private int IndexOfRowInRows(BaseTableRow row)
        {
            int i = 0;
            foreach (var o in _rows)
            {
                if (o == row)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        private void OnRowSelectedIndexChanged(int rowIndex)
        {
            if (RowSelectedIndexChanged != null)
            {
                RowSelectedIndexChanged(this, new TableViewSelectedIndexEventArgs(rowIndex));
            }
        }

        /// <summary>
        /// For a sortable header, None goes to Asc, then Desc and Asc alternate. Every other header
        /// is deselected, but their directions reset to None only when the clicked header sorts, so
        /// clicking a non-sortable header keeps the current sort indicator. SortCommand fires only
        /// for sortable headers.
        /// </summary>
        private void ClickSortHeader(object sender, RoutedEventArgs e)
        {
            TableHeaderElement clickItem = sender as TableHeaderElement;
            if (clickItem != null)
            {
                if (clickItem.SupportToSort)
                {
                    if (clickItem.SortByDirection == TableViewSortByDirection.None)
                    {
                        clickItem.SortByDirection = TableViewSortByDirection.Asc;
                    }
                    else
                    {
                        clickItem.SortByDirection = (clickItem.SortByDirection == TableViewSortByDirection.Asc ? TableViewSortByDirection.Desc : TableViewSortByDirection.Asc);
                    }
                }
                clickItem.IsSelected = true;

                foreach (TableHeaderElement item in _headerElements)
                {
                    if (clickItem != item)
                    {
                        if (clickItem.SupportToSort)
                        {
                            item.SortByDirection = TableViewSortByDirection.None;
                        }
                        item.IsSelected = false;
                    }
                }

                if (clickItem.SupportToSort && SortCommand != null)
                {
                    SortCommand(new TableViewSortInfo(clickItem.SortByDirection, clickItem.SortByField));
                }
            }
        }

        #endregion

        #region 繼承
        /// <summary>
        /// Takes the ContentScrollViewer template part; if the template lacks it, lazy rendering,
        /// ScrollToRow and the first automatic scroll stay inactive, and rows render at once.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _contentScrollViewer = GetTemplateChild("ContentScrollViewer") as ScrollViewer;
            if (_contentScrollViewer != null)
            {
                _contentScrollViewer.ScrollChanged += ScrollViewerScrollChanged;
                // LayoutUpdated fires after every layout pass; _firstAutoScrollPending lets the scroll to the
                // selected item happen only once, after the first time the rows panel has
                // children.
                _contentScrollViewer.LayoutUpdated += (s, e) =>
                {
                    // If AutoScrollToItem is off or nothing is selected, the handler does nothing
                    // but the pending flag stays set, so a later selection can still trigger the
                    // first scroll.
                    if (_autoScrollToItem && _firstAutoScrollPending && SelectedItem != null)
                    {
                        // Expects the viewer's content to be a ContentPresenter showing the rows
                        // StackPanel.
                        ContentPresenter presenter = _contentScrollViewer.Content as ContentPresenter;
                        if (presenter != null)
                        {
                            // 建立 mainPanel 成功後，執行一次自動偏移至己選擇項目
                            StackPanel mainPanel = presenter.Content as StackPanel;
                            // Until rows exist the scroll would find nothing, so _firstAutoScrollPending stays
                            // true and the next layout pass tries again.
                            if (mainPanel != null && mainPanel.Children.Count > 0)
                            {
                                // The flag is cleared after this call even when no row was found
                                // or the scroll failed inside ScrollToRow, so no retry follows.
                                ScrollToRow(SelectedItem);
                                _firstAutoScrollPending = false;
                            }
                        }
                    }
                };
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Raised before each rebuild; handlers can change the RenderMode in the args.
        /// </summary>
        public event EventHandler<TableViewPreRenderEventArgs> PreRender;

        /// <summary>
        /// Raised for each row built in a rebuild or inserted from a collection change.
        /// </summary>
        public event EventHandler<TableRowEventArgs> RowCreated;

        /// <summary>
        /// Raised for clicks on both data and group rows; setting Handled skips RowClickCommand.
        /// </summary>
        public event EventHandler<TableRowClickEventArgs> RowClick;

        /// <summary>
        /// Carries the selected row's index in _rows, or -1 when the selection is cleared.
        /// </summary>
        public event EventHandler<TableViewSelectedIndexEventArgs> RowSelectedIndexChanged;
        #endregion
    }
}
