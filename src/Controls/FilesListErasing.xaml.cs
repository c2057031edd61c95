using System.Windows.Controls;

namespace SecureEraseDropAgent.Controls
{
    /// <summary>
    /// Shows the paths of the FilesDisplayList set as DataContext while they are erased.
    /// </summary>
    public partial class FilesListErasing : UserControl
    {
        public FilesListErasing()
        {
            InitializeComponent();
        }
    }
}
