/*
 * A user control whose code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace AldaNia.Views
{
    public partial class APNView : UserControl
    {
        public APNView()
        {
            InitializeComponent();
        }
    }
}
