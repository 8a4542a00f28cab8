/*
 * Shows the projects from MainWindow.db in a list and lets the user pick one, which is stored in
 * the public project field for the caller to read after the window hides. Initialize clears that
 * field and reloads the list before each showing. Load and double-click both set the field, and
 * double-click's Close is turned into a hide by Window_Closing. Clicking a column header
 * re-queries the list sorted by that column, with a repeat click on the same header flipping the
 * direction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

namespace SurveyStats
{
    /// <summary>
    /// Interaction logic for OpenWindow.xaml
    /// </summary>
    public partial class OpenWindow : Window
    {
        public Project project;
        /// <summary>
        /// Direction used by the last header sort; read together with lastColumn to flip on a
        /// repeat click.
        /// </summary>
        private bool lastDirection = true;
        GridViewColumnHeader lastColumn;
        public OpenWindow()
        {
            InitializeComponent();
        }

        public void Initialize()
        {
            // A dialog closed without Load leaves no project from an earlier use.
            project = null;
            // Reloading on each call means projects added since the last showing appear.
            lvProjects.ItemsSource = MainWindow.db.GetProjects();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvProjects.SelectedItem == null)
                    return;
                project = (Project)lvProjects.SelectedItem;
                Hide();
            }
            catch { }
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // sender is the ListViewItem that was double-clicked, and its Content is the bound
                // Project.
                project = (Project)((ListViewItem)sender).Content;
                Close();
            }
            catch { }
        }

        private void GVCHProject(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);
            bool dir = true;
            if (column == null || column.Role == GridViewColumnHeaderRole.Padding)
                return;
            // For example, clicking Date gives true, clicking Date again gives false, a third time
            // gives true, and then clicking County starts again at true.
            if (column != lastColumn)
                dir = true;
            else if (lastDirection == true)
                dir = false;
            else dir = true;
            string header = column.Column.Header.ToString();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("PI Number", "Project.PI");
            dict.Add("County", "County.Name");
            dict.Add("Date", "Project.Date");
            // Maps the displayed header text to the sort key passed to GetProjects.
            header = dict[header];
            lvProjects.ItemsSource = MainWindow.db.GetProjects(header, dir);
            lastColumn = column;
            lastDirection = dir;
        }

        #region // Window //
        /// <summary>
        /// A close while visible becomes a hide, so the same window instance can be shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.IsVisible)
            {
                this.Hide();
                e.Cancel = true;
            }
        }
        #endregion
    }
}
