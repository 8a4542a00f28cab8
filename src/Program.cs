using System;
using System.IO;
using System.Windows;

namespace SurveyStats
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application application = new Application();
            application.Run(new MainWindow());
        }

        /// <summary>
        /// Appends one line, with the time, to SurveyStats.log beside the executable. Logging must
        /// never stop a report, so any failure is ignored.
        /// </summary>
        public static void Log(string text)
        {
            try
            {
                File.AppendAllText(Path.Combine(ApplicationFolders.AppExecutable, "SurveyStats.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
            catch
            {
                // do nothing
            }
        }
    }
}
