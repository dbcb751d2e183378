/*
 * Delivers a file that was already loaded, read from its `savePath`, according to `uploadType`,
 * which is compared case-insensitively. "local" copies the file to a path, "net" posts it as
 * multipart to a URL and checks a JSON reply, and "base64" returns the encoded content. The
 * "local" and "net" modes return the string "true" on success, and every failure is raised as a
 * `BusinessException`. The `JObject` overload maps request keys onto the parameters, while
 * `SaveLocal` asks the user for a target and saves the current document as PDF.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;
using sealClient.utils;
using System;
using System.IO;

namespace sealClient.service.seal
{
    class UploadService
    {
        private static ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// `fileId`, `uploadType` and `uploadPath` must be non-empty; `token` is not checked and is
        /// only used in "net" mode.
        /// </summary>
        public static string UploadFile(string fileId, string uploadType, string uploadPath, string token)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new exception.BusinessException("参数：fileId 不能为空！");
            }
            if (string.IsNullOrEmpty(uploadType))
            {
                throw new exception.BusinessException("参数：uploadType 不能为空！");
            }
            if (string.IsNullOrEmpty(uploadPath))
            {
                throw new exception.BusinessException("参数：uploadPath 不能为空！");
            }
            pojo.FileInfoEntity file = FileService.GetLoadedFile(fileId);
            if (uploadType.ToLower().Equals("local"))
            {
                Console.WriteLine("uploadPath=" + uploadPath);
                // For a bare file name `GetDirectoryName` returns an empty string, so no folder is
                // created and the path resolves against the working directory.
                string uploadFolder = System.IO.Path.GetDirectoryName(uploadPath);
                Console.WriteLine("uploadFolder=" + uploadFolder);
                if (!string.IsNullOrEmpty(uploadFolder) && !Directory.Exists(uploadFolder))
                {
                    Directory.CreateDirectory(uploadFolder);
                }
                // `File.Copy` without the overwrite flag throws when the target exists, so any
                // existing file is deleted first.
                if (File.Exists(uploadPath))
                {
                    File.Delete(uploadPath);
                }
                File.Copy(file.savePath, uploadPath);
            }
            else if (uploadType.ToLower().Equals("net"))
            {
                // In "net" mode `uploadPath` is the full endpoint URL.
                var client = new RestClient(uploadPath);
                var request = new RestRequest(Method.POST);
                // The timeout is in milliseconds, so 200000 allows 200 seconds.
                request.Timeout = 200000;
                request.AddHeader("Content-Type", "multipart/form-data");
                request.AddFile("file", file.savePath);
                // The JSON text carrying the token is sent as the "extraParam" request-body
                // parameter alongside the "file" part.
                string extraParam = "{\"token\":\"" + token + "\"}";
                request.AddParameter("extraParam", extraParam, ParameterType.RequestBody);
                log.Info("上传网络文件请求 uploadPath={},file={}", uploadPath, file.savePath);
                IRestResponse response = client.Execute(request);
                string resultStr = response.Content;
                log.Info("上传网络文件响应 resultStr={},StatusCode={}", resultStr, response.StatusCode);
                // An empty body is treated as failure whatever the status code; a non-empty body
                // that is not JSON throws during deserialization instead.
                if (string.IsNullOrEmpty(resultStr))
                {
                    throw new exception.BusinessException("文件上传失败：接口返回空！");
                }
                JObject resultObj = (JObject)JsonConvert.DeserializeObject(resultStr);
                // The reply must contain a boolean "result"; when it is false, the server's
                // "message" text, or nothing if absent, is appended to the error.
                if (!resultObj.Value<bool>("result"))
                {
                    throw new exception.BusinessException("文件上传失败：" + resultObj["message"]?.ToString());
                }
            }
            else if (uploadType.ToLower().Equals("base64"))
            {
                // This mode returns the encoded file content instead of "true".
                return MainForm.getHwpostil().GetFileBase64(file.savePath, 0);
            }
            else
            {
                throw new exception.BusinessException("参数：uploadType 错误！");
            }
            return "true";
        }


        public static string UploadFile(JObject paramObj)
        {
            // The request keys "type" and "path" map onto `uploadType` and `uploadPath`.
            string fileId = paramObj.Value<string>("fileId");
            string uploadType = paramObj.Value<string>("type");
            string uploadPath = paramObj.Value<string>("path");
            string token = paramObj.Value<string>("token");
            return UploadFile(fileId, uploadType, uploadPath, token);
        }

        public static bool SaveLocal(JObject paramObj)
        {
            // The path chosen in the dialog is passed directly to `SaveTo` with the "pdf" type,
            // and the method returns true whatever that path is.
            string savePath = MainForm.getHwpostil().ShowDialog(2, "", "", "PDF文件|*.pdf|");
            MainForm.getHwpostil().SaveTo(savePath, "pdf", 0);
            return true;
        }
    }
}
