/*
 * Builds a data row of a table view as one grid whose columns mirror the view's visible column
 * definitions. The constructor creates the empty one-row grid, and RenderTableRowContent adds the
 * cells, either at once or later, but only once. Selecting marks the cells selected and opens a
 * second grid row with expanded content styled by the view, built at once or after an
 * AsyncLoadExpandedData handler calls back. Unselecting hides that content unless the view keeps
 * rows always expanded. A template loading text shows while a load is pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WPFLibrary.TableViews
{
    public class TableRow : BaseTableRow
    {
        public override bool IsGroupRow
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Minimum height for grid row 0; zero or below leaves the row's MinHeight alone.
        /// </summary>
        double _minHeight;

        TextBlock _textLoading;
        /// <summary>
        /// Remembers that loading text was requested, so OnApplyTemplate can show it if the request
        /// came before the template existed.
        /// </summary>
        bool _textLoadingShouldBeVisible;

        ContentControl _expandedContentControl;
        /// <summary>
        /// True from raising AsyncLoadExpandedData until the callback arrives; it stops a second
        /// load from starting in between.
        /// </summary>
        bool _isLoadingExpandedContentData;
        int _contentColumnSpan;

        public event EventHandler<TableRowEventArgs> Select;
        public event EventHandler<TableRowEventArgs> DoubleClick;
        public event EventHandler<TableRowAsyncLoadEventArgs> AsyncLoadExpandedData;
        
        static TableRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableRow), new FrameworkPropertyMetadata(typeof(TableRow)));
        }

        /// <summary>
        /// First grid column of the content columns, or -1 when there are none; together with
        /// _contentColumnSpan it places the background and expanded content, and -1 also stops
        /// ShowExpandedRow.
        /// </summary>
        private int _contentColumnStartIndex = -1;
        public TableRow(TableView tableView, object rowData, bool renderUIImmediately)
            : base(tableView, rowData)
        {
            if (tableView.ColumnDefinitions == null)
            {
                throw new ArgumentNullException("tableView.ColumnDefinitions");
            }

            this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(TableRow_MouseLeftButtonUp);
            this.MouseDoubleClick += new MouseButtonEventHandler(TableRow_MouseDoubleClick);

            // The container grid exists from construction on, so SetMinHeight, selection and
            // deferred rendering can rely on Content being a Grid.
            RenderTableRowContainer();

            if (renderUIImmediately)
            {
                RenderTableRowContent();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textLoading = this.GetTemplateChild("TextLoading") as TextBlock;

            if (_textLoadingShouldBeVisible)
            {
                ShowLoading();
            }
        }

        public void SetMinHeight(double minHeight)
        {
            _minHeight = minHeight;

            if (_minHeight > 0)
            {
                Grid rootGrid = this.Content as Grid;
                if (rootGrid != null && rootGrid.RowDefinitions.Count >= 1)
                {
                    rootGrid.RowDefinitions[0].MinHeight = _minHeight;
                }
            }
        }
        
        private void RenderTableRowContainer()
        {
            Grid rootGrid = new Grid();
            RowDefinition rowDefinition = new RowDefinition();
            rootGrid.RowDefinitions.Add(rowDefinition);
            if (_minHeight > 0)
            {
                rowDefinition.MinHeight = _minHeight;
            }
            this.Content = rootGrid;
        }

        /// <summary>
        /// Runs once: the flag is set first, so later calls return at once. With always expanded
        /// rows the expanded row opens right after the cells exist, since ShowExpandedRow needs the
        /// content column range computed here.
        /// </summary>
        public void RenderTableRowContent()
        {
            if (!this.IsUIContentLoaded)
            {
                this.IsUIContentLoaded = true;

                Grid rootGrid = this.Content as Grid;
                if (rootGrid != null)
                {
                    RenderTableRowContent(rootGrid);

                    if(this._tableView.IsAlwaysRowExpanded)
                    {
                        this.ShowExpandedRow();
                    }
                }
            }
        }

        /// <summary>
        /// Grid column indexes count visible definitions only, so hidden ones leave no gaps.
        /// Behavior columns and custom-style columns not marked as content span both rows. Example:
        /// visible [behavior, text, text, non-content custom] gives start 1 and span 2, so expanded
        /// content sits in row 1 under columns 1 and 2.
        /// </summary>
        private void RenderTableRowContent(Grid rowContainerGrid)
        {
            _contentColumnStartIndex = -1;
            _contentColumnSpan = 0;

            ColumnDefinition columnDefinition;
            int columnDefIndex = 0;

            foreach (TableColumnDefinition colDef in _tableView.ColumnDefinitions)
            {
                if (colDef.IsVisible)
                {
                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = colDef.GetActualWidth();
                    rowContainerGrid.ColumnDefinitions.Add(columnDefinition);

                    // Only cells that are TableColumnElements get the row's selection state and
                    // the Select and Click wiring; other elements are just placed.
                    FrameworkElement uiElement = colDef.CreateElement(_rowData);
                    TableColumnElement tableColumnElement = uiElement as TableColumnElement;
                    if (tableColumnElement != null)
                    {
                        tableColumnElement.IsSelected = this.IsSelected;
                    }

                    uiElement.SetValue(Grid.ColumnProperty, columnDefIndex);
                    rowContainerGrid.Children.Add(uiElement);

                    bool belongToMainContentColumn = true;
                    if(colDef is TableBehaviorColumnDefinition)
                    {
                        belongToMainContentColumn = false;
                    }
                    else if(colDef is TableCustomStyleColumnDefinition && !((TableCustomStyleColumnDefinition)colDef).IsContentColumn)
                    {
                        belongToMainContentColumn = false;
                    }

                    if(!belongToMainContentColumn)
                    {
                        // A span of 2 takes effect once the second grid row is added, keeping
                        // these cells beside the expanded content.
                        uiElement.SetValue(Grid.RowSpanProperty, 2);
                    }
                    else
                    {
                        if(_contentColumnStartIndex == -1)
                        {
                            _contentColumnStartIndex = columnDefIndex;
                        }
                        _contentColumnSpan += 1;
                    }

                    TableColumnElement tableColumn = uiElement as TableColumnElement;
                    if (tableColumn != null)
                    {
                        tableColumn.Select += new EventHandler<EventArgs>(column_Select);
                    }
                    // Click is wired only for clickable definitions, while a cell's Select event
                    // always becomes the row's Select.
                    if (colDef.IsClickable && tableColumn != null)
                    {
                        tableColumn.Click += new EventHandler<EventArgs>(column_Click);
                    }

                    columnDefIndex += 1;
                }
            }

            if(_contentColumnStartIndex >= 0)
            {
                TableRowContentBackground tableRowContentBackground = new TableRowContentBackground();
                tableRowContentBackground.SetValue(Grid.ColumnProperty, _contentColumnStartIndex);
                tableRowContentBackground.SetValue(Grid.ColumnSpanProperty, _contentColumnSpan);
                tableRowContentBackground.SetValue(Grid.RowSpanProperty, 2);

                // Inserted first among the grid's children so it is drawn beneath the cells, which
                // come after it in panel order.
                rowContainerGrid.Children.Insert(0, tableRowContentBackground);
            }
        }

        private void column_Select(object sender, EventArgs e)
        {
            if (Select != null)
            {
                Select(this, new TableRowEventArgs(this));
            }
        }

        private void column_Click(object sender, EventArgs e)
        {
            this.OnClick();
        }
        
        private void TableRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DoubleClick != null)
            {
                DoubleClick(this, new TableRowEventArgs(this));
            }
        }

        void TableRow_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Select != null)
            {
                Select(this, new TableRowEventArgs(this));
            }
        }

        protected override void DoSelect()
        {
            SelectColumns();
            ShowExpandedRow();
        }

        /// <summary>
        /// Does nothing unless there is a content column and the view has an expanded content
        /// style. If the control exists, row 1 is reopened and the control shown; otherwise a
        /// subscribed AsyncLoadExpandedData handler is asked to load data, or without one the
        /// control is built at once from the row data.
        /// </summary>
        private void ShowExpandedRow()
        {
            if(_contentColumnStartIndex >= 0 && _tableView.RowExpandedContentStyle != null)
            {
                if (_expandedContentControl == null)
                {
                    if (AsyncLoadExpandedData != null)
                    {
                        // While a load is pending, further calls return without effect, so quick
                        // reselection does not start a second load.
                        if (!_isLoadingExpandedContentData)
                        {
                            ShowLoading();

                            _isLoadingExpandedContentData = true;
                            // The handler reports completion through the callback in the context;
                            // since DoAsyncLoadCompleted touches WPF elements, the callback must
                            // run on the row's dispatcher thread.
                            AsyncLoadExpandedData(this, new TableRowAsyncLoadEventArgs(_rowData, new TableRowAsyncLoadCallback(DoAsyncLoadCompleted)));
                        }
                    }
                    else
                    {
                        _expandedContentControl = CreateExpandedContentControl(_rowData);

                        _expandedContentControl.SetValue(Grid.ColumnProperty, _contentColumnStartIndex);
                        _expandedContentControl.SetValue(Grid.ColumnSpanProperty, _contentColumnSpan);
                        _expandedContentControl.SetValue(Grid.RowProperty, 1);
                        this.ExpandGridContainer().Children.Add(_expandedContentControl);
                    }
                }
                else
                {
                    this.ExpandGridContainer();

                    _expandedContentControl.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void SelectColumns()
        {
            TableColumnElement tableColumn;
            foreach (var elem in (this.Content as Grid).Children)
            {
                tableColumn = elem as TableColumnElement;
                if (tableColumn != null)
                {
                    tableColumn.IsSelected = true;
                }
            }
        }

        private void UnselectColumns()
        {
            TableColumnElement tableColumn;
            foreach (var elem in (this.Content as Grid).Children)
            {
                tableColumn = elem as TableColumnElement;
                if (tableColumn != null)
                {
                    tableColumn.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Builds the expanded control from the loaded data, not the row data, and opens row 1.
        /// Selection is not checked, so the content opens even if the row was unselected during the
        /// load.
        /// </summary>
        private void DoAsyncLoadCompleted(TableRowAsyncLoadContext asyncLoadContext)
        {
            this.HideLoading();

            _isLoadingExpandedContentData = false;

            _expandedContentControl = CreateExpandedContentControl(asyncLoadContext.LoadedData);

            _expandedContentControl.SetValue(Grid.ColumnProperty, _contentColumnStartIndex);
            _expandedContentControl.SetValue(Grid.ColumnSpanProperty, _contentColumnSpan);
            _expandedContentControl.SetValue(Grid.RowProperty, 1);
            this.ExpandGridContainer().Children.Add(_expandedContentControl);
        }

        private ContentControl CreateExpandedContentControl(Object data)
        {
            ContentControl cc = new ContentControl();
            cc.Style = this._tableView.RowExpandedContentStyle;
            // DataContext is set on Loaded, so until the control enters the visual tree it
            // inherits its parent's context; a later Loaded simply reassigns the same data.
            cc.Loaded += (s, e) =>
                {
                    cc.DataContext = data;
                };
            return cc;
        }

        protected override void DoUnselect()
        {
            UnselectColumns();

            if (!_tableView.IsAlwaysRowExpanded)
            {
                HideExpandedRow();
            }
        }

        private void HideExpandedRow()
        {
            if (_expandedContentControl != null)
            {
                // Removing row 1 collapses its height. The control, which the grid then places in
                // row 0, is also collapsed, so it takes no space there.
                this.ShrinkGridContainer();

                _expandedContentControl.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adds row 1 only when there is exactly one row, so repeated calls are harmless: 1 row
        /// becomes 2, 2 rows stay 2.
        /// </summary>
        private Grid ExpandGridContainer()
        {
            Grid rootGrid = this.Content as Grid;
            if (rootGrid.RowDefinitions.Count == 1)
            {
                rootGrid.RowDefinitions.Add(new RowDefinition());
            }

            return rootGrid;
        }

        /// <summary>
        /// Removes row 1 only when there are exactly two rows, so a row that was never expanded
        /// stays as it is.
        /// </summary>
        private Grid ShrinkGridContainer()
        {
            Grid rootGrid = this.Content as Grid;
            if (rootGrid.RowDefinitions.Count == 2)
            {
                rootGrid.RowDefinitions.RemoveAt(1);
            }
            return rootGrid;
        }

        private void ShowLoading()
        {
            if (_textLoading != null)
            {
                _textLoading.Visibility = System.Windows.Visibility.Visible;
            }
            _textLoadingShouldBeVisible = true;
        }

        private void HideLoading()
        {
            if (_textLoading != null)
            {
                _textLoading.Visibility = Visibility.Hidden;
            }
            _textLoadingShouldBeVisible = false;
        }
    }
    
    /// <summary>
    /// Passes the row data and the completion callback to AsyncLoadExpandedData handlers, bundled
    /// in one context object.
    /// </summary>
    public class TableRowAsyncLoadEventArgs : EventArgs
    {
        public TableRowAsyncLoadContext Context { get; private set; }

        public TableRowAsyncLoadEventArgs(object rowData, TableRowAsyncLoadCallback callback)
        {
            this.Context = new TableRowAsyncLoadContext(rowData, callback);
        }
    }
}
