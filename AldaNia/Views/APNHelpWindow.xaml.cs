/*
 * A window that, once its XAML is loaded, takes a new APNHelpWindowViewModel as its data context.
 */
using System.Windows;
using AldaNia.ViewModels;

namespace AldaNia.Views
{
    public partial class APNHelpWindow : Window
    {
        public APNHelpWindow()
        {
            InitializeComponent();
            DataContext = new APNHelpWindowViewModel();
        }
    }
}
