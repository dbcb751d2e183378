/*
 * Hosts the root endpoints: two plain liveness responses, a relay that forwards a JSON POST to an
 * allow-listed remote server, and a pass-through to QRCodeService for named auth methods. The
 * relay keeps a session token in a static field. A successful remote response that carries a token
 * stores it, and later requests whose params set token to "no" get it filled in. Every route turns
 * a BusinessException into a failure with its own code and any other exception into code 4000. An
 * after-pipeline hook adds cross-origin headers to each response.
 */
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using sealClient.control.result;
using RestSharp;
using NLog;
using sealClient.service;
using sealClient.exception;
using sealClient.utils;
using sealClient.control;

namespace sealClient.Modules
{
    public class HomeModule : NancyModule
    {
        /// <summary>
        /// Static, so the last token seen survives across requests and module instances; it stays
        /// null until a 200 response includes a token property.
        /// </summary>
        static string token;

        ILogger log = LogManager.GetCurrentClassLogger();
        public HomeModule() : base("/")
        {
            Get["/"] = p =>
            {
                return "Hello World";
            };
            // Returns the text true so a caller can check that the local service is up.
            Get["/active"] = p =>
            {
                return "true";
            };
            Post["/seal/httpPost"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string url = (jobject.Property("url") == null ? null : jobject["url"].ToString());
                    // The httpPostServers setting is split on ';' and each entry is compared with
                    // the requested url by scheme, host and port only, ignoring case and path. Any
                    // path on a listed server passes, while a different port or scheme is refused.
                    // A missing url makes the Uri constructor throw, which reaches the generic
                    // handler and yields 4000.
                    if (!Util.GetConfigValue("httpPostServers").Split(';').Any(s => Uri.Compare(new Uri(s), new Uri(url), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        throw new BusinessException("不允许访问的服务地址：" + url);
                    }

                    var client = new RestClient(url);
                    var req = new RestRequest(Method.POST);
                    req.RequestFormat = DataFormat.Json;
                    // RestSharp timeouts are in milliseconds, so the remote call may take up to
                    // ten seconds.
                    req.Timeout = 10000;
                    req.AddHeader("Content-Type", "application/json");
                    req.AddHeader("Accept", "*/*");
                    if (jobject.Property("url") != null)
                    {
                        // params may arrive as an object or as a JSON string; ToString gives JSON
                        // text in both cases, and reparsing it yields an editable JObject.
                        var jo = (JObject)JsonConvert.DeserializeObject(jobject["params"].ToString());
                        if (jo.Property("token") != null)
                        {
                            // A token of "no" asks for the cached token. The second check sees
                            // "no" only when the cache was empty, so the fixed fallback value is
                            // used only before any token has been cached.
                            if (jo["token"].ToString().Equals("no") && !string.IsNullOrEmpty(token))
                            {
                                jo["token"] = token;
                            }
                            if (jo["token"].ToString().Equals("no"))
                            {
                                jo["token"] = "QRCODE_TOKEN_PLACEHOLDER";
                            }
                        }

                        req.AddParameter("application/json", JsonConvert.SerializeObject(jo), ParameterType.RequestBody);
                    }

                    log.Debug("::httpPost:: url={0} \\n  params={1}", url, jobject["params"].ToString());
                    IRestResponse iresponse = client.Execute(req);
                    int status = (int)iresponse.StatusCode;
                    var result = iresponse.Content;
                    log.Debug("::httpPost:: status={0}  result={1}", status, result);
                    // On 200 the body must be a JSON object. Any token it carries replaces the
                    // cached one, and the whole object becomes the success payload.
                    if (status == 200)
                    {
                        var jor = (JObject)JsonConvert.DeserializeObject(result);
                        if (jor.Property("token") != null)
                        {
                            token = jor["token"].ToString();
                        }
                        return CustomResult.success(jor);
                    }
                    else
                    {
                        // On error, the msg and code in the remote body override the default
                        // message and the HTTP status; an empty body gives code 4012. For example,
                        // a 500 whose body has code 1003 is reported as 1003 with that body's msg.
                        string msg = "调用服务错误";
                        if (!string.IsNullOrEmpty(result))
                        {
                            var jor = (JObject)JsonConvert.DeserializeObject(result);
                            if (jor.Property("msg") != null)
                            {
                                msg = jor["msg"].ToString();
                            }
                            if (jor.Property("code") != null)
                            {
                                status = (int)jor["code"];
                            }
                        }
                        else
                        {
                            status = 4012;
                        }
                        throw new BusinessException(status, msg);
                    }

                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    return CustomResult.failed(4000, e.Message);
                }

            };

            // Parsing runs before the try, so this route does not turn an unparsable body into a
            // CustomResult failure. Value returns null for a missing method or params.
            Post["/seal/auth/callMethod"] = p =>
            {
                var json = Request.Body.AsString();
                var jobject = (JObject)JsonConvert.DeserializeObject(json);

                var method = jobject.Value<string>("method");
                var param = jobject.Value<JObject>("params");
                try
                {
                    dynamic ret = QRCodeService.callAuthMethod(method, param);
                    // Only the data member of the service result is returned to the caller.
                    return CustomResult.success(ret["data"]);
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception e)
                {
                    this.log.Error(e.Message);
                    return CustomResult.failed(4000, e.Message);
                }
            };

            // Adds the same cross-origin headers to every response from these routes, the relay's
            // failure results included.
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
