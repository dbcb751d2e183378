/*
 * Carries values for one file: four strings and an int page count, each behind a lowercase
 * property that reads and writes its capitalized private field with no checks.
 */
namespace sealClient.pojo
{
    class FileInfoEntity
    {
        private string FileId;
        private string FilePath;
        private string SavePath;
        private string ErrorMsg;
        /// <summary>
        /// PageCount is 0 until set, so a 0 here looks the same as a count that was never assigned.
        /// </summary>
        private int PageCount;

        /// <summary>
        /// errorMsg stays null unless something sets it.
        /// </summary>
        public string errorMsg
        {
            get
            {
                return ErrorMsg;
            }

            set
            {
                ErrorMsg = value;
            }
        }

        public string fileId
        {
            get
            {
                return FileId;
            }

            set
            {
                FileId = value;
            }
        }

        public string filePath
        {
            get
            {
                return FilePath;
            }

            set
            {
                FilePath = value;
            }
        }

        public string savePath
        {
            get
            {
                return SavePath;
            }

            set
            {
                SavePath = value;
            }
        }

        public int pageCount
        {
            get
            {
                return PageCount;
            }

            set
            {
                PageCount = value;
            }
        }
    }
}
