using System.Windows;
using System.Windows.Controls;
using IdentityModel.OidcClient;
using Prism.Events;
using AldaNia.Model;

namespace AldaNia.Views
{
    public partial class MainWindow : Window
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The login of the user; null until a login sets it.
        /// </summary>
        public LoginResult LoginToken { get; private set; }

        public MainWindow(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            InitializeComponent();
        }

        /// <summary>
        /// Publishes the number of the selected tab, which its Tag holds.
        /// </summary>
        private void MainTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == MainTabs && MainTabs.SelectedItem is TabItem tab && tab.Tag != null)
            {
                _eventAggregator.GetEvent<ViewActivateEvent>().Publish(int.Parse(tab.Tag.ToString()));
            }
        }
    }
}
