/*
 * Holds one rule over the pages startPage to endPage with a left/top position, an int sealType,
 * two seal strings and a loginId. Each value is a lowercase property over its capitalized private
 * field.
 */
namespace sealClient.pojo
{
    class SignRuleDyEntity
    {
        /// <summary>
        /// Both page bounds default to 0 and the setters take any value, so nothing here keeps
        /// startPage at or below endPage.
        /// </summary>
        private int StartPage;
        private int EndPage;
        /// <summary>
        /// Left and Top are doubles stored as given; this class applies no unit or range to them.
        /// </summary>
        private double Left;
        private double Top;
        /// <summary>
        /// sealType is an int here, unlike the string sealType in SealInfoEntity.
        /// </summary>
        private int SealType;
        private string SealData;
        private string SealBase64;
        /// <summary>
        /// loginId is null until set.
        /// </summary>
        private string LoginId;

        public int startPage
        {
            get
            {
                return StartPage;
            }

            set
            {
                StartPage = value;
            }
        }

        public int endPage
        {
            get
            {
                return EndPage;
            }

            set
            {
                EndPage = value;
            }
        }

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
