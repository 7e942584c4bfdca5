using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace WPFLibrary.TableViews
{
    /// <summary>
    /// Base of the table and of the stand-alone header row: holds the column definitions and tells
    /// the derived control when they change, so it can rebuild its content.
    /// </summary>
    public abstract class InternalBaseTableView : ContentControl
    {
        private readonly ObservableCollection<TableColumnDefinition> _columnDefinitions;

        protected InternalBaseTableView()
        {
            _columnDefinitions = new ObservableCollection<TableColumnDefinition>();
            _columnDefinitions.CollectionChanged += ColumnDefinitionsCollectionChanged;
        }

        /// <summary>
        /// Column definitions in display order. Adding, removing, replacing or moving a column
        /// raises NotifyColumnsChanged; changing a property of a column does not.
        /// </summary>
        public ObservableCollection<TableColumnDefinition> ColumnDefinitions
        {
            get
            {
                return _columnDefinitions;
            }
        }

        /// <summary>
        /// Called after the column collection changed. The derived control rebuilds what depends
        /// on the columns.
        /// </summary>
        protected abstract void NotifyColumnsChanged();

        private void ColumnDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // While XAML is still filling the collection the control is not initialized yet; the
            // changes are then handled once in OnInitialized, when the default style and its
            // resources are in place.
            if (this.IsInitialized)
            {
                NotifyColumnsChanged();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (_columnDefinitions.Count > 0)
            {
                NotifyColumnsChanged();
            }
        }
    }
}
