using System.Windows;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Base of columns with a custom cell style. Only columns marked as content columns get a
    /// header and belong to the content area of a row.
    /// </summary>
    public abstract class TableCustomStyleColumnDefinition : TableColumnDefinition
    {
        public static readonly DependencyProperty IsContentColumnProperty = DependencyProperty.Register("IsContentColumn", typeof(bool), typeof(TableCustomStyleColumnDefinition),
            new PropertyMetadata(false));

        /// <summary>
        /// False (the default) treats the column like a behavior column: no header, and it spans
        /// both grid rows of a row.
        /// </summary>
        public bool IsContentColumn
        {
            get
            {
                return (bool)this.GetValue(IsContentColumnProperty);
            }
            set
            {
                this.SetValue(IsContentColumnProperty, value);
            }
        }
    }
}
