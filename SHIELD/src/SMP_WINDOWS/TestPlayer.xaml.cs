/*
 * Runs one attempt at a test paper, or shows the last attempt read-only when IsReviewOn is set
 * before the window loads. On load, a paused attempt resumes from its stored question rows and
 * remaining time. Any other attempt replaces the stored rows with one NotVisited row per question.
 * A one-second DispatcherTimer counts remainingSeconds down, per paper or per question, and ends
 * in an automatic submit. Every visit, answer, clear or review mark is written at once through
 * SaveAnswer. Pause, Submit and time-out close through CloseByPlayer, so the Closing handler asks
 * only when the user closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SHIELD.Helpers;
using SHIELD.TestPaper;
using Status = SMP_WINDOWS.Utils.StQuestionStatus;

namespace SMP_WINDOWS
{
    /// <summary>
    /// Takes a test paper: each answer and status is stored as it is given, a paused attempt is
    /// resumed from the database, and a submitted one is scored. With IsReviewOn it shows the last
    /// attempt's answers beside the right ones and the explanations. The paper's Duration is in
    /// minutes; with QuestionLevelTiming each question has its own Duration, in seconds, and the
    /// questions are taken in order.
    /// </summary>
    public partial class TestPlayer : Window
    {
        private readonly string originalPath;
        private readonly TestPaperHelpers paper;
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private List<Question> questions;
        private int current;
        private int remainingSeconds;
        private bool questionLevelTiming;
        /// <summary>
        /// Set before any close the player starts itself, and in review mode. While it is false,
        /// the Closing handler asks the user, then pauses or submits.
        /// </summary>
        private bool isClosedByPlayer;

        public bool IsReviewOn { get; set; }

        public TestPlayer(string paperPath, string originalPath)
        {
            InitializeComponent();
            this.originalPath = originalPath;
            // Null when the paper can't be read or lacks Tests or TestPaper. The Loaded handler
            // then shows an error and closes.
            paper = TestDeserializer.DeserializeTest(paperPath)?.Tests?.TestPaper;
        }

        /// <summary>
        /// The value is compared ignoring case, so True also allows pausing. Because it reads
        /// paper, it is reached only after paper is known to be non-null.
        /// </summary>
        private bool canBePaused => string.Equals(paper.CanBePaused, "true", StringComparison.OrdinalIgnoreCase);

        private void TestPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            if (paper == null)
            {
                MessageBox.Show("Can't open test paper.", "Invalid test paper", MessageBoxButton.OK, MessageBoxImage.Information);
                CloseByPlayer();
                return;
            }
            DB_Helper db = DB_Helper.getInstance();
            questions = paper.Questions.Question;
            txtTitle.Text = paper.Title;
            TESTS_TABLE test = db.getTEST(paper.Id);
            if (IsReviewOn)
            {
                RestoreAnswers();
                // Review never starts the timer or saves answers, and closing it raises no pause
                // or submit prompt.
                isClosedByPlayer = true;
                foreach (Button button in new[] { btnClear, btnMarkForReview, btnPause, btnSubmit })
                    button.Visibility = Visibility.Collapsed;
                pnlReview.Visibility = Visibility.Visible;
                // The score comes from the stored test row. With no row, both values print as
                // empty.
                txtTimer.Text = "Score: " + test?.Score + " / " + test?.TotalMarks;
                ShowQuestion(0);
                return;
            }
            questionLevelTiming = string.Equals(paper.QuestionLevelTiming, "true", StringComparison.OrdinalIgnoreCase);
            db.loadTestHierarchy(Path.GetDirectoryName(originalPath));
            // A non-zero PausedState means the last attempt was paused, so its answers and time
            // carry on. In every other case the attempt starts afresh.
            if (test != null && test.PausedState != 0)
            {
                RestoreAnswers();
                remainingSeconds = test.RemainingTime;
                // Under question-level timing, the attempt resumes at the last question visited,
                // because showing a question marks it NotAnswered. For example, statuses Answered,
                // NotAnswered, NotVisited resume at index 1. With none visited, FindLastIndex
                // gives -1 and Math.Max makes it 0.
                current = questionLevelTiming ? Math.Max(0, questions.FindLastIndex(q => q.QuestionAttemptStatus != Status.NotVisited)) : 0;
            }
            else
            {
                // The old rows are removed before the fresh ones are added. The fresh rows are
                // numbered from 1, as SaveAnswer and RestoreAnswers expect.
                db.deleteTestQUESTIONS(paper.Id);
                db.addQUESTIONSToDB(questions.Select((q, i) => new QUESTIONS_TABLE { Question = q._Question, QuestionNumber = i + 1, UserAnswer = "", UserAnswerValue = "", Status = (int)Status.NotVisited, TestID = Convert.ToInt32(paper.Id) }).ToList());
                // Under question-level timing, the start is the first question's Duration in
                // seconds. Otherwise it is the paper's Duration in minutes times 60, so 30 gives
                // 1800.
                remainingSeconds = questionLevelTiming ? Convert.ToInt32(questions.FirstOrDefault()?.Duration) : Convert.ToInt32(paper.Duration) * 60;
            }
            // Every attempt is stored with PausedState 0 at its start. It counts as paused only
            // once Pause stores 1.
            SaveTest(test, 0);
            btnPause.Visibility = canBePaused ? Visibility.Visible : Visibility.Collapsed;
            // Under question-level timing, questions can't be revisited or picked from the list,
            // and ShowQuestion leaves btnPrevious alone.
            btnPrevious.IsEnabled = lstQuestions.IsEnabled = !questionLevelTiming;
            timer.Tick += Timer_Tick;
            timer.Start();
            ShowQuestion(current);
        }

        /// <summary>
        /// The answers and statuses stored for this paper, by question number.
        /// </summary>
        private void RestoreAnswers()
        {
            foreach (QUESTIONS_TABLE saved in DB_Helper.getInstance().getQUESTIONS(paper.Id) ?? new List<QUESTIONS_TABLE>())
            {
                // Rows numbered outside the paper's question range are skipped, so leftover rows
                // cause no index error.
                if (saved.QuestionNumber < 1 || saved.QuestionNumber > questions.Count)
                    continue;
                Question question = questions[saved.QuestionNumber - 1];
                question.UserAnswer = saved.UserAnswer;
                question.UserAnswerValue = saved.UserAnswerValue;
                question.QuestionAttemptStatus = (Status)saved.Status;
            }
        }

        private void SaveTest(TESTS_TABLE previous, int pausedState)
        {
            DB_Helper.getInstance().saveTest(new TESTS_TABLE
            {
                ID = Convert.ToInt32(paper.Id),
                Name = Path.GetFileNameWithoutExtension(originalPath),
                Path = originalPath,
                Status = 2,
                PausedState = pausedState,
                RemainingTime = remainingSeconds,
                TotalMarks = Convert.ToInt32(paper.TotalMarks),
                AttemptedCount = previous?.AttemptedCount ?? 0
            });
        }

        private void ShowQuestion(int index)
        {
            if (questions.Count == 0)
                return;
            current = index;
            Question question = questions[index];
            // The first showing of a question turns NotVisited into NotAnswered and stores it; the
            // resume position on load depends on this.
            if (!IsReviewOn && question.QuestionAttemptStatus == Status.NotVisited)
                SaveAnswer(question, Status.NotAnswered);
            txtQuestionNumber.Text = "Question " + (index + 1) + " of " + questions.Count + "   (" + question.MaxMarks + " marks, -" + (question.NegativeMarks ?? "0") + " if wrong)";
            bool isImage = string.Equals(question.IsImageQuestion, "true", StringComparison.OrdinalIgnoreCase);
            txtQuestion.Text = isImage ? "" : question._Question;
            imgQuestion.Source = isImage ? LoadImage(question.QuestionImage) : null;
            pnlOptions.Children.Clear();
            foreach (Option option in question.Options?.Option ?? new List<Option>())
            {
                bool isOptionImage = string.Equals(option.IsOptionImage, "true", StringComparison.OrdinalIgnoreCase);
                // IsChecked is set before the Checked handler is attached, so redrawing a stored
                // answer does not save it again.
                RadioButton button = new RadioButton
                {
                    GroupName = "Options",
                    Margin = new Thickness(0, 4, 0, 4),
                    Content = isOptionImage ? new Image { Source = LoadImage(option.OptionImagePath), MaxHeight = 120 } : (object)option.Value,
                    IsChecked = option.Id == question.UserAnswer,
                    IsEnabled = !IsReviewOn
                };
                button.Checked += (s, e) =>
                {
                    question.UserAnswer = option.Id;
                    question.UserAnswerValue = option.Value;
                    SaveAnswer(question, Status.Answered);
                };
                pnlOptions.Children.Add(button);
            }
            if (IsReviewOn)
            {
                // The right option is matched by Id against Answer, ignoring case. With no match,
                // only Answer itself is printed.
                Option right = question.Options?.Option?.FirstOrDefault(o => string.Equals(o.Id, question.Answer, StringComparison.OrdinalIgnoreCase));
                txtYourAnswer.Text = "Your answer: " + (string.IsNullOrEmpty(question.UserAnswer) ? "not answered" : question.UserAnswer + ". " + question.UserAnswerValue);
                txtRightAnswer.Text = "Right answer: " + question.Answer + ". " + right?.Value;
                txtExplanation.Text = question.Answer_explanation;
                imgExplanation.Source = string.Equals(question.Is_answer_explanantion_has_image, "true", StringComparison.OrdinalIgnoreCase) ? LoadImage(question.Answer_explanation_image_path) : null;
            }
            // Next is disabled on the last question, which keeps current + 1 in btnNext_Click
            // within the list.
            btnNext.IsEnabled = index < questions.Count - 1;
            if (!questionLevelTiming)
                btnPrevious.IsEnabled = index > 0;
            RefreshQuestionList();
        }

        /// <summary>
        /// An image named by URL, or by a path beside the test paper; null when there is none.
        /// </summary>
        private ImageSource LoadImage(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return null;
                // An absolute URI is used as given. Anything else is resolved relative to the
                // folder of originalPath. Errors are logged and give no image.
                Uri uri = Uri.IsWellFormedUriString(path, UriKind.Absolute) ? new Uri(path) : new Uri(Path.Combine(Path.GetDirectoryName(originalPath), path));
                return new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), path);
                return null;
            }
        }

        private void SaveAnswer(Question question, Status status)
        {
            question.QuestionAttemptStatus = status;
            // The row is keyed by paper Id and 1-based position, the same numbering used when rows
            // are created and restored.
            DB_Helper.getInstance().saveQuestionAnswer(new QUESTIONS_TABLE
            {
                TestID = Convert.ToInt32(paper.Id),
                QuestionNumber = questions.IndexOf(question) + 1,
                UserAnswer = question.UserAnswer ?? "",
                UserAnswerValue = question.UserAnswerValue ?? "",
                Status = (int)status
            });
            RefreshQuestionList();
        }

        private void RefreshQuestionList()
        {
            // The handler is detached during the rebuild. Otherwise setting ItemsSource and
            // SelectedIndex would raise SelectionChanged, call ShowQuestion, and re-enter this
            // method.
            lstQuestions.SelectionChanged -= lstQuestions_SelectionChanged;
            lstQuestions.ItemsSource = questions.Select((q, i) => (i + 1) + ". " + (IsReviewOn ? (string.IsNullOrEmpty(q.UserAnswer) ? "Not answered" : "Answered") : q.QuestionAttemptStatus.ToString())).ToList();
            lstQuestions.SelectedIndex = current;
            lstQuestions.SelectionChanged += lstQuestions_SelectionChanged;
        }

        private void lstQuestions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstQuestions.SelectedIndex >= 0)
                ShowQuestion(lstQuestions.SelectedIndex);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            ShowQuestion(current - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (questionLevelTiming)
                remainingSeconds = Convert.ToInt32(questions[current + 1].Duration);
            ShowQuestion(current + 1);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            Question question = questions[current];
            question.UserAnswer = "";
            question.UserAnswerValue = "";
            SaveAnswer(question, Status.NotAnswered);
            ShowQuestion(current);
        }

        private void btnMarkForReview_Click(object sender, RoutedEventArgs e)
        {
            SaveAnswer(questions[current], Status.MarkedForReview);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The count drops before display, so starting at 1800 the first tick shows 00:29:59.
            // Math.Max keeps negative values off the display.
            remainingSeconds--;
            txtTimer.Text = "Time left " + TimeSpan.FromSeconds(Math.Max(0, remainingSeconds)).ToString(@"hh\:mm\:ss");
            if (remainingSeconds > 0)
                return;
            // Under question-level timing, a question's time-out moves on to the next question.
            // Only the last question's time-out, or the paper's, submits the test.
            if (questionLevelTiming && current < questions.Count - 1)
            {
                btnNext_Click(this, null);
                return;
            }
            timer.Stop();
            MessageBox.Show("The time for this test is over; it is submitted now.", paper.Title);
            Submit();
            CloseByPlayer();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
            CloseByPlayer();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Submit the test now?", paper.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Submit();
                CloseByPlayer();
            }
        }

        private void Pause()
        {
            timer.Stop();
            // The row is read again to keep its AttemptedCount. remainingSeconds is stored with
            // PausedState 1, so the next load resumes from there.
            SaveTest(DB_Helper.getInstance().getTEST(paper.Id), 1);
        }

        private void Submit()
        {
            timer.Stop();
            DB_Helper db = DB_Helper.getInstance();
            // submitTest computes and stores the result; the message shows the score it returns.
            float score = db.submitTest(paper, originalPath, db.getStudentLoginID());
            MessageBox.Show("Your score is " + score + " of " + paper.TotalMarks + ".", paper.Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CloseByPlayer()
        {
            // The flag is set before Close, so the Closing handler skips its prompt.
            isClosedByPlayer = true;
            Close();
        }

        /// <summary>
        /// Closing an attempt pauses it where the paper allows that, and submits it otherwise.
        /// </summary>
        private void TestPlayer_Closing(object sender, CancelEventArgs e)
        {
            if (isClosedByPlayer)
                return;
            string question = canBePaused ? "Pause the test and close it?" : "Closing submits the test. Submit it now?";
            if (MessageBox.Show(question, paper.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                // Answering No keeps the window open, and the attempt and its timer carry on.
                e.Cancel = true;
                return;
            }
            if (canBePaused)
                Pause();
            else
                Submit();
        }
    }
}
