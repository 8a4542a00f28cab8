using System.IO;
using System.Reflection;

namespace SurveyStats
{
    public static class ApplicationFolders
    {
        /// <summary>
        /// The folder of the running executable, without a trailing separator.
        /// </summary>
        public static string AppExecutable
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }
    }
}
