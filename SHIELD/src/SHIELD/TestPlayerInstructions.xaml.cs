using System;
using System.Windows;
using SHIELD.Helpers;
using SHIELD.TestPaper;
using SMP_WINDOWS;

namespace SHIELD
{
    /// <summary>
    /// A test paper's instructions before it is taken; the package browser wires the buttons.
    /// </summary>
    public partial class TestPlayerInstructions : Window
    {
        /// <summary>
        /// "ParseFailed" when the paper cannot be read.
        /// </summary>
        public string TestPaperParseXml { get; private set; } = "";

        public TestPlayerInstructions(string paperPath)
        {
            InitializeComponent();
            TestPaperHelpers paper = TestDeserializer.DeserializeTest(paperPath)?.Tests?.TestPaper;
            if (paper == null)
            {
                TestPaperParseXml = "ParseFailed";
                return;
            }
            TESTS_TABLE previous = DB_Helper.getInstance().getTEST(paper.Id);
            txtTitle.Text = paper.Title;
            txtInstructions.Text = paper.Instructions;
            txtDuration.Text = paper.Duration;
            txtNumberOfQuestions.Text = paper.NumberOfQuestions;
            txtTotalMarks.Text = paper.TotalMarks;
            txtExpiryDate.Text = paper.ExpiryDate;
            txtAttemptsLeft.Text = (Convert.ToInt32(paper.ExpiryCount) - (previous?.AttemptedCount ?? 0)).ToString();
            // A paused attempt is resumed rather than started again.
            bool isPaused = previous != null && previous.PausedState != 0;
            btnResumeTest.Visibility = isPaused ? Visibility.Visible : Visibility.Collapsed;
            btnStartTest.Visibility = isPaused ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
