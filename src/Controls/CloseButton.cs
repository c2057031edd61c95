using System.Windows;
using System.Windows.Controls;

namespace SecureEraseDropAgent.Controls
{
    /// <summary>
    /// The small button in the window's top right corner.
    /// </summary>
    public class CloseButton : Button
    {
        public CloseButton()
        {
            Content = "\u2715";
            Width = 22;
            Height = 22;
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
            Panel.SetZIndex(this, 1);
        }
    }
}
