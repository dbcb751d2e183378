/*
 * Serves three POST endpoints under seal/upload. uploadFile and saveLocal parse the JSON body into
 * an object, pass it to UploadService and wrap the result; a BusinessException keeps its own code,
 * and any other exception is logged and reported with code 4000. openFile instead takes multipart
 * uploads, writes them into the webapp\temp folder under the application directory and returns a
 * saved path. An after-pipeline hook adds cross-origin headers to every response of the module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Nancy;

using NLog;

using Newtonsoft.Json;
using Nancy.Extensions;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using sealClient.control;
using sealClient.control.result;
using sealClient.exception;
using sealClient.service;
using sealClient.service.seal;
using sealClient.utils;

namespace sealClient.Modules
{
    public class UploadModule : NancyModule
    {
        private ILogger log = LogManager.GetCurrentClassLogger();

        public UploadModule() : base("seal/upload")
        {

            Post["/uploadFile"] = p =>
            {
                try
                {
                    return CustomResult.success(UploadService.UploadFile((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(Request.Body.AsString())));
                } catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                } catch (Exception e)
                {
                    // Only unexpected exceptions are logged here; business failures go back to the
                    // caller unlogged.
                    log.Info(e.Message);
                    return CustomResult.failed(4000, e.Message);
                }
            };

            Post["/openFile"] = p => {
                // Uploads land directly in the shared temp folder, not in a per-id subfolder as
                // FileService uses.
                string tempPath = Path.Combine(Application.StartupPath, @"webapp\temp");
                // Stays null when the request carries no files, so the response then holds a null
                // path.
                string savePath = null;
                foreach (var file in this.Request.Files)
                {
                    // Path.GetFileName keeps only the last segment of the sent name, dropping any
                    // directory parts, and FileMode.Create truncates an existing file, so a
                    // repeated name replaces the earlier upload.
                    savePath = Path.Combine(tempPath, Path.GetFileName(file.Name));
                    using (var fileStream = new FileStream(savePath, FileMode.Create))
                    {
                        file.Value.CopyTo(fileStream);
                    }
                }
                // With several uploads only the last saved path is returned; this route has no
                // try/catch, so I/O errors are not wrapped in CustomResult.failed.
                return CustomResult.success(savePath);
            };

            Post["/saveLocal"] = p => {
                try
                {
                    return CustomResult.success(UploadService.SaveLocal((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(Request.Body.AsString())));
                } catch (BusinessException e)
                {
                    return CustomResult.failed(e.getCode(), e.Message);
                } catch (Exception e)
                {
                    log.Info(e.Message);
                    return CustomResult.failed(4000, e.Message);
                }
            };

            // Same cross-origin headers as the outline module, appended after every route here.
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
