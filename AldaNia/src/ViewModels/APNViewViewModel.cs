namespace AldaNia.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using AldaNia.Model;
    using AldaNia.SeriLog;
    using AldaNia.Service;
    using AldaNia.Views;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using WpfMessageBoxLibrary;

    /// <summary>
    /// The APNViewViewModel class.
    /// </summary>
    public class APNViewViewModel : BindableBase
    {
        /// <summary>
        /// The event aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly IDWLogger _logger;

        /// <summary>
        /// The port service.
        /// </summary>
        private readonly ISerialEnginePortService _portService;

        /// <summary>
        /// Store the property value.
        /// </summary>
        private string _modemAPN;

        /// <summary>
        /// Store the property value.
        /// </summary>
        private string _modemUser;

        /// <summary>
        /// Store the property value.
        /// </summary>
        private string _modemPassword;

        /// <summary>
        /// Store the property value.
        /// </summary>
        private bool _thisViewActive;

        /// <summary>
        /// Store the property value.
        /// </summary>
        private string _uniqueId;

        /// <summary>
        /// Store the property value.
        /// </summary>
        private SerialEngineThorNUPort _theConnectedPort;

        /// <summary>
        /// Gets or sets the modem APN value.
        /// </summary>
        /// <value>The modem APN value.</value>
        public string ModemAPN
        {
            get => _modemAPN;

            set
            {
                SetProperty(ref _modemAPN, value);
                // Each edit re-evaluates whether the update command can run. The null-conditional
                // covers setter calls made before the command exists.
                UpdateAPNCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the modem user value.
        /// </summary>
        /// <value>The modem user value.</value>
        public string ModemUser
        {
            get => _modemUser;

            set
            {
                SetProperty(ref _modemUser, value);
                UpdateAPNCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the modem password value.
        /// </summary>
        /// <value>The modem password value.</value>
        public string ModemPassword
        {
            get => _modemPassword;

            set
            {
                SetProperty(ref _modemPassword, value);
                UpdateAPNCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is the active view.
        /// False if the view has been de-activated.
        /// </summary>
        /// <value>True if this is the active view.</value>
        public bool ThisViewActive
        {
            get => _thisViewActive;

            set
            {
                SetProperty(ref _thisViewActive, value);
            }
        }

        /// <summary>
        /// Gets or sets the unique ID value.
        /// </summary>
        /// <value>The unique ID string value.</value>
        public string UniqueID
        {
            get => _uniqueId;

            set
            {
                SetProperty(ref _uniqueId, value);
            }
        }

        /// <summary>
        /// Gets or sets the connected port.  Is of type <see cref="SerialEngineThorNUPort"/>.
        /// Set to null if no port is connected.
        /// </summary>
        /// <value>The connected port instance.</value>
        public SerialEngineThorNUPort TheConnectedPort
        {
            get => _theConnectedPort;

            set
            {
                SetProperty(ref _theConnectedPort, value);
                // Whether the update can run depends on this port and on UniqueID, so a change
                // here must refresh the command state.
                UpdateAPNCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the scan connection command.
        /// </summary>
        /// <value>The scan connection command.</value>
        public DelegateCommand StartScanConnectionCommand { get; set; }

        /// <summary>
        /// Gets or sets the update APN command.
        /// </summary>
        /// <value>The update APN command.</value>
        public DelegateCommand UpdateAPNCommand { get; set; }

        /// <summary>
        /// Gets or sets the APN help command.
        /// </summary>
        /// <value>The APN help command.</value>
        public DelegateCommand HelpCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="APNViewViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">An instance of <see cref="IEventAggregator"/>.</param>
        /// <param name="logger">An instance of <see cref="IDWLogger"/>.</param>
        /// <param name="portService">An instance of <see cref="ISerialEnginePortService"/>.</param>
        public APNViewViewModel(IEventAggregator eventAggregator, IDWLogger logger, ISerialEnginePortService portService)
        {
            _eventAggregator = eventAggregator;

            _logger = logger;

            _logger.LogInfo("start calling APNViewViewModel constructor");

            _portService = portService;

            // The view starts inactive. No connect handler is attached until the first activation
            // message for tab index 2.
            _eventAggregator.GetEvent<ViewActivateEvent>().Subscribe(ViewActivateMessageReceived);

            StartScanConnectionCommand = new DelegateCommand(ScanForConnecton, CanScanForConnection);

            UpdateAPNCommand = new DelegateCommand(UpdateAPN, CanUpdateAPN);

            // The fields start empty rather than null, so UpdateAPN can read .Length without a
            // null check.
            ModemAPN = string.Empty;
            ModemPassword = string.Empty;
            ModemUser = string.Empty;

            HelpCommand = new DelegateCommand(Help, CanHelp);

            // An empty UniqueID keeps the update command disabled until a device with a nonzero ID
            // is found.
            UniqueID = string.Empty;
        }

        /// <summary>
        /// Processes tab selections.
        /// Port polling is enabled/disabled according to tab selections so that register reads/writes are minimized when not necessary.
        /// </summary>
        /// <param name="tabIndex">The tab index.</param>
        private void ViewActivateMessageReceived(int tabIndex)
        {
            // Tab index 2 is this view. The connect handler is attached only while this tab is
            // selected and detached when any other tab is chosen, so connection events drive this
            // view only while it is shown.
            if (tabIndex == 2)
            {
                _portService.PortConnected += PortService_PortConnected;
                ThisViewActive = true;
                // Every port's polling is stopped before Thor NU polling starts, so only the port
                // type this view talks to keeps being polled while the tab is active.
                _portService.StopAllPortsPolling(true);
                _portService.StartThorNuPortPolling();
                UpdateAPNCommand?.RaiseCanExecuteChanged();
            }
            else
            {
                ThisViewActive = false;
                _portService.PortConnected -= PortService_PortConnected;
            }
        }

        /// <summary>
        /// Searches for a CELFi.
        /// </summary>
        private async void ScanForConnecton()
        {
            bool Connected;
            ulong uniqueId;
            Connected = _portService.ThorNuPortConnectionStatus(out uniqueId);
            int rescanCount = 0;
            // The first status check runs before the loop, so there are up to 31 checks with a one
            // second sleep before each retry. That means roughly 30 seconds of waiting before the
            // "No Device Found" message appears; the retries run off the UI thread, so the window
            // stays responsive meanwhile.
            await Task.Run(() =>
            {
                while (!Connected && (rescanCount < 30))
                {
                    rescanCount++;
                    System.Threading.Thread.Sleep(1000);
                    Connected = _portService.ThorNuPortConnectionStatus(out uniqueId);
                }
            });

            if (!Connected)
            {
                var wpfMessageBoxProps = new WpfMessageBoxProperties
                {
                    Button = MessageBoxButton.OK,
                    Header = "No Device Found",
                    Image = MessageBoxImage.Exclamation,
                    Text = "Please connect a CEL-FI device that has a SIM Card, and make sure it is powered up.",
                    Title = "Connection Error",
                };

                UniqueID = string.Empty;
                WpfMessageBox.Show(Application.Current.MainWindow, ref wpfMessageBoxProps);
                return;
            }

            // A zero ID counts as no ID. UniqueID stays empty, and CanUpdateAPN then keeps the
            // update command disabled.
            if (uniqueId == 0UL)
            {
                UniqueID = string.Empty;
            }
            else
            {
                // The ID is formatted as 16 uppercase hex digits with leading zeros, so 0x1A2B
                // becomes "0000000000001A2B".
                UniqueID = $"{uniqueId:X16}";
            }

            ReadModemValues();
        }

        /// <summary>
        /// Reads the modem APN valuse.
        /// </summary>
        private void ReadModemValues()
        {
            _logger.LogInfo("ReadModemValues called");
            // Each value is read in two steps: first its length, then the value using that length.
            // A length of 0 means nothing is stored, so the field is set to empty without a second
            // read.
            uint length = _portService.ReadModemAPNLength();
            _logger.LogInfo($"ReadModemValues: APN length={length}");
            if (length > 0)
            {
                ModemAPN = _portService.ReadModemAPN(length);
                _logger.LogInfo($"ReadModemValues: ModemAPN value={ModemAPN}");
            }
            else
            {
                ModemAPN = string.Empty;
            }

            length = _portService.ReadModemUserLength();
            _logger.LogInfo($"ReadModemValues: ModemUserLength length={length}");
            if (length > 0)
            {
                ModemUser = _portService.ReadModemUser(length);
                _logger.LogInfo($"ReadModemValues: ModemUser value={ModemUser}");
            }
            else
            {
                ModemUser = string.Empty;
            }

            length = _portService.ReadModemPasswordLength();
            _logger.LogInfo($"ReadModemValues: ModemPassword length={length}");
            if (length > 0)
            {
                ModemPassword = _portService.ReadModemPassword(length);
                // Only the password length is logged, never its value.
                _logger.LogInfo("ReadModemValues: ModemPassword read");
            }
            else
            {
                ModemPassword = string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can scan for a CELFi.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool CanScanForConnection()
        {
            return true;
        }

        /// <summary>
        /// Updates the Modem APN values.
        /// </summary>
        private void UpdateAPN()
        {
            var wpfMessageBoxProps = new WpfMessageBoxProperties
            {
                Button = MessageBoxButton.YesNo,
                Header = "Update APN?",
                Image = MessageBoxImage.Question,
                Text = "Are you sure you want to set the APN?",
                Title = "Update APN",
            };

            // Any result other than Yes, including closing the box, returns without writing
            // anything to the modem.
            if (WpfMessageBox.Show(Application.Current.MainWindow, ref wpfMessageBoxProps) != MessageBoxResult.Yes)
            {
                return;
            }

            // The password is left out of the log. Only the APN and user appear here.
            _logger.LogInfo("updating APN: ModemAPN =" + ModemAPN + ", ModemUser=" + ModemUser);

            // The lengths passed are the string character counts. An empty field is written with
            // length 0 rather than being skipped. The writes go in order: APN, then user, then
            // password.
            _portService.WriteModemAPN(ModemAPN, (uint)ModemAPN.Length);
            _portService.WriteModemUser(ModemUser, (uint)ModemUser.Length);
            _portService.WriteModemPassword(ModemPassword, (uint)ModemPassword.Length);

            wpfMessageBoxProps = new WpfMessageBoxProperties
            {
                Button = MessageBoxButton.OK,
                Header = "The Modem has been successfully updated.",
                Image = MessageBoxImage.Exclamation,
                Text = " ",
                Title = "Modem Update",
            };

            WpfMessageBox.Show(Application.Current.MainWindow, ref wpfMessageBoxProps);
        }

        /// <summary>
        /// Gets a value indicating whether the APN values may be updated.
        /// </summary>
        /// <returns>True if APN values may be updated.</returns>
        private bool CanUpdateAPN()
        {
            // Both a connected Thor NU port and a non-empty UniqueID are required before any write
            // is allowed.
            if (TheConnectedPort is null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(UniqueID))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Open the APN HelpWindow window.
        /// </summary>
        private void Help()
        {
            // A new non-modal help window opens on every call, so several can be open at once.
            new APNHelpWindow().Show();
        }

        /// <summary>
        /// Gets a value indicating whether Help may open.
        /// </summary>
        /// <returns>True if Help may be called.</returns>
        private bool CanHelp()
        {
            return true;
        }

        /// <summary>
        /// Handles a port connection event.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The port connected event args.</param>
        private void PortService_PortConnected(object sender, PortConnectedEventArgs e)
        {
            // The wait cursor is disposed on every exit from this block, including the early
            // return and the thrown exception.
            using (new OverrideCursor(Cursors.Wait))
            {
                // verify if the active view.  If not then return.
                if (ThisViewActive == false)
                {
                    return;
                }

                if (e.Connected)
                {
                    TheConnectedPort = sender as SerialEngineThorNUPort;
                    if (TheConnectedPort is null)
                    {
                        var message = $"The Connected Port: {sender.GetType()} is not a Thor NU port.";
                        _logger.LogError(message);
                        // A connected port that is not a Thor NU port is treated as fatal.
                        // TheConnectedPort is already null when this throws.
                        throw new Exception(message);
                    }

                    ulong value = TheConnectedPort.ReadUniqueID(3, false);

                    // A zero ID counts as no ID, as in the scan.
                    UniqueID = value == 0UL ? string.Empty : $"{value:X16}";

                    ReadModemValues();
                }
                else
                {
                    // On disconnect the port and ID are both cleared, so the update command cannot
                    // run against a device that is gone.
                    TheConnectedPort = null;
                    UniqueID = string.Empty;
                }
            }
        }
    }
}
