/*
 * Gives a yes/no grant from a remaining count, falling back to a time check against
 * Util.getNowTimeStamp() once that count is 0. recordSign lowers the count by one, so calling it
 * after each use moves the entity onto the time check.
 */
using Newtonsoft.Json.Linq;
using sealClient.utils;

namespace sealClient.pojo
{

    class SignGrantEntity
    {
        private long OverTime;
        private long Remainder;
        private JObject ReturnValue;

        public SignGrantEntity()
        {
            OverTime = 0;
            Remainder = 0;
            ReturnValue = null;
        }

        public long overTime
        {
            get
            {
                return OverTime;
            }

            set
            {
                OverTime = value;
            }
        }

        public long remainder
        {
            get
            {
                return Remainder;
            }

            set
            {
                Remainder = value;
            }
        }

        public JObject returnValue
        {
            get
            {
                return ReturnValue;
            }

            set
            {
                ReturnValue = value;
            }
        }

        public bool checkGrant()
        {
            if (Remainder == 0)
            {
                long n = Util.getNowTimeStamp();
                // A gap under 1000 between OverTime and now fails. With OverTime 5000, a now of
                // 4500 gives 500 and false, while a now of 3000 gives 2000 and true.
                if ((OverTime - n) < (1000))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (Remainder > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Stops at 0, so this method never drives the count negative. For example, a count of 1
        /// passes one check, and the next check then falls to the OverTime branch.
        /// </summary>
        public void recordSign()
        {
            if (Remainder > 0)
            {
                Remainder--;
            }
        }
    }
}
