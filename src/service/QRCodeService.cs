using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;
using sealClient.exception;
using sealClient.utils;

namespace sealClient.service
{
    class QRCodeService
    {
        private static ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 调用授权服务：以JSON提交参数到 authServerUrl + method，返回解析后的应答（不论其code）
        /// </summary>
        public static JObject callAuthMethod(string method, JObject param)
        {
            // The method is appended as is, so authServerUrl must end with any separator it needs.
            string url = Util.GetConfigValue("authServerUrl") + method;
            var client = new RestClient(url);
            var request = new RestRequest(Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.Timeout = 10000;
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "*/*");
            request.AddParameter("application/json", param == null ? "{}" : param.ToString(Formatting.None), ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            log.Info("callAuthMethod url={} status={} result={}", url, response.StatusCode, response.Content);
            try
            {
                // An empty, non-JSON or non-object reply becomes a BusinessException. The HTTP
                // status is never checked.
                return JObject.Parse(response.Content ?? "");
            }
            catch (JsonException)
            {
                throw new BusinessException("授权服务无应答：" + url);
            }
        }
    }
}
