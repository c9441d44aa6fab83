using System.Windows;

namespace SHIELD.Dialogs
{
    /// <summary>
    /// Shows the status of a Zoom meeting while it runs.
    /// </summary>
    public partial class StatusDialogWindow : Window
    {
        public StatusDialogWindow()
        {
            InitializeComponent();
        }
    }
}
