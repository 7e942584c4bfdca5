using System.Windows;
using Prism.Events;
using AldaNia.SeriLog;
using AldaNia.ViewModels;
using AldaNia.Views;

namespace AldaNia
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var eventAggregator = new EventAggregator();
            var logger = new Logger();
            logger.LogInfo("App.Application_Startup: starting");
            var mainWindow = new MainWindow(eventAggregator)
            {
                DataContext = new MainWindowViewModel()
            };
            MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
