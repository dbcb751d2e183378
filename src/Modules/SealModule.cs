/*
 * Maps routes under seal/seal that drive SealService. They read the Ukey certificate and seal
 * images, sign and verify documents and raw data, encrypt and decrypt files, clear signatures, and
 * place seals by Dy, Pos or Qf rule entities. Each route that takes input parses the body as a
 * JSON object, pulls out the fields it needs and wraps the service result with
 * CustomResult.success. Every route catches BusinessException and reports its code and message.
 * Only some also map other exceptions to 4000; in the rest an unexpected error leaves the route
 * uncaught. An after-pipeline hook adds cross-origin headers to each response.
 */
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using sealClient.control;
using sealClient.control.result;
using sealClient.exception;
using sealClient.pojo;
using sealClient.service.seal;
using System;

namespace sealClient.Modules
{
    public class SealModule : NancyModule
    {
        /// <summary>
        /// Logger used by the signing routes to record their incoming request bodies.
        /// </summary>
        ILogger log = LogManager.GetCurrentClassLogger();
        public SealModule() : base("seal/seal")
        {
            // Takes no input and catches only BusinessException, so any other error while reading
            // the certificate propagates out of the route.
            Get["/certInfo"] = p =>
            {
                try
                {
                    return CustomResult.success(SealService.getUkeyCert());
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };

            // Only BusinessException is handled here; a body that is not a JSON object makes the
            // cast throw outside that handler.
            Post["/getUserSealList"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.GetKeySealList());
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };

            Post["/signSeal"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    log.Info("统一签章-param={}", json);
                    // The cast needs a JSON object body; anything else throws and the generic
                    // handler below reports it as 4000.
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.SignSeal(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };

            // Same flow as signSeal but calls QrSignSeal, and any non-business exception also
            // becomes 4000.
            Post["/qrSignSeal"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    log.Info("扫码统一签章-param={}", json);
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.QrSignSeal(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };

            // Passes the whole JSON object to SignSealPosMulti; like verifySign below, it maps
            // only BusinessException to a failure result.
            Post["/signSealPtMulti"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.SignSealPosMulti(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };

            Post["/verifySign"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.verifySign(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };

            // Value<string> yields null for a missing key, so an absent inputFilePath,
            // outputFilePath or password reaches EncFile as null instead of failing here.
            Post["/encryptFile"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string inputFilePath = jobject.Value<string>("inputFilePath");
                    string outputFilePath = jobject.Value<string>("outputFilePath");
                    string password = jobject.Value<string>("password");
                    return CustomResult.success(SealService.EncFile(inputFilePath, outputFilePath, password));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };
            // Reads the same three fields as encryptFile and calls DecFile.
            Post["/decryptFile"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string inputFilePath = jobject.Value<string>("inputFilePath");
                    string outputFilePath = jobject.Value<string>("outputFilePath");
                    string password = jobject.Value<string>("password");
                    return CustomResult.success(SealService.DecFile(inputFilePath, outputFilePath, password));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };
            // Only oriData is taken from the body, and SignData's result becomes the payload.
            Post["/signData"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.SignData(jobject.Value<string>("oriData")));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };
            // Both the original data and the signature go to VerifyData; either is null when
            // missing from the body.
            Post["/verifyData"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    var jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string oriData = jobject.Value<string>("oriData");
                    string signData = jobject.Value<string>("signData");
                    return CustomResult.success(SealService.VerifyData(oriData, signData));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };

            Post["/clearSign"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.clearSign(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };
            // Like certInfo, needs no body and returns the seal images read by getKeySealImages.
            Get["/getKeySeals"] = p =>
            {
                try
                {
                    return CustomResult.success(SealService.getKeySealImages());
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };
            Post["/clearSign"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    return CustomResult.success(SealService.clearSign(jobject));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
            };


            // Reads three string fields, the file id, the public certificate and signRet, and
            // passes them to SignSealSaveEx; any non-business exception gives 4000.
            Post["/SignSealSave"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    log.Info("统一签章-param={}", json);
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string fileId = jobject.Value<string>("fileId");
                    string publicCert = jobject.Value<string>("publicCert");
                    string signRet = jobject.Value<string>("signRet");
                    return CustomResult.success(SealService.SignSealSaveEx(fileId, publicCert, signRet));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };



            Post["/SignSealDy"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    log.Info("统一签章-param={}", json);
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string fileId = jobject.Value<string>("fileId");

                    // The rules member is turned back into text and deserialized into
                    // SignRuleDyEntity. A body without rules makes the indexer return null and the
                    // ToString call throw, which the generic handler reports as 4000.
                    SignRuleDyEntity entity = JsonConvert.DeserializeObject<SignRuleDyEntity>(jobject["rules"].ToString());
                    return CustomResult.success(SealService.SignSealDyEx(fileId, entity,0));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };

            Post["/SignSealPos"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    log.Info("统一签章-param={}", json);
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string fileId = jobject.Value<string>("fileId");

                    // Same pattern with SignRulePosEntity. Json.NET fills only the members that
                    // match the entity and ignores unknown ones by default.
                    SignRulePosEntity entity = JsonConvert.DeserializeObject<SignRulePosEntity>(jobject["rules"].ToString());
                    return CustomResult.success(SealService.SignSealPosEx(fileId, entity,0));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };

            Post["/SignSealQf"] = p =>
            {
                try
                {
                    var json = Request.Body.AsString();
                    log.Info("统一签章-param={}", json);
                    JObject jobject = (JObject)JsonConvert.DeserializeObject(json);
                    string fileId = jobject.Value<string>("fileId");


                    // Same pattern with SignRuleQfEntity and SignSealQfEx.
                    SignRuleQfEntity entity = JsonConvert.DeserializeObject<SignRuleQfEntity>(jobject["rules"].ToString());
                    return CustomResult.success(SealService.SignSealQfEx(fileId, entity,0));
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };

            // Returns what SealService.CheckUkey reports. Unlike certInfo, it also maps unexpected
            // exceptions to 4000, so a failure while reaching the key still yields a CustomResult.
            Get["/CheckUkey"] = p =>
            {
                try
                {
                    return CustomResult.success(SealService.CheckUkey());
                }
                catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                }
                catch (Exception ea)
                {
                    return CustomResult.failed(4000, ea.Message);
                }
            };

            // Adds the cross-origin headers to every response from this module, so browser callers
            // on the allowed origin can read the result of any route, failure results included.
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
