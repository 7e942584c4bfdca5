/*
 * A border with its own default style key, which TableRow places behind its content columns so
 * that area can be styled on its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPFLibrary.TableViews
{
    public class TableRowContentBackground : Border
    {
        static TableRowContentBackground()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableRowContentBackground), new FrameworkPropertyMetadata(typeof(TableRowContentBackground)));
        }

        public TableRowContentBackground()
        { 
        }
    }
}
