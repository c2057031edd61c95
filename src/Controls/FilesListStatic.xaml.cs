using System.Windows.Controls;

namespace SecureEraseDropAgent.Controls
{
    /// <summary>
    /// Shows the paths of the FilesDisplayList set as DataContext, and their total size.
    /// </summary>
    public partial class FilesListStatic : UserControl
    {
        public FilesListStatic()
        {
            InitializeComponent();
        }
    }
}
