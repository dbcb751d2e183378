/*
 * Exposes one POST endpoint under seal/outline: it parses the request body as JSON, passes the
 * resulting object to OutlineService.getOutlineList and wraps the return value with
 * CustomResult.success. Exceptions become CustomResult.failed responses, and a pipeline hook adds
 * cross-origin headers to every response of this module.
 */
using System;
using System.Runtime.CompilerServices;
using Nancy;

using NLog;

using Newtonsoft.Json;
using Nancy.Extensions;

using sealClient.control;
using sealClient.control.result;
using sealClient.exception;
using sealClient.service.seal;

namespace sealClient.Modules
{
    public class OutlineModule : NancyModule
    {
        private ILogger log = LogManager.GetCurrentClassLogger();

        public OutlineModule() : base("seal/outline")
        {

            Post["/getOutlineList"] = p =>
            {
                try
                {
                    // A body whose top-level JSON is not an object makes the JObject cast throw,
                    // so it is reported through the general catch below.
                    return CustomResult.success(OutlineService.getOutlineList((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(Request.Body.AsString())));
                } catch (BusinessException e)
                {
                    // A BusinessException keeps its own error code in the response.
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch(Exception e)
                {
                    // Any other exception is reported with the fixed code 4000 and its message.
                    return CustomResult.failed(4000, e.Message);
                }
            };

            // Runs after each route of this module, so success and failure responses get the same
            // headers, including permission to send credentials from the one allowed origin.
            this.After.AddItemToEndOfPipeline(ctx =>
            {
                log.Info("设置跨域：https://staging.portal.example");
                ctx.Response.WithHeader("Access-Control-Allow-Origin", "https://staging.portal.example")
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
