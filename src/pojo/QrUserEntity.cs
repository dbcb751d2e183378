/*
 * Holds a user id, a long overTime and two Newtonsoft JObject values, each behind a lowercase
 * property over its capitalized field, with no logic of its own.
 */
using Newtonsoft.Json.Linq;

namespace sealClient.pojo
{
    class QrUserEntity
    {
        private string UserId;
        /// <summary>
        /// OverTime is 0 until set.
        /// </summary>
        private long OverTime;
        private JObject UserSeals;
        private JObject ReturnValue;

        public string userId
        {
            get
            {
                return UserId;
            }

            set
            {
                UserId = value;
            }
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

        /// <summary>
        /// The getter returns the stored JObject reference itself, so edits made through it change
        /// what this entity holds.
        /// </summary>
        public JObject userSeals
        {
            get
            {
                return UserSeals;
            }

            set
            {
                UserSeals = value;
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
    }
}
