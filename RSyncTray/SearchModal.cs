/*
 * Holds one search result row as four strings: a file-or-folder marker, a path, a size and LMD.
 * Each is exposed through a plain get/set property with no checks.
 */
namespace RSyncTray
{
    public class SearchModal
    {
        /// <summary>
        /// All backing fields start empty, so an unset property reads as an empty string rather
        /// than null.
        /// </summary>
        private string fileORFolder = string.Empty;
        private string path = string.Empty;
        private string size = string.Empty;
        private string lmd = string.Empty;

        public SearchModal()
        {
        }

        public string FileORFolder
        {
            get { return fileORFolder; }
            set { fileORFolder = value; }
        }

        public string FilePath
        {
            get { return path; }
            set { path = value; }
        }

        public string Size
        {
            get { return size; }
            set { size = value; }
        }

        public string LMD
        {
            get { return lmd; }
            set { lmd = value; }
        }
    }
}
