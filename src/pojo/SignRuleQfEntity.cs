/*
 * Holds one rule over a page range that is placed by heightPercent and firstPercent doubles
 * instead of a left/top position. It also has an int sealType, two seal strings and a loginId,
 * each a lowercase property over its capitalized private field.
 */
namespace sealClient.pojo
{
    class SignRuleQfEntity
    {
        /// <summary>
        /// startPage and endPage default to 0 and are stored unchecked, so their order is up to
        /// whoever sets them.
        /// </summary>
        private int StartPage;
        private int EndPage;
        /// <summary>
        /// Both percent values are plain doubles. Nothing here limits them to a range or ties one
        /// to the other, and both start at 0.
        /// </summary>
        private double HeightPercent;
        private double FirstPercent;
        /// <summary>
        /// SealType defaults to 0 until set.
        /// </summary>
        private int SealType;
        private string SealData;
        private string SealBase64;
        /// <summary>
        /// loginId is null until set, like the two seal strings.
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

        public double heightPercent
        {
            get
            {
                return HeightPercent;
            }

            set
            {
                HeightPercent = value;
            }
        }

        public double firstPercent
        {
            get
            {
                return FirstPercent;
            }

            set
            {
                FirstPercent = value;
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
