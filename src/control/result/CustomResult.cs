/*
 * Builds JSON response strings from a code, a message and a data payload. Success helpers use code
 * 0; failure helpers default to code 4000, and helpers without data send an empty string.
 */
using Newtonsoft.Json;

namespace sealClient.control.result
{
    public class CustomResult
    {
        /// <summary>
        /// Json.NET serializes these public fields by name, so the JSON keys are code, msg and
        /// data.
        /// </summary>
        public int code;
        public string msg;
        public object data;

        public CustomResult(int code, string msg, object data)
        {
            this.code = code;
            this.msg = msg;
            this.data = data;
        }

        public static string success(string msg, object data) => JsonConvert.SerializeObject(new CustomResult(0, msg, data));

        public static string success(object data) => JsonConvert.SerializeObject(new CustomResult(0, "成功", data));

        public static string success() => JsonConvert.SerializeObject(new CustomResult(0, "成功", ""));


        public static string failed(int code, string msg) => JsonConvert.SerializeObject(new CustomResult(code, msg, ""));

        public static string failed(string msg) => JsonConvert.SerializeObject(new CustomResult(4000, msg, ""));

        public static string failed() => JsonConvert.SerializeObject(new CustomResult(4000, "失败", ""));
    }
}
