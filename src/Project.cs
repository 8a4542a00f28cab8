using System.ComponentModel;

namespace SurveyStats
{
    /// <summary>
    /// A project as lvProject and the open dialog show it. MainWindow changes PI, County and Date
    /// of its one project in place, so those three tell the list when they change.
    /// </summary>
    public class Project : INotifyPropertyChanged
    {
        private string pi;
        private string county;
        private string date;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ID { get; set; }

        public string PI
        {
            get { return pi; }
            set { pi = value; OnPropertyChanged("PI"); }
        }

        public string County
        {
            get { return county; }
            set { county = value; OnPropertyChanged("County"); }
        }

        public string Date
        {
            get { return date; }
            set { date = value; OnPropertyChanged("Date"); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
