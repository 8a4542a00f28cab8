// Stand-in for the PW document server and its client library, neither of which can be had here.
// A folder plays the datasource: the environment variable PW_DATASOURCE names it, a project is a
// folder inside it and a document is a file in that folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SurveyStats
{
    public static class PW
    {
        // The ids handed out by SaveSurveyStatsDoc are positions in these lists.
        private static readonly List<string> projects = new List<string>();
        private static readonly List<string> documents = new List<string>();

        private static string Datasource
        {
            get { return Environment.GetEnvironmentVariable("PW_DATASOURCE"); }
        }

        public static bool InitPWSupport()
        {
            return Directory.Exists(Datasource);
        }

        /// <summary>
        /// Lets the user pick a project folder in the datasource; null when cancelled.
        /// </summary>
        public static string SelectProject()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = Datasource;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Stores file in the project folder under name, replacing an older copy, and sets the ids
        /// that find it again. False when nothing was stored.
        /// </summary>
        public static bool SaveSurveyStatsDoc(string file, string project, string name, ref long projectId, ref long documentId)
        {
            try
            {
                if (string.IsNullOrEmpty(project))
                    return false;
                File.Copy(file, Path.Combine(project, name), true);
                projectId = IdOf(projects, project);
                documentId = IdOf(documents, name);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void OpenSurveyStatsDoc(long projectId, long documentId)
        {
            Process.Start(Path.Combine(projects[(int)projectId], documents[(int)documentId]));
        }

        private static long IdOf(List<string> list, string value)
        {
            if (!list.Contains(value))
                list.Add(value);
            return list.IndexOf(value);
        }
    }
}
