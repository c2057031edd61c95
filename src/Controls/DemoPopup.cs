using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SecureEraseDropAgent.Controls
{
    /// <summary>
    /// The first-start demo's hint: it tells the user the next step.
    /// </summary>
    public class DemoPopup : Popup
    {
        public enum DemoPopupState
        {
            FileDropped,
            FileErased
        }

        // The first step is shown when the popup opens. Closing and reopening it, as the window
        // does when the display changes, keeps the step it has reached.
        private readonly TextBlock text = new TextBlock
                                          {
                                              Text = "Drag the test file that Explorer shows onto this window.",
                                              TextWrapping = TextWrapping.Wrap,
                                              MaxWidth = 240
                                          };

        public DemoPopup()
        {
            Placement = PlacementMode.Top;
            Child = new Border
                    {
                        Background = Brushes.LightYellow,
                        BorderBrush = Brushes.Gray,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(8),
                        Child = text
                    };
        }

        public void SetState(DemoPopupState state)
        {
            text.Text = state == DemoPopupState.FileDropped
                            ? "The test file is added and is being erased."
                            : "The test file is erased. Close this window to end the demo.";
        }
    }
}
