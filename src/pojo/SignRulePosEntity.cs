/*
 * Holds one rule for a single pageNumber rather than a range, with left/top doubles, an int
 * sealType, two seal strings and a loginId. Each value is a lowercase property wrapping its
 * capitalized private field.
 */
namespace sealClient.pojo
{
    class SignRulePosEntity
    {
        /// <summary>
        /// PageNumber defaults to 0 until set; the setter accepts any int, including zero or
        /// negative values.
        /// </summary>
        private int PageNumber;
        private double Left;
        private double Top;
        private int SealType;
        private string SealData;
        /// <summary>
        /// SealData and SealBase64 are kept as separate strings, and neither setter derives one
        /// from the other.
        /// </summary>
        private string SealBase64;
        private string LoginId;

        public int pageNumber
        {
            get
            {
                return PageNumber;
            }

            set
            {
                PageNumber = value;
            }
        }

        /// <summary>
        /// left and top are stored exactly as given, with no rounding.
        /// </summary>
        public double left
        {
            get
            {
                return Left;
            }

            set
            {
                Left = value;
            }
        }

        public double top
        {
            get
            {
                return Top;
            }

            set
            {
                Top = value;
            }
        }

        public int sealType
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

        public string sealData
        {
            get
            {
                return SealData;
            }

            set
            {
                SealData = value;
            }
        }

        public string sealBase64
        {
            get
            {
                return SealBase64;
            }

            set
            {
                SealBase64 = value;
            }
        }

        public string loginId
        {
            get
            {
                return LoginId;
            }

            set
            {
                LoginId = value;
            }
        }
    }
}
