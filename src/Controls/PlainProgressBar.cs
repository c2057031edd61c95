using System.Windows;
using System.Windows.Controls;

namespace SecureEraseDropAgent.Controls
{
    /// <summary>
    /// A progress bar in percent, from 0 to 100.
    /// </summary>
    public class PlainProgressBar : ProgressBar
    {
        public PlainProgressBar()
        {
            Minimum = 0;
            Maximum = 100;
            Height = 14;
            VerticalAlignment = VerticalAlignment.Bottom;
        }
    }
}
