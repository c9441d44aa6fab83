using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SHIELD.Helpers;

namespace SMP_WINDOWS
{
    /// <summary>
    /// The Score tile's breakdown: the score overall, the competition ranks and the marks from
    /// competition down to subtopic, each level read as its parent is opened.
    /// </summary>
    public partial class ScoreSubLevel : Window
    {
        public ScoreSubLevel()
        {
            InitializeComponent();
            DB_Helper db = DB_Helper.getInstance();
            txtOverall.Text = "Overall score: " + db.getTestScoreForDashboard() + "%";
            lvRanks.ItemsSource = db.getCompetitionRankForDashboard();
            AddItems(tvProgress.Items, db.getCompetitionWiseProgress());
        }

        private void AddItems(ItemCollection items, List<ProgressModel> levels)
        {
            foreach (ProgressModel level in levels ?? new List<ProgressModel>())
            {
                TreeViewItem item = new TreeViewItem { Header = level.pTitle + "   " + level.pValue + "%", Tag = level };
                if (level.pHideToggler)
                {
                    // A placeholder child shows the expander until the level below is read.
                    item.Items.Add(new TreeViewItem());
                    item.Expanded += Item_Expanded;
                }
                items.Add(item);
            }
        }

        private void Item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (e.OriginalSource != item || item.Items.OfType<TreeViewItem>().Any(i => i.Tag != null))
                return;
            ProgressModel level = (ProgressModel)item.Tag;
            DB_Helper db = DB_Helper.getInstance();
            item.Items.Clear();
            AddItems(item.Items, level.pType == "Competition" ? db.getSubjectWiseProgress(level)
                : level.pType == "Subject" ? db.getTopicWiseProgress(level)
                : db.getSubTopicWiseProgress(level));
        }
    }
}
