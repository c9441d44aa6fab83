using System.Windows;

namespace SMP_WINDOWS
{
    /// <summary>
    /// The Reading tile's breakdown: reading progress overall and by media type.
    /// </summary>
    public partial class ReadingSubLevel : Window
    {
        public ReadingSubLevel()
        {
            InitializeComponent();
            txtOverall.Text = "Overall: " + DB_Helper.getInstance().getReadingProgressForDashboard() + "%";
            icMediaTypes.ItemsSource = DB_Helper.getInstance().getMediaTypeWiseProgress();
        }
    }
}
