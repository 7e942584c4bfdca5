using System.Windows;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// A column of the table: its header, width and visibility, and the cell element it builds for
    /// each row.
    /// </summary>
    public abstract class TableColumnDefinition : InternalBaseTableHeaderDefinition
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(TableColumnDefinition),
            new PropertyMetadata(true));
        public static readonly DependencyProperty UIIndexProperty = DependencyProperty.Register("UIIndex", typeof(int), typeof(TableColumnDefinition),
            new PropertyMetadata(-1));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(TableColumnDefinition),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        /// <summary>
        /// Hidden columns get no grid column in the header or the rows.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (bool)this.GetValue(IsVisibleProperty);
            }
            set
            {
                this.SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Decides the background of the cells: a negative index (the default) gives none, even and
        /// odd indexes give the two alternating column colors.
        /// </summary>
        public int UIIndex
        {
            get
            {
                return (int)this.GetValue(UIIndexProperty);
            }
            set
            {
                this.SetValue(UIIndexProperty, value);
            }
        }

        /// <summary>
        /// Width of the column in the header and in every row, for example "120" or "2*". The
        /// default is "*".
        /// </summary>
        public GridLength Width
        {
            get
            {
                return (GridLength)this.GetValue(WidthProperty);
            }
            set
            {
                this.SetValue(WidthProperty, value);
            }
        }

        /// <summary>
        /// Clicks in the cells of a clickable column raise the row's Click, and so RowClickCommand.
        /// </summary>
        public virtual bool IsClickable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Width the grid column gets: Width while the column is visible, zero while it is hidden.
        /// </summary>
        public GridLength GetActualWidth()
        {
            if (!this.IsVisible)
            {
                return new GridLength(0);
            }

            return this.Width;
        }

        /// <summary>
        /// Builds the cell element of this column for one row.
        /// </summary>
        public abstract FrameworkElement CreateElement(object rowData);
    }
}
