/*
 * Lets a student change their password on the server and then in the local store. The constructor
 * loads the stored profile and disables the change button when there is none. On click, the
 * handler checks the three password boxes, reads the server settings, builds the request and hands
 * it to a BackgroundWorker while a progress window shows; worker_ChangeStudentPassword closes that
 * window and, only on a success status, saves the new password locally.
 */
using SHIELD;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SMP_WINDOWS
{
    /// <summary>
    /// Interaction logic for ChangePassword.xaml
    /// </summary>
    public partial class ChangePassword : Window
    {
        /// <summary>
        /// Loaded once in the constructor; the click and completion handlers use it without a null
        /// check, relying on the button being disabled when no profile exists.
        /// </summary>
        private StudentProfile objProfile = null;
        /// <summary>
        /// Created for each request and closed first thing in the completion handler.
        /// </summary>
        private ProgressBar pb;

        public ChangePassword()
        {
            InitializeComponent();

            objProfile = DB_Helper.getInstance().getStudentProfile();
            if (objProfile == null)
                btnChangePassword.IsEnabled = false;
        }

        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order and stop at the first failure, so only one warning shows;
                // whitespace-only input counts as empty.
                if (string.IsNullOrWhiteSpace(txtCurrentPassword.Password))
                {
                    MessageBox.Show("Current Password can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (string.IsNullOrWhiteSpace(txtNewPassword.Password))
                {
                    MessageBox.Show("New Password can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (string.IsNullOrWhiteSpace(txtConfirmPassword.Password))
                {
                    MessageBox.Show("Confirm Password can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (!txtConfirmPassword.Password.Equals(txtNewPassword.Password))
                {
                    MessageBox.Show("New Password not matching with Confirm Password.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // An instance is needed because callWebService is an instance method attached to
                // the worker's DoWork.
                Utils objUtk = new Utils();

                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                // Without server settings there is nowhere to send the request, so the window
                // closes after the message.
                if (settings == null)
                {
                    MessageBoxResult result = MessageBox.Show("Please enter server details, then proceed."
                       , "Server Configuration");
                    Close();
                    return;
                }

                // Both passwords are URL-encoded as UTF-8 so characters such as & or = can't split
                // the query; for example a&b=c becomes a%26b%3Dc.
                string queryString = "StudentLoginId=" + objProfile.getLoginID() + "&oldpassword=" + java.net.URLEncoder.encode(txtCurrentPassword.Password, "UTF-8") +
                   "&newpassword=" + java.net.URLEncoder.encode(txtNewPassword.Password, "UTF-8");

                // The service URL is built from the stored IP and port plus the
                // changeStudentPassword method name.
                string ws_path = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.changeStudentPassword;

                // If the connectivity check fails, no request is made and the window stays open.
                if (Utils.CheckNetworkConnectivity(true))
                {
                    pb = new ProgressBar();
                    pb.Owner = this;
                    pb.Show();

                    // Because the worker is created on the UI thread, RunWorkerCompleted runs back
                    // on that thread, which lets the handler close pb and show message boxes.
                    System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += objUtk.callWebService;
                    worker.RunWorkerCompleted += worker_ChangeStudentPassword;

                    // The passwords are posted as form data, so they stay out of the URL.
                    worker.RunWorkerAsync(new[] { ws_path, queryString });
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reading e.Result throws if the background work raised an exception, so such failures
        /// reach the catch below instead of the null branch.
        /// </summary>
        private void worker_ChangeStudentPassword(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                pb.Close();
                Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                if (result != null)
                {
                    if (result["status"].Equals("success"))
                    {
                        // The local password changes only after the server reports success, so a
                        // rejected change leaves the stored profile as it was.
                        objProfile.setPassword(txtNewPassword.Password);
                        DB_Helper.getInstance().changeStudentPassword(objProfile);

                        MessageBox.Show("Password has been changed.\nIf you've used this login id in some other device,\nplease do logout and login with updated credentials."
                    , "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        Close();
                    }
                    else
                    {
                        // Any other status shows the server's message, with the status text as the
                        // caption.
                        MessageBox.Show(result["message"], result["status"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Something is gone wrong", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);

                }

            }
            catch (Exception ex)
            {
                // Such as an answer without a status or message.
                Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show("Something is gone wrong", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
