/*
 * Brings documents into the Hwpostil instance of MainForm and tracks them by fileId. LoadFile
 * copies or downloads the source into a folder for that id under the temp folder, opens it and
 * records a FileInfoEntity in the static fileInfoList. SaveFile writes the open document back into
 * the same folder, and ReLoadFile reopens the saved copy. Loading closes whatever is open first,
 * so the instance shows only the most recently loaded id. GetFileFolder confines every id-based
 * path to the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using NLog;

using sealClient.common.enums;
using sealClient.exception;
using sealClient.pojo;
using sealClient.utils;

using Newtonsoft.Json;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

using System.Web;

namespace sealClient.service.seal
{
    class FileService
    {
        private static ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Extensions outside this list are replaced by pdf when naming the local copy; a path with
        /// no dot gives -1 + 1 = 0 from LastIndexOf, so the whole lowercased path becomes the
        /// extension, misses the list and turns into pdf.
        /// </summary>
        private static string[] supportFileType = new string[] { "aip", "pdf", "ofd", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "wps", "png", "bmp", "jpg" };

        /// <summary>
        /// Root of all per-id folders, relative to the application's start folder.
        /// </summary>
        public static string tempPath = Path.Combine(Application.StartupPath, "webapp/temp");

        /// <summary>
        /// Shared by all requests and keyed by fileId; LoadFile replaces an existing entry for the
        /// same id.
        /// </summary>
        public static Dictionary<string, FileInfoEntity> fileInfoList = new Dictionary<string, FileInfoEntity>();


        public static string GetFileFolder(string fileId)
        {
            string fileFolder = Path.Combine(tempPath, fileId);
            // basePath always ends in one separator, so a sibling folder such as temp2 cannot pass
            // the prefix test as it could against the bare folder name.
            string basePath = Path.GetFullPath(tempPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullFolder = Path.GetFullPath(fileFolder);
            // Example: fileId ../x resolves beside temp and is rejected; an empty fileId resolves
            // to temp itself, lacks the trailing separator and is rejected too. The unresolved
            // combined path is what gets returned.
            if (!fullFolder.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new BusinessException("参数：fileId 不合法！");
            }
            return fileFolder;
        }

        /// <summary>
        /// 取已加载的文件信息；fileId未加载时抛出异常
        /// </summary>
        public static FileInfoEntity GetLoadedFile(string fileId)
        {
            if (string.IsNullOrEmpty(fileId) || !fileInfoList.ContainsKey(fileId))
            {
                throw new BusinessException("文件未加载：" + fileId);
            }
            return fileInfoList[fileId];
        }

        public static string GetFilePath(string fileId, string type)
        {
            // For fileId abc and type pdf this gives temp/abc/abc.pdf; type is appended exactly as
            // given.
            return Path.Combine(GetFileFolder(fileId), fileId + "." + type);
        }

        public static FileInfoEntity LoadFile(string fileId, string filePath, bool cache)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new BusinessException("参数：fileId 不能为空！");
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new BusinessException("参数：filePath 不能为空！");
            }
            // The open document is closed and the wide-page list of ImageService is cleared before
            // the source is read, so nothing of the previous document remains even when the load
            // below fails.
            MainForm.getHwpostil().CloseDoc(0);
            ImageService.clearLargerPages();

            // 读取文件
            string fileExtension = filePath.Substring(filePath.LastIndexOf(".") + 1).ToLower();
            log.Info("fileExtension={}", fileExtension);
            if (!supportFileType.Contains(fileExtension))
            {
                fileExtension = "pdf";
            }
            string fileFolder = GetFileFolder(fileId);
            // Page images are named only by page and zoom, so images left from an earlier load
            // with the same id would otherwise be returned by ImageService.GetPageImage.
            Util.DeleteFolder(Path.Combine(GetFileFolder(fileId), "images"));
            if (!Directory.Exists(fileFolder))
            {
                Directory.CreateDirectory(fileFolder);
            }
            string fileName = fileId + "." + fileExtension;
            string savePath = Path.Combine(fileFolder, fileName);
            // Plain http and https sources are downloaded; anything not matching either URL form
            // is treated as a local path and copied, overwriting an earlier copy.
            if (filePath.StartsWith("http://") || filePath.StartsWith("https://"))
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.DownloadFile(filePath, savePath);
                }
            }
            else if (filePath.StartsWith("http%3A%2F%2F") || filePath.StartsWith("https%3A%2F%2F"))
            {
                // A percent-encoded scheme prefix is decoded first, and filePath keeps the decoded
                // form, which is what gets stored in the entry.
                filePath = HttpUtility.UrlDecode(filePath);
                log.Info("filePath={}", filePath);
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.DownloadFile(filePath, savePath);
                }
            }
            else
            {
                File.Copy(filePath, savePath, true);
            }

            int ret = MainForm.getHwpostil().LoadFile(savePath);
            // Success is reported as 1; any other value throws before fileInfoList is touched,
            // leaving the copied file on disk.
            if (ret != 1)
            {
                throw new BusinessException("加载文件：" + filePath + "失败！错误码：" + ret.ToString());
            }
            string noteVerify = MainForm.getHwpostil().VerifyNotes("", "", 0);
            string errorMsg = null;
            // A result starting with X- only sets errorMsg; the load still counts as successful.
            if (noteVerify.StartsWith("X-"))
            {
                //存在错误签章
                errorMsg = "文件中存在签名错误，请检查原文件！";
            }
            int pageCount = MainForm.getHwpostil().PageCount;
            log.Info("pageCount={}", pageCount);

            FileInfoEntity fileInfoEntity = new FileInfoEntity();
            fileInfoEntity.fileId = fileId;
            fileInfoEntity.filePath = filePath;
            fileInfoEntity.pageCount = pageCount;
            fileInfoEntity.savePath = savePath;
            if (!string.IsNullOrEmpty(errorMsg)) {
                fileInfoEntity.errorMsg = errorMsg;
            }
            // Remove does nothing for a new id, so with Add this inserts or replaces without a
            // duplicate-key exception.
            fileInfoList.Remove(fileId);
            fileInfoList.Add(fileId, fileInfoEntity);
            return fileInfoEntity;
        }

        public static FileInfoEntity LoadFile(string filePath)
        {
            // The id comes from Util.GenerateMD5 applied to the path string.
            return LoadFile(Util.GenerateMD5(filePath), filePath, false);
        }

        public static FileInfoEntity LoadFile(JObject paramObj)
        {
            string fileId = paramObj.Value<string>("fileId");
            string filePath = paramObj.Value<string>("filePath");
            // Value<string> yields null for a missing key, so an absent or empty fileId falls back
            // to the generated id.
            if (string.IsNullOrEmpty(fileId))
            {
                return LoadFile(filePath);
            }
            else
            {
                return LoadFile(fileId, filePath, false);
            }
        }
        public static string SaveFile(string fileId, string filePath, bool cache)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new BusinessException("参数：fileId 不能为空！");
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new BusinessException("参数：filePath 不能为空！");
            }
            // The extension is chosen exactly as in LoadFile, so passing the recorded filePath
            // yields the same file name the load created.
            string fileExtension = filePath.Substring(filePath.LastIndexOf(".") + 1).ToLower();
            if (!supportFileType.Contains(fileExtension))
            {
                fileExtension = "pdf";
            }
            string fileFolder = GetFileFolder(fileId);
            // With cache false the image folder is cleared and the document is always written;
            // with cache true an existing file is left untouched and only a missing one triggers
            // SaveTo.
            if (!cache)
            {
                log.Info("cache={}", cache);
                Util.DeleteFolder(Path.Combine(GetFileFolder(fileId), "images"));
            }
            if (!Directory.Exists(fileFolder))
            {
                Directory.CreateDirectory(fileFolder);
            }
            string fileName = fileId + "." + fileExtension;
            string savePath = Path.Combine(fileFolder, fileName);
            if (!File.Exists(savePath))
            {
                MainForm.getHwpostil().SaveTo(savePath, fileExtension, 0);
            } 
            else if (!cache)
            {
               MainForm.getHwpostil().SaveTo(savePath, fileExtension, 0);
            }

            return savePath;
        }

        public static string SaveFile(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new BusinessException("参数：fileId 不能为空！");
            }
            FileInfoEntity fileInfo = GetLoadedFile(fileId);
            // Uses the recorded filePath and saves without cache, so the copy and page images
            // follow the current state of the open document.
            return SaveFile(fileId, fileInfo.filePath, false);
        }

        public static bool ReLoadFile(string fileId)
        {
            // A fileId rejected by GetFileFolder still throws; every other failure below is logged
            // and returned as false.
            string fileFolder = GetFileFolder(fileId);
            string fileName = fileId + ".pdf";
            // An id missing from fileInfoList is assumed to have a pdf copy, so one saved with
            // another extension is reported as missing.
            string savePath = fileInfoList.ContainsKey(fileId) ? fileInfoList[fileId].savePath : Path.Combine(fileFolder, fileName);
            if (File.Exists(savePath))
            {
                // Unlike LoadFile, this neither clears page images nor updates fileInfoList.
                MainForm.getHwpostil().CloseDoc(0);
                int ret = MainForm.getHwpostil().LoadFile(savePath);
                if (ret != 1)
                {
                    log.Error("加载文件：" + savePath + "失败！错误码：" + ret.ToString());
                    return false;
                }
            }
            else
            {
                log.Error("文件：" + savePath + "不存在！");
                return false;
            }
            return true;
        }
    }
}
