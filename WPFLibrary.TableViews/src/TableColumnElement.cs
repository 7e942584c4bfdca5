using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Cell element of a column in one row. A left button release on it raises Select and then
    /// Click; the row listens to Click only for clickable columns.
    /// </summary>
    public abstract class TableColumnElement : Control
    {
        /// <summary>
        /// Changing IsSelected runs ChangeToSelectedState or ChangeToUnselectedState. The
        /// background flags have no callback and are only for the template.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool),
            typeof(TableColumnElement), new PropertyMetadata(false, new PropertyChangedCallback(IsSelectedChanged)));
        public static readonly DependencyProperty AutoGenerateColumnBackgroundProperty = DependencyProperty.Register("AutoGenerateColumnBackground", typeof(bool),
            typeof(TableColumnElement), new PropertyMetadata(false));
        public static readonly DependencyProperty ColumnBackgroundUseFirstColorProperty = DependencyProperty.Register("ColumnBackgroundUseFirstColor", typeof(bool),
            typeof(TableColumnElement), new PropertyMetadata(false));

        public static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TableColumnElement element = d as TableColumnElement;
            if (element != null)
            {
                if ((bool)e.NewValue)
                {
                    element.ChangeToSelectedState();
                }
                else
                {
                    element.ChangeToUnselectedState();
                }
            }
        }

        public event EventHandler<EventArgs> Select;
        public event EventHandler<EventArgs> Click;

        protected TableColumnElement()
        {
            this.MouseLeftButtonUp += new MouseButtonEventHandler(TableColumnElement_MouseLeftButtonUp);
        }

        /// <summary>
        /// Follows the selection of the row the cell belongs to.
        /// </summary>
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
        /// Whether the cell shows a generated column background.
        /// </summary>
        public bool AutoGenerateColumnBackground
        {
            get
            {
                return (bool)GetValue(AutoGenerateColumnBackgroundProperty);
            }
            set
            {
                SetValue(AutoGenerateColumnBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Picks the first of the two alternating column colors, otherwise the second.
        /// </summary>
        public bool ColumnBackgroundUseFirstColor
        {
            get
            {
                return (bool)GetValue(ColumnBackgroundUseFirstColorProperty);
            }
            set
            {
                SetValue(ColumnBackgroundUseFirstColorProperty, value);
            }
        }

        public abstract void ChangeToSelectedState();

        public abstract void ChangeToUnselectedState();

        private void TableColumnElement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The event is not marked handled, so the row sees the release as well.
            if (Select != null)
            {
                Select(this, EventArgs.Empty);
            }

            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}
