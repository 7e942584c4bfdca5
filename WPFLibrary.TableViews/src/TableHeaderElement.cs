/*
 * Shows a column header as a radio button that draws a sort arrow when the header is selected and
 * its column can sort. The constructor copies text, sort direction, highlight and checked state
 * from a header definition, and keeps that definition to read the sort field and sortability.
 * Changes to sort direction or selection go through one callback into UpdateView. OnApplyTemplate
 * finds the arrow path and also calls UpdateView, so no arrow is drawn before the template is
 * applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPFLibrary.TableViews
{
    public class TableHeaderElement : RadioButton
    {
        #region Properties

        /// <summary>
        /// SortByDirection and IsSelected share DPChanged, so either change redraws the arrow;
        /// IsHighlighted has no callback, so changing it does not call UpdateView.
        /// </summary>
        public static readonly DependencyProperty SortByDirectionProperty = DependencyProperty.Register("SortByDirection", typeof(TableViewSortByDirection), 
            typeof(TableHeaderElement), new PropertyMetadata(TableViewSortByDirection.None, new PropertyChangedCallback(DPChanged)));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), 
            typeof(TableHeaderElement), new PropertyMetadata(false, new PropertyChangedCallback(DPChanged)));
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), 
            typeof(TableHeaderElement), new PropertyMetadata(false, null)); 

        public static void DPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TableHeaderElement obj = d as TableHeaderElement;
            if (obj != null)
            {
                obj.UpdateView();
            }
        }

        public TableViewSortByDirection SortByDirection
        {
            get 
            {
                return (TableViewSortByDirection)GetValue(SortByDirectionProperty);
            }
            set 
            {
                SetValue(SortByDirectionProperty, value);
            }
        }

        /// <summary>
        /// Read live from the column definition, so it reflects later changes there; a null
        /// definition already fails in the constructor when SortByDirection is copied.
        /// </summary>
        public String SortByField
        {
            get
            {
                return _column.SortByField;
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

        public bool IsHighlighted
        {
            get
            {
                return (bool)GetValue(IsHighlightedProperty);
            }
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
        }

        public bool SupportToSort
        {
            get
            {
                return _column.SupportToSort;
            }
        }

        #endregion Properties

        InternalBaseTableHeaderDefinition _column;
        Border _selectedBackground;
        Path _selectedArrow;

        static TableHeaderElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableHeaderElement), new FrameworkPropertyMetadata(typeof(TableHeaderElement)));
        }

        /// <summary>
        /// IsSelected, unlike the inherited IsChecked, is not copied here and stays false until a
        /// caller sets it; setting SortByDirection here already raises DPChanged, but with no
        /// template yet the arrow is untouched.
        /// </summary>
        public TableHeaderElement(InternalBaseTableHeaderDefinition column, int headerFontSize = 14)
        {
            this.FontSize = headerFontSize;

            _column = column;
            this.SortByDirection = _column.SortByDirection;
            this.Content = column.HeaderText;
            this.IsHighlighted = column.IsHighlighted;
            this.IsChecked = column.IsChecked;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _selectedBackground = this.GetTemplateChild("SelectedBackground") as Border;
            _selectedArrow = this.GetTemplateChild("SelectedArrow") as Path;
            
            UpdateView();
        }

        public void UpdateView()
        {
            // Hiding first means the arrow ends up hidden whenever the checks below fail, for
            // example after IsSelected turns false.
            if (_selectedArrow != null)
            {
                _selectedArrow.Visibility = System.Windows.Visibility.Hidden;
            }

            if(IsSelected && _selectedArrow != null && _column.SupportToSort)
            {
                // Asc uses the tv_DownArrow resource and every other direction, None included,
                // uses tv_UpArrow; for example Desc on a selected sortable header shows the up
                // arrow. FindResource throws if the key cannot be found.
                if (this.SortByDirection == TableViewSortByDirection.Asc)
                {
                    _selectedArrow.Visibility = System.Windows.Visibility.Visible;
                    _selectedArrow.Data = this.FindResource("tv_DownArrow") as Geometry;
                }
                else
                {
                    _selectedArrow.Visibility = System.Windows.Visibility.Visible;
                    _selectedArrow.Data = this.FindResource("tv_UpArrow") as Geometry;
                }
            }
        }
    }
}
