using System.Windows;

namespace AldaNia.Views
{
    /// <summary>
    /// The dialog shown after a Cloud Connection Test run in which some checks failed.
    /// </summary>
    public partial class FailureResult : Window
    {
        public FailureResult()
        {
            InitializeComponent();
        }
    }
}
