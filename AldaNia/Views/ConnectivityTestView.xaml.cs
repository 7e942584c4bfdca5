using System;
using System.Windows.Controls;
using AldaNia.ConnectivityModel;
using AldaNia.ViewModels;

namespace AldaNia.Views
{
    /// <summary>
    /// The Cloud Connection Test tab. Its text box is the progress output of the test run, written
    /// from any thread through IAppendMessage; the view hands itself to its view model as that output.
    /// </summary>
    public partial class ConnectivityTestView : UserControl, IAppendMessage
    {
        public ConnectivityTestView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is ConnectivityTestViewViewModel viewModel)
                {
                    viewModel.SetTextMessageOutputInterface(this);
                }
            };
        }

        /// <summary>
        /// Clears the progress text box; from another thread the clearing is queued to the UI thread.
        /// </summary>
        public void ClearContent()
        {
            if (Dispatcher.CheckAccess())
            {
                MessageTextBox.Clear();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(ClearContent));
            }
        }

        /// <summary>
        /// Appends a line to the progress text box and scrolls to it; from another thread the line
        /// is queued to the UI thread, in order.
        /// </summary>
        public void AppendTextLine(string text)
        {
            if (Dispatcher.CheckAccess())
            {
                MessageTextBox.AppendText(text + Environment.NewLine);
                MessageTextBox.ScrollToEnd();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => AppendTextLine(text)));
            }
        }
    }
}
