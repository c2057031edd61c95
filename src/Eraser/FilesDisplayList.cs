using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SecureEraseDropAgent.Eraser
{
    /// <summary>
    /// The paths the window shows, with the total bytes of the files behind them.
    /// </summary>
    public class FilesDisplayList : ObservableCollection<string>
    {
        private long size;

        public long Size
        {
            get { return size; }
            set
            {
                size = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Size"));
            }
        }

        public void AddRange(IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                Add(path);
            }
        }
    }
}
