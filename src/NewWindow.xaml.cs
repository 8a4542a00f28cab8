/*
 * A dialog that is reused across showings collects a PI text, a county from the database's county
 * list and a date, then adds a project to the database. Callers call Initialize before each
 * showing and read project after the window hides: null means the user closed it or nothing was
 * created. Create checks all three fields, rejects an existing PI, writes the record, then fills
 * project. Closing only hides the window, so the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SurveyStats
{
    public partial class NewWindow : Window
    {
        /// <summary>
        /// Set only by a successful Create; every other path leaves it null.
        /// </summary>
        public Project project;

        public NewWindow()
        {
            InitializeComponent();

            // Counties are loaded once, when the window is constructed, so counties added later do
            // not appear in this instance.
            foreach (string s in MainWindow.db.GetCounties())
                cbCounty.Items.Add(s);
        }

        public void Initialize(string title)
        {
            // A dialog closed without Create leaves no project from an earlier use.
            project = null;
            try
            {
                this.Title = title;
                tbPI.Text = string.Empty;
                cbCounty.Text = string.Empty;
                dpDate.SelectedDate = null;
                tbPI.Focus();
            }
            catch
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing project here is what tells the caller nothing was created.
            project = null;
            this.Hide();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every field is checked before returning, so all missing ones are highlighted
                // together.
                bool missing = false;

                if (string.IsNullOrWhiteSpace(tbPI.Text))
                {
                    CommonsWindow.HighlightError(lblPI, "Foreground.Color");
                    missing = true;
                }

                if (cbCounty.SelectedItem == null)
                {
                    CommonsWindow.HighlightError(lblCounty, "Foreground.Color");
                    missing = true;
                }

                if (dpDate.SelectedDate == null)
                {
                    CommonsWindow.HighlightError(lblDate, "Foreground.Color");
                    missing = true;
                }

                if (missing)
                {
                    tbStatus.Text = "Enter missing data.";
                    return;
                }

                // The duplicate check uses only the PI text, so the same PI with another county or
                // date is still rejected.
                if (MainWindow.db.ProjectExists(tbPI.Text))
                {
                    CommonsWindow.HighlightError(lblPI, "Foreground.Color");
                    tbStatus.Text = "Project already exists.";
                    return;
                }

                // The database write comes first; if it throws, project stays null and the message
                // appears in the status line.
                MainWindow.db.AddProject(tbPI.Text, cbCounty.SelectedItem.ToString(), dpDate.SelectedDate.Value.ToShortDateString());
                project = new Project();
                project.PI = tbPI.Text;
                project.County = cbCounty.SelectedItem.ToString();
                project.Date = dpDate.SelectedDate.Value.ToShortDateString();
                this.Hide();
            }
            catch (Exception ex)
            {
                tbStatus.Text = ex.Message;
            }
        }

        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbStatus.Text = string.Empty;
        }

        private void cbCounty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tbStatus.Text = string.Empty;
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            tbStatus.Text = string.Empty;
        }

        public void Populate(string pi, string county, string date)
        {
            try
            {
                tbPI.Text = pi;
                cbCounty.Text = county;
                // An unparsable date throws and is ignored, leaving PI and county already filled
                // in.
                dpDate.SelectedDate = DateTime.Parse(date);
            }
            catch
            {
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling while visible keeps the window alive for reuse; once it is hidden, the
            // close goes ahead.
            if (this.IsVisible)
            {
                this.Hide();
                e.Cancel = true;
            }
        }
    }
}
