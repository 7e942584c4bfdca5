/*
 * Builds the program's objects at startup: one event aggregator, logger and port service shared by
 * the main window and both tab view models. The validation monitor is started before the window is
 * shown and stopped again on exit.
 */
using System.Threading;
using System.Windows;
using Prism.Events;
using AldaNia.ConnectivityModel;
using AldaNia.Model;
using AldaNia.SeriLog;
using AldaNia.Service;
using AldaNia.ViewModels;
using AldaNia.Views;

namespace AldaNia
{
    public partial class App : Application
    {
        /// <summary>
        /// The one port service of the program, for the views that take it.
        /// </summary>
        public ISerialEnginePortService PortService { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var eventAggregator = new EventAggregator();
            var logger = new Logger();
            logger.LogInfo("App.Application_Startup: starting");
            var context = new Context { Log = new DWLoggerLog(logger), Config = new AppSettingsConfig() };
            // The monitor gets a context whose log wraps the same logger. With
            // CancellationToken.None nothing cancels it, so the StopMonitor call in
            // Application_Exit is what ends it.
            ValidationMonitor.Monitor.StartMonitor(context, CancellationToken.None, ValidationConstraint.ReadFromFile(context.Log, AppConfig.ReadValidationConstraintsFile()));
            // PortService is set here so the two view models created below share this one
            // instance.
            PortService = new SerialEnginePortService(logger);
            var mainWindow = new MainWindow(eventAggregator)
            {
                DataContext = new MainWindowViewModel()
            };
            // Setting this DataContext fires the view's DataContextChanged handler, which hands
            // the view to the view model as its message output.
            mainWindow.ConnectivityTestView.DataContext = new ConnectivityTestViewViewModel(eventAggregator, logger, PortService);
            mainWindow.ApnView.DataContext = new APNViewViewModel(eventAggregator, logger, PortService);
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ValidationMonitor.Monitor.StopMonitor();
        }
    }
}
