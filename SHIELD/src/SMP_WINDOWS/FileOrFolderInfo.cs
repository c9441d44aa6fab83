/*
 * Holds one tile's data: the values given to the constructor stay fixed, while three Visibility
 * flags can be changed afterwards, and each change raises PropertyChanged so that bound views
 * update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SMP_WINDOWS
{
    /// <summary>
    /// One tile of the package browser: a folder, a package file or a video folder. The three
    /// Visibility properties change after the tile is shown, so they notify.
    /// </summary>
    public class FileOrFolderInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// All three flags start Collapsed, so a tile shows no download, redownload or delete mark
        /// until a caller sets one.
        /// </summary>
        private Visibility isFileDownloadRequired = Visibility.Collapsed;
        private Visibility redownloadRequired = Visibility.Collapsed;
        private Visibility showDeleteVisibility = Visibility.Collapsed;

        public FileOrFolderInfo(string directoryName, string extension, string fullName, string fileOrFolderName, bool isFolder, string imageSource, bool isCompleted)
        {
            this.directoryName = directoryName;
            this.extension = extension;
            this.fullName = fullName;
            this.fileOrFolderName = fileOrFolderName;
            this.isFolder = isFolder;
            this.imageSource = imageSource;
            this.isCompleted = isCompleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string directoryName { get; }
        public string extension { get; }
        public string fullName { get; }
        public string fileOrFolderName { get; }
        public bool isFolder { get; }
        public string imageSource { get; }
        public bool isCompleted { get; }

        public Visibility IsFileDownloadRequired
        {
            get { return isFileDownloadRequired; }
            // The setter raises PropertyChanged on every assignment, even when the new value
            // equals the old one.
            set { isFileDownloadRequired = value; OnPropertyChanged(); }
        }

        public Visibility reDownloadRequired
        {
            get { return redownloadRequired; }
            set { redownloadRequired = value; OnPropertyChanged(); }
        }

        public Visibility ShowDeleteVsiability
        {
            get { return showDeleteVisibility; }
            set { showDeleteVisibility = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. Setting ShowDeleteVsiability
        /// therefore raises a change named ShowDeleteVsiability, and bindings must use that
        /// spelling.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
