using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// A monitor from which a service wrapper or other observer can be informed of specific occurances as determine by the <see cref="ValidationConstraint"/>s by DistributorWave and perform actions.
    /// </summary>
    public sealed class ValidationMonitor
    {
        /// <summary>
        /// The monitor instance
        /// </summary>
        static ValidationMonitor _monitor;
        /// <summary>
        /// The lock object used to protect the instance.
        /// </summary>
        static readonly object _monitorLock = new object();
        /// <summary>
        /// Get the monitor instance, constructing if necessary
        /// </summary>
        public static ValidationMonitor Monitor
        {
            // Lazy singleton. The same _monitorLock also guards start, stop and the constraint
            // list.
            get
            {
                lock (_monitorLock)
                {
                    if (_monitor == null)
                    {
                        _monitor = new ValidationMonitor();
                    }
                }
                return _monitor;
            }
        }

        /// <summary>
        /// Validation monitor status
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                // Read without taking the lock.
                return (_monitor != null && _monitor.monitorStarted);
            }
        }

        /// <summary>
        /// The collection of reported validation data
        /// </summary>
        BlockingCollection<ValidationData> validationDataCollection;

        /// <summary>
        /// Thread for monitoring validation reports
        /// </summary>
        Thread monitorThread;

        /// <summary>
        /// The list of validation constraints.
        /// </summary>
        List<ValidationConstraint> validationConstraints = null;

        /// <summary>
        /// The context to use for logging
        /// </summary>
        Context context;
        /// <summary>
        /// The internal monitor cancellation token source (cancelled by stopping the monitor)
        /// </summary>
        CancellationTokenSource internalCancellationTokenSource;
        /// <summary>
        /// The linked token source (linked to external token and internal cancellation token)
        /// </summary>
        CancellationTokenSource linkedTokenSource;
        /// <summary>
        /// True if the monitor has started
        /// </summary>
        bool monitorStarted = false;
        /// <summary>
        /// Ctor
        /// </summary>
        private ValidationMonitor()
        {
            // The queue is created only here and never replaced, so items still queued at stop
            // stay queued for a later start.
            validationDataCollection = new BlockingCollection<ValidationData>();
            validationConstraints = new List<ValidationConstraint>();
            this.internalCancellationTokenSource = null;
            this.context = null;
            monitorStarted = false;
            linkedTokenSource = null;
        }

        /// <summary>
        /// Start the validation monitor.
        /// </summary>
        /// <param name="context">The context to use for logging</param>
        /// <param name="externalToken">The cancellation token</param>
        /// <param name="validationConstraints">The validation constraints</param>
        public void StartMonitor(Context context, CancellationToken externalToken, List<ValidationConstraint> validationConstraints)
        {
            lock (_monitorLock)
            {
                // A second start while running is ignored, together with its token and
                // constraints.
                if (!this.monitorStarted)
                {
                    this.monitorStarted = true;
                    this.context = context;
                    // The list is kept by reference, so constraints added through AddConstraint
                    // before this call are replaced.
                    this.validationConstraints = validationConstraints;
                    // The sources of an earlier run are released before they are replaced.
                    linkedTokenSource?.Dispose();
                    internalCancellationTokenSource?.Dispose();
                    internalCancellationTokenSource = new CancellationTokenSource();
                    // The monitor thread ends when either the external token or StopMonitor
                    // cancels.
                    linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalToken, internalCancellationTokenSource.Token);
                    monitorThread = new Thread(MonitorThread);
                    // The token is boxed as object for the thread start and unboxed in
                    // MonitorThread.
                    monitorThread.Start(linkedTokenSource.Token);
                    context.Log.Info($"Validation Monitor started with {validationConstraints.Count} constraints.");
                }
            }
        }

        /// <summary>
        /// Stop the validation monitor.
        /// </summary>
        public void StopMonitor()
        {
            // Call only after StartMonitor, since the source is created there.
            this.internalCancellationTokenSource.Cancel();
            lock (_monitorLock)
            {
                this.monitorStarted = false;
            }
        }

        /// <summary>
        /// Add a validation constraint
        /// </summary>
        /// <param name="validationConstraint">The validation constraint to be added</param>
        public void AddConstraint(ValidationConstraint validationConstraint)
        {
            lock (_monitorLock)
            {
                validationConstraints.Add(validationConstraint);
                // The context is null until the monitor starts, so logging happens only once it is
                // running.
                if(monitorStarted)
                {
                    context.Log.Info($"Constraint for {validationConstraint.ValidationType} for result {validationConstraint.ValidationResult} with action {validationConstraint.Action} added. Total {validationConstraints.Count} constraints.");
                }
            }
        }
        public void RemoveConstraint(ValidationConstraint validationConstraint)
        {
            lock (_monitorLock)
            {
                try
                {
                    validationConstraints.Remove(validationConstraint);
                    // Removal runs before the log call, so the constraint is gone even if logging
                    // throws without a context. The catch swallows that.
                    context.Log.Info($"Constraint for {validationConstraint.ValidationType} for result {validationConstraint.ValidationResult} with action {validationConstraint.Action} removed. Total {validationConstraints.Count} constraints.");
                }
                catch { }
            }
        }

        /// <summary>
        /// Data is dropped silently when null or when the monitor is not running.
        /// </summary>
        public void Report(ValidationData validationData)
        {
            if (validationData != null && monitorStarted)
            {
                this.validationDataCollection.Add(validationData);
            }
        }

        /// <summary>
        /// Thread which resides in the blocking collection waiting until validation data is presented or the token is cancelled.
        /// </summary>
        /// <param name="linkedToken">cancellation token</param>
        private void MonitorThread(object linkedToken)
        {
            try
            {
                CancellationToken token = (CancellationToken)linkedToken;
                // Blocks until data arrives or the token cancels. Cancellation throws
                // OperationCanceledException, which is caught below and ends the thread.
                foreach (var validationData in this.validationDataCollection.GetConsumingEnumerable(token))
                {
                    // A copy taken under the lock, so AddConstraint and RemoveConstraint may run
                    // meanwhile.
                    List<ValidationConstraint> constraints;
                    lock (_monitorLock)
                    {
                        constraints = validationConstraints.ToList();
                    }
                    context.Log.Info($"Processing validation data with Id {validationData.Id} against {constraints.Count} validation constraints");
                    // Data items are handled one at a time and only constraints run in parallel,
                    // so a given constraint's count is touched by one thread at a time.
                    Parallel.ForEach(constraints, vc=>
                    {
                        // Same test as in GetAction, so GetAction's mismatch log is never reached
                        // from here. The log below is written once per non-matching constraint.
                        if (validationData.ValidationResult == vc.ValidationResult && validationData.ValidationType == vc.ValidationType)
                        {
                            context.Log.Info($"Processing validation data with Id {validationData.Id} against validation constraint with type {vc.ValidationType} and result kind {vc.ValidationResult}");
                            switch (vc.GetAction(context.Log, validationData))
                            {
                                // These actions are recognised but trigger nothing here.
                                case ValidationMonitorAction.ShutdownProcess:
                                case ValidationMonitorAction.RestartProcess:
                                    break;
                                case ValidationMonitorAction.SendEmail:
                                    try
                                    {
                                        this.SendEmail(vc, validationData);
                                    }
                                    catch (Exception ex)
                                    {
                                        context.Log.Exception(ex, $"Sending e-mail for validation data with Id {validationData.Id} failed");
                                    }
                                    break;
                                case ValidationMonitorAction.SendSMS:
                                    this.SendSMS(vc, validationData);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            context.Log.Info($"Validation data with Id {validationData.Id} has no applicable validation constraint. Ignoring.");
                        }
                    });
                }
       
            }
            catch (OperationCanceledException)
            {
                // Nothing.
            }
        }

        private void SendEmail(ValidationConstraint vc, ValidationData vd)
        {
            var contentBuilder = new StringBuilder();
            contentBuilder.Append($"Validation Notification from provider {vd.Provider} for ValidationConstraint Type {vc.ValidationType} Result {vc.ValidationResult} on recurrence count {vc.RecurrenceCount}.\n");
            contentBuilder.Append("Validation Data captured by provider\n\n");
            contentBuilder.Append(Newtonsoft.Json.JsonConvert.SerializeObject(vd, Newtonsoft.Json.Formatting.Indented));

            // Builds a new Emailer for each send, reading the API key from config on every call.
            Emailer email = new Emailer(context.Log, context.Config["sendgridApiKey"], false);
            // ActionData is passed straight through as the recipient. The subject combines
            // provider, type and result.
            email.Send(vc.ActionData, new SendGrid.Helpers.Mail.EmailAddress(context.Config[Constants.SendGridValidationNotificationFromEmail], context.Config[Constants.SendGridValidationNotificationFromEmailName]),
                      $"Validation Notification: {vd.Provider} - {vc.ValidationType} - {vc.ValidationResult}", this.GenerateEmailBody(vc, vd), true);
        }

        private string GenerateEmailBody(ValidationConstraint vc, ValidationData vd)
        {
            // For sent email, HTML by default.
            string emailBody = "<!DOCTYPE html><html><body><h3>Dordefen Validation Notification</h3><p>Test Operation: " + DataConverter.EnumName(vd.ValidationType) + "</p><p>Test Result: " + DataConverter.EnumName(vd.ValidationResult) + "</p><p>Provider: " + vd.Provider + "</p><p>Provider Message: " + vd.Message + "</p></p></p><h4>Debug Information (Input)<h4><table border=\"2\"> <tr> <th>Data Name</th> <th>Data</th></tr>";
            // The three fragments are joined in this order at the end to form the body.
            string inputTable = string.Empty;
            string infoTable = string.Empty;
            string outputTable = string.Empty;

            int index = 0;
            // A null collection gives no rows.
            foreach (var input in vd.InputCollection ?? new object[0])
            {
                try
                {
                    // A row that fails to serialize is skipped, but index still advances, so later
                    // names stay matched to their values.
                    inputTable = inputTable + "<tr><td>" + (vd.InputNames != null && vd.InputNames.Length > index ? vd.InputNames[index] : "unknown") + "</td><td>" + Newtonsoft.Json.JsonConvert.SerializeObject(input, Newtonsoft.Json.Formatting.Indented) + "</td></tr>";
                }
                catch { }
                index++;
            }
            // This holds only the close of the input table and the header of the output table.
            infoTable += "</table></p></p><h4>Debug Information (Output)<h4><table border=\"2\"> <tr> <th>Data Name</th> <th>Data</th></tr>";

            index = 0;
            foreach (var output in vd.OutputCollection ?? new object[0])
            {
                try
                {
                    outputTable = outputTable + "<tr><td>" + (vd.OutputNames != null && vd.OutputNames.Length > index ? vd.OutputNames[index] : "unknown") + "</td><td>" + Newtonsoft.Json.JsonConvert.SerializeObject(output, Newtonsoft.Json.Formatting.Indented) + "</td></tr>";
                }
                catch { }
                index++;
            }

            return emailBody + inputTable + infoTable + outputTable + "</table></body></html>";
        }

        private void SendSMS(ValidationConstraint vc, ValidationData vd)
        {

        }
    }
}
