using System.Windows;

namespace AldaNia.Views
{
    /// <summary>
    /// Short help on the ports each check of the Cloud Connection Test needs.
    /// </summary>
    public partial class ConnectivityHelpWindow : Window
    {
        public ConnectivityHelpWindow()
        {
            InitializeComponent();
        }
    }
}
