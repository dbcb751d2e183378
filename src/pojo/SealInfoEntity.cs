/*
 * Holds four string values for a seal, each behind a lowercase property over its capitalized
 * private field, with no validation or conversion.
 */
namespace sealClient.pojo
{
    class SealInfoEntity
    {
        private string SealId;
        private string SealName;
        private string Base64;
        private string SealType;

        public string sealId
        {
            get
            {
                return SealId;
            }

            set
            {
                SealId = value;
            }
        }

        public string sealName
        {
            get
            {
                return SealName;
            }

            set
            {
                SealName = value;
            }
        }

        public string base64
        {
            get
            {
                return Base64;
            }

            set
            {
                Base64 = value;
            }
        }

        /// <summary>
        /// sealType is a string here, while the SignRule entities store sealType as an int, so
        /// copying between them needs an explicit conversion.
        /// </summary>
        public string sealType
        {
            get
            {
                return SealType;
            }

            set
            {
                SealType = value;
            }
        }
    }
}
