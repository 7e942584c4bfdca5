using System;
using System.Windows;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Header part of a column definition: what a TableHeaderElement copies when it is created.
    /// </summary>
    public abstract class InternalBaseTableHeaderDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(String), typeof(InternalBaseTableHeaderDefinition));
        public static readonly DependencyProperty SortByFieldProperty = DependencyProperty.Register("SortByField", typeof(String), typeof(InternalBaseTableHeaderDefinition));
        public static readonly DependencyProperty SupportToSortProperty = DependencyProperty.Register("SupportToSort", typeof(bool), typeof(InternalBaseTableHeaderDefinition),
            new PropertyMetadata(false));
        public static readonly DependencyProperty SortByDirectionProperty = DependencyProperty.Register("SortByDirection", typeof(TableViewSortByDirection), typeof(InternalBaseTableHeaderDefinition),
            new PropertyMetadata(TableViewSortByDirection.None));
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(InternalBaseTableHeaderDefinition),
            new PropertyMetadata(false));
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(InternalBaseTableHeaderDefinition),
            new PropertyMetadata(false));

        /// <summary>
        /// Text shown in the column header.
        /// </summary>
        public String HeaderText
        {
            get
            {
                return this.GetValue(HeaderTextProperty) as String;
            }
            set
            {
                this.SetValue(HeaderTextProperty, value);
            }
        }

        /// <summary>
        /// Field name handed to SortCommand when the header is clicked.
        /// </summary>
        public String SortByField
        {
            get
            {
                return this.GetValue(SortByFieldProperty) as String;
            }
            set
            {
                this.SetValue(SortByFieldProperty, value);
            }
        }

        /// <summary>
        /// Only headers of columns that support sorting change direction, show the arrow and raise
        /// SortCommand.
        /// </summary>
        public bool SupportToSort
        {
            get
            {
                return (bool)this.GetValue(SupportToSortProperty);
            }
            set
            {
                this.SetValue(SupportToSortProperty, value);
            }
        }

        /// <summary>
        /// Initial sort direction of the header.
        /// </summary>
        public TableViewSortByDirection SortByDirection
        {
            get
            {
                return (TableViewSortByDirection)this.GetValue(SortByDirectionProperty);
            }
            set
            {
                this.SetValue(SortByDirectionProperty, value);
            }
        }

        /// <summary>
        /// Initial highlight of the header, for the template.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return (bool)this.GetValue(IsHighlightedProperty);
            }
            set
            {
                this.SetValue(IsHighlightedProperty, value);
            }
        }

        /// <summary>
        /// Initial check state of the header.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return (bool)this.GetValue(IsCheckedProperty);
            }
            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }
    }
}
