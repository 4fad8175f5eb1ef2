/*
 * Sets the application-wide wait cursor for the life of a using block, and Dispose restores
 * whatever override was in place before, so nested uses unwind correctly when disposed in reverse
 * order.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace RalbeRo.ViewModel
{
    public class WaitCursor : IDisposable
    {
        private Cursor mPreviousCursor;

        public WaitCursor()
        {
            mPreviousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = mPreviousCursor;
        }

        #endregion
    }
}
