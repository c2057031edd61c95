using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace CleanMyPCSystemInterop.Clipbord
{
    /// <summary>
    /// Keeps a copy of the clipboard while something else is copied through it, then puts the copy
    /// back. Used on an STA thread.
    /// </summary>
    public class ClipboardInterop
    {
        private readonly DataObject backup = new DataObject();

        /// <summary>
        /// Copies every format on the clipboard, empties it, then calls back.
        /// </summary>
        public void BackupClipboardData(Action<ClipboardInterop> callback)
        {
            var current = Clipboard.GetDataObject();
            if (current != null)
            {
                foreach (var format in current.GetFormats(false))
                {
                    try
                    {
                        var data = current.GetData(format, false);
                        if (data != null)
                        {
                            backup.SetData(format, data, false);
                        }
                    }
                    catch (ExternalException)
                    {
                        // The owner of the clipboard cannot render this format: nothing to keep.
                    }
                }
            }

            Clipboard.Clear();
            callback(this);
        }

        /// <summary>
        /// Returns true, with the data, when the clipboard holds the format.
        /// </summary>
        public bool GetClipboardData(string format, ref object data)
        {
            if (!Clipboard.ContainsData(format))
            {
                return false;
            }

            data = Clipboard.GetData(format);
            return data != null;
        }

        /// <summary>
        /// Puts the copy back on the clipboard, then calls back.
        /// </summary>
        public void RestoreClipboardData(Action<ClipboardInterop> callback)
        {
            if (backup.GetFormats(false).Length > 0)
                Clipboard.SetDataObject(backup, true);
            else
                Clipboard.Clear();
            callback(this);
        }
    }
}
