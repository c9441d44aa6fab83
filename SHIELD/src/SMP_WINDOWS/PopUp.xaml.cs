using System.Windows;

namespace SMP_WINDOWS
{
    /// <summary>
    /// The progress window of a long task; its callers show Cancel or Close where the task allows
    /// that, and close it when the task ends.
    /// </summary>
    public partial class PopUp : Window
    {
        public PopUp()
        {
            InitializeComponent();
        }
    }
}
