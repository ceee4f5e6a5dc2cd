using System;
using System.Threading;
using System.Windows.Forms;

namespace Utilities
{
    /// <summary>
    /// Puts data on the clipboard from any thread: the clipboard needs a single-threaded
    /// apartment, so Go does the work on a thread of its own and waits for it. The clipboard may
    /// be held by another program for a moment, so the copy is tried a few times.
    /// </summary>
    public class SetClipboardHelper
    {
        private readonly string format;
        private readonly object data;

        /// <summary>
        /// format: a clipboard format name such as DataFormats.Text.
        /// </summary>
        public SetClipboardHelper(string format, object data)
        {
            this.format = format;
            this.data = data;
        }

        /// <summary>
        /// Copies the data; a failure is thrown to the caller.
        /// </summary>
        public void Go()
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    Clipboard.SetDataObject(new DataObject(format, data), true, 10, 100);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw failure;
        }
    }
}
