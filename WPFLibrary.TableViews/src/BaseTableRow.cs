using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Common part of data rows and group rows: the row data, the selection state, the click
    /// event, the alternating-row flags and showing or hiding the row.
    /// </summary>
    public abstract class BaseTableRow : ContentControl
    {
        /// <summary>
        /// Changing IsSelected runs DoSelect or DoUnselect; setting the current value again does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool),
            typeof(BaseTableRow), new PropertyMetadata(false, new PropertyChangedCallback(IsSelectedChanged)));

        /// <summary>
        /// True for rows at an odd position in the source (1, 3, 5...). The theme shades such rows
        /// when EveryOtherRowDisplayDifferently is true.
        /// </summary>
        public static readonly DependencyProperty IsOodRowProperty = DependencyProperty.Register("IsOodRow", typeof(bool),
            typeof(BaseTableRow), new PropertyMetadata(false));
        public static readonly DependencyProperty EveryOtherRowDisplayDifferentlyProperty = DependencyProperty.Register("EveryOtherRowDisplayDifferently", typeof(bool),
            typeof(BaseTableRow), new PropertyMetadata(false));

        protected readonly TableView _tableView;
        protected readonly object _rowData;

        protected BaseTableRow(TableView tableView, object rowData)
        {
            _tableView = tableView;
            _rowData = rowData;
        }

        public static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseTableRow row = d as BaseTableRow;
            if (row != null)
            {
                if ((bool)e.NewValue)
                {
                    row.DoSelect();
                }
                else
                {
                    row.DoUnselect();
                }
            }
        }

        public abstract bool IsGroupRow { get; }

        /// <summary>
        /// The item of ItemsSource this row was built for.
        /// </summary>
        public object RowData
        {
            get
            {
                return _rowData;
            }
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// True once the cells of the row have been rendered; rows not yet loaded are rendered when
        /// they scroll into view.
        /// </summary>
        public bool IsUIContentLoaded { get; protected set; }

        public bool IsOodRow
        {
            get
            {
                return (bool)GetValue(IsOodRowProperty);
            }
            set
            {
                SetValue(IsOodRowProperty, value);
            }
        }

        public bool EveryOtherRowDisplayDifferently
        {
            get
            {
                return (bool)GetValue(EveryOtherRowDisplayDifferentlyProperty);
            }
            set
            {
                SetValue(EveryOtherRowDisplayDifferentlyProperty, value);
            }
        }

        /// <summary>
        /// Raised by OnClick: for a data row from a clickable column, for a group row on any left
        /// button release.
        /// </summary>
        public event EventHandler<TableRowEventArgs> Click;

        protected void OnClick()
        {
            if (Click != null)
            {
                Click(this, new TableRowEventArgs(this));
            }
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapses the row, so it takes no space and IsVisible becomes false.
        /// </summary>
        public void Hide()
        {
            this.Visibility = Visibility.Collapsed;
        }

        protected abstract void DoSelect();

        protected abstract void DoUnselect();
    }
}
