using System;
using System.Windows.Input;

namespace AldaNia.ViewModels
{
    /// <summary>
    /// Sets the WPF override cursor for a using block and restores the previous one on Dispose.
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        private readonly Cursor _previous;

        public OverrideCursor(Cursor cursor)
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }
}
