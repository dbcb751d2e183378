/*
 * Holds three string values about a certificate, with no logic. Each lowercase public property
 * reads and writes the matching capitalized private field. All three are null until something sets
 * them.
 */
namespace sealClient.pojo
{
    class CertInfoEntity
    {
        /// <summary>
        /// Inside the class the capitalized names are the fields, not the properties, so code here
        /// must use them directly.
        /// </summary>
        private string CertSn;
        private string CertDn;
        private string SubjectName;

        public string certSn
        {
            get
            {
                return CertSn;
            }

            set
            {
                CertSn = value;
            }
        }

        public string certDn
        {
            get
            {
                return CertDn;
            }

            set
            {
                CertDn = value;
            }
        }

        public string subjectName
        {
            get
            {
                return SubjectName;
            }

            set
            {
                SubjectName = value;
            }
        }
    }
}
