using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using sealClient.control.result;
using sealClient.exception;
using sealClient.service.seal;
using System;

namespace sealClient.Modules
{
    /// <summary>
    /// Nancy module for routes under "seal/image". Every outcome is returned through CustomResult,
    /// so failures also reach the client as a normal reply.
    /// </summary>
    public class ImageModule : NancyModule
    {
        ILogger log = LogManager.GetCurrentClassLogger();
        public ImageModule() : base("seal/image")
        {
            Post["/getPageImage"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    // A body that is JSON but not an object fails this cast and is answered by the
                    // generic branch.
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(ImageService.GetPageImage(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception e)
                {
                    // All non-business failures share code 4000; only the message is logged.
                    log.Info(e.Message);
                    return CustomResult.failed(4000, e.Message);
                }
            };

            // Runs after every route of this module, failed ones included. Credentials are
            // allowed, so the origin has to be one named host rather than "*".
            After.AddItemToEndOfPipeline((ctx) =>
            {
                this.log.Info("设置跨域：https://staging.portal.example"); ctx.Response
                                                                               .WithHeader("Access-Control-Allow-Origin", "https://staging.portal.example")
                                                                               .WithHeader("Access-Control-Allow-Credentials", "true")
                                                                               .WithHeader("Access-Control-Allow-Methods", "POST,GET,OPTIONS")
                                                                               .WithHeader("Access-Control-Max-Age", "3600")
                                                                               .WithHeader("Access-Control-Allow-Headers", "Origin, X-Requested-With, Content-Type, Accept, COOKIES, djSafeId, token")
                                                                               .WithHeader("Access-Control-Expose-Headers", "X-forwared-port, X-forwarded-host")
                                                                               .WithHeader("Vary", "Origin, Access-Control-Request-Methods, Access-Control-Request-Headers")
                                                                               .WithHeader("Access-Control-Allow-Methods", "POST,GET,OPTIONS");
            });
        }
    }
}
