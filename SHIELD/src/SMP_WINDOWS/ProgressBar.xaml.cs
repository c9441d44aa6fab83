using System.Windows;

namespace SMP_WINDOWS
{
    /// <summary>
    /// The wait window shown while a password change or a package copy runs.
    /// </summary>
    public partial class ProgressBar : Window
    {
        public ProgressBar()
        {
            InitializeComponent();
        }
    }
}
