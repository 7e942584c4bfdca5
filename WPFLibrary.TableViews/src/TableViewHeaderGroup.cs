/*
 * Builds the header row of a table view as a grid with one column per visible column definition
 * and a clickable header over each content column. The row is rebuilt when the control loads and
 * again whenever the column definitions change. A header click moves that header's sort direction,
 * selects it and deselects the others, then passes the new direction and field to SortCommand.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WPFLibrary.TableViews
{
    public class TableViewHeaderGroup : InternalBaseTableView
    {
        /// <summary>
        /// SortCommand is a dependency property, so it can be set through bindings or styles as
        /// well as in code.
        /// </summary>
        public static readonly DependencyProperty SortCommandProperty =
            DependencyProperty.Register("SortCommand", typeof(TableViewSortCommand), typeof(TableViewHeaderGroup));

        /// <summary>
        /// Headers created by the latest UpdateView; sortHeader_Click walks this list to reset
        /// every header other than the clicked one.
        /// </summary>
        private List<TableHeaderElement> _headerElements;

        public TableViewHeaderGroup()
        {
            _headerElements = new List<TableHeaderElement>();
            // The handler runs on every Loaded event, so a control that is loaded more than once
            // rebuilds its headers each time.
            this.Loaded += TableViewHeaderGroup_Loaded;
        }

        void TableViewHeaderGroup_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateView();
        }

        protected override void NotifyColumnsChanged()
        {
            this.UpdateView();
        }

        public void UpdateView()
        {
            // The headers of the previous build are discarded with their grid, so they leave the
            // list and stop receiving the sort reset.
            foreach (TableHeaderElement header in _headerElements)
            {
                header.Click -= sortHeader_Click;
            }
            _headerElements.Clear();

            Grid rootGrid = new Grid();
            ColumnDefinition columnDefinition;
            TableHeaderElement headerElement;
            // Counts visible columns rather than headers, so a column without a header still takes
            // a grid slot; for example, a behavior column followed by a text column puts the text
            // header in grid column 1.
            int columnIndex = 0;

            foreach (TableColumnDefinition column in this.ColumnDefinitions)
            {
                if (column.IsVisible)
                {
                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = column.GetActualWidth();
                    rootGrid.ColumnDefinitions.Add(columnDefinition);

                    bool createHeader = true;

                    // Behavior columns, and custom-style columns that are not content columns, get
                    // an empty grid column with no header.
                    if (column is TableBehaviorColumnDefinition)
                    {
                        createHeader = false;
                    }
                    else if (column is TableCustomStyleColumnDefinition)
                    {
                        if (!(column as TableCustomStyleColumnDefinition).IsContentColumn)
                        {
                            createHeader = false;
                        }
                    }

                    if (createHeader)
                    {
                        headerElement = new TableHeaderElement(column, 14);
                        headerElement.SetValue(Grid.ColumnProperty, columnIndex);
                        // This subscription is removed at the start of the next rebuild.
                        headerElement.Click += sortHeader_Click;
                        rootGrid.Children.Add(headerElement);
                        _headerElements.Add(headerElement);
                    }

                    columnIndex++;
                }
            }

            // Replacing Content drops the previous grid together with its headers.
            this.Content = rootGrid;
        }

        private void sortHeader_Click(object sender, RoutedEventArgs e)
        {
            TableHeaderElement header = sender as TableHeaderElement;

            if (header != null)
            {
                if (header.SupportToSort)
                {
                    // From None the first click gives Asc, and each later click toggles between
                    // Asc and Desc, so successive clicks go None, Asc, Desc, Asc.
                    if (header.SortByDirection == TableViewSortByDirection.None)
                    {
                        header.SortByDirection = TableViewSortByDirection.Asc;
                    }
                    else
                    {
                        header.SortByDirection = (header.SortByDirection == TableViewSortByDirection.Asc ? TableViewSortByDirection.Desc : TableViewSortByDirection.Asc);
                    }
                }

                header.IsSelected = true;

                foreach (TableHeaderElement item in _headerElements)
                {
                    if (header != item)
                    {
                        // Other headers lose their direction only when the clicked header sorts; a
                        // click on a non-sorting header deselects them but leaves their directions
                        // as they were.
                        if (header.SupportToSort)
                        {
                            item.SortByDirection = TableViewSortByDirection.None;
                        }

                        item.IsSelected = false;
                    }
                }

                // A non-sorting header or an unset SortCommand stops here with only the selection
                // changed.
                if (header.SupportToSort && this.SortCommand != null)
                {
                    this.SortCommand(new TableViewSortInfo(header.SortByDirection, header.SortByField));
                }
            }
        }

        public TableViewSortCommand SortCommand
        {
            get { return this.GetValue(SortCommandProperty) as TableViewSortCommand; }
            set { this.SetValue(SortCommandProperty, value); }
        }
    }
}
