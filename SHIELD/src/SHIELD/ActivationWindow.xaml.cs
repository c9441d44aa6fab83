/*
 * Collects the server address and the student login on the first start. The proceed handler
 * refuses the form while any of the five fields is blank or only whitespace. Otherwise it saves
 * the values through the shared database helper and closes the dialog with a true result.
 */
using System.Runtime.InteropServices;
using System.Windows;
using SHIELD.Helpers;
using SMP_WINDOWS;

namespace SHIELD
{
    /// <summary>
    /// The first start: the server's address and the student's login, stored for the app.
    /// </summary>
    public partial class ActivationWindow : Window
    {
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        public ActivationWindow()
        {
            InitializeComponent();
        }

        private void btnProceed_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtIP.Text) || string.IsNullOrWhiteSpace(txtPort.Text) || string.IsNullOrWhiteSpace(txtLoginID.Text)
                || string.IsNullOrWhiteSpace(txtName.Text) || string.IsNullOrWhiteSpace(txtPassword.Password))
            {
                MessageBox.Show("Please fill in every field.", "First start", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DB_Helper db = DB_Helper.getInstance();
            db.saveServerSettings(new ServerSettings(txtIP.Text.Trim(), txtPort.Text.Trim()));
            // The password is stored exactly as typed; only the other fields are trimmed.
            db.saveStudentProfile(new StudentProfile(txtLoginID.Text.Trim(), txtName.Text.Trim(), txtPassword.Password));
            // A true result is what lets App_Startup go on to the main window; any other close
            // shuts the app down.
            DialogResult = true;
        }
    }
}
