using System.Collections.Generic;
using System.Windows;

namespace SecureEraseDropAgent
{
    /// <summary>
    /// Lists the paths about to be erased. Erase closes it with DialogResult true; Cancel with false.
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow(List<string> paths)
        {
            InitializeComponent();
            listPaths.ItemsSource = paths;
        }

        private void btnErase_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
