using System;
using System.Windows;
using System.Windows.Input;

namespace AldaNia.ViewModels
{
    /// <summary>
    /// Sets the WPF override cursor for a using block and restores the previous one on Dispose; from
    /// another thread (a port event) it goes through the UI thread.
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        private Cursor _previous;

        public OverrideCursor(Cursor cursor)
        {
            OnUIThread(() =>
            {
                _previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = cursor;
            });
        }

        public void Dispose()
        {
            OnUIThread(() => Mouse.OverrideCursor = _previous);
        }

        private static void OnUIThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
