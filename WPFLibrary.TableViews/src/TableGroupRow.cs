/*
 * Represents a group row of a table view: it reports itself as a group row, binds to a section
 * data item, takes its style from the caller and starts expanded. Releasing the left mouse button
 * passes into the base row's click handling. The selection hooks are empty, so selecting or
 * unselecting changes nothing on this row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WPFLibrary.TableViews
{
    public class TableGroupRow : BaseTableRow
    {
        public override bool IsGroupRow
        {
            get
            {
                return true;
            }
        }

        public bool IsExpanded { get; set; }

        static TableGroupRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableGroupRow), new FrameworkPropertyMetadata(typeof(TableGroupRow)));
        }

        public TableGroupRow(TableView tableView, ITableViewSectionDataItem rowData, Style rowStyle)
            : base(tableView, rowData)
        {
            this.IsExpanded = true;
            this.DataContext = rowData;
            this.Style = rowStyle;
            this.MouseLeftButtonUp += new MouseButtonEventHandler(TableGroupRow_MouseLeftButtonUp);
        }

        private void TableGroupRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.OnClick();
        }

        protected override void DoSelect()
        {
        }

        protected override void DoUnselect()
        {
        }
    }
}
