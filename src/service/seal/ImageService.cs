/*
 * Renders single pages of the document open in MainForm's Hwpostil instance into image files in an
 * images subfolder of the id's folder, reusing them on later requests. GetPageImage returns an
 * existing file or calls the synchronized CreatePageImage, which sizes the output from the page
 * width and records very wide pages in the static pages list. FileService.LoadFile clears that
 * list and the image folder, so a document must be loaded first, and the fileId passed should be
 * the loaded one because rendering always uses the open document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using NLog;

using sealClient.common.enums;
using sealClient.exception;
using sealClient.pojo;
using sealClient.utils;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace sealClient.service.seal
{
    class ImageService
    {
        private static ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds 1-based numbers of pages whose width gave a multiple above 2, each at most once.
        /// </summary>
        private static List<int> pages = new List<int>();

        private static string[] supportImageType = new string[] { "png", "bmp", "jpg" };

        public static string GetImageFolder(string fileId)
        {
            return Path.Combine(FileService.GetFileFolder(fileId), "images");
        }

        public static void clearLargerPages()
        {
            pages.Clear();
        }

        public static List<int> getLargerPages()
        {
            // Returns the live list, so callers see later additions and their own changes affect
            // it.
            return pages;
        }

        /// <summary>
        /// On a static method this locks the type, so only one page renders at a time across all
        /// callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string CreatePageImage(string fileId, int pageNumber, int pageZoom, string imageType)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new BusinessException("参数：fileId 不能为空！");
            }
            // Checked against the open document, with pages counted from 0.
            if (pageNumber < 0 || pageNumber >= MainForm.getHwpostil().PageCount)
            {
                throw new BusinessException("参数：pageNumber超出范围！");
            }
            if (!supportImageType.Contains(imageType))
            {
                throw new BusinessException("不支持的文件类型：" + imageType);
            }
            string imageFolder = GetImageFolder(fileId);
            if (!Directory.Exists(imageFolder))
            {
                Directory.CreateDirectory(imageFolder);
            }
            // pageZoom only enters the file name; the rendered size depends on page width alone.
            string imageName = "page-" + pageNumber + "-" + pageZoom + "." + imageType;
            string imagePath = Path.Combine(imageFolder, imageName);
            int pageWidth = MainForm.getHwpostil().GetPageWidth(pageNumber);
            log.Info("pageWidth={}", pageWidth);
            // Integer division: width 2500 gives 3, marks the page, dpi 96 / 3 = 32 and size 320;
            // width 1700 gives 2, dpi 48, size 480; width 700 gives 0, raised to 1 below, dpi 96,
            // size 960.
            int multiple = pageWidth / 800;
            log.Info("image multiple={}", multiple);
            if (multiple > 2)
            {
                if (!pages.Contains(pageNumber + 1))
                {
                    pages.Add(pageNumber + 1);
                }
            }
            // The floor of 1 also keeps the dpi division from dividing by zero.
            if (multiple < 1)
            {
                multiple = 1;
            }
            int dpi = 96 / multiple;
            log.Info("image dpi={}", dpi);
            int size = dpi * 10;
            // The second argument joins type and page, such as png-3 for page 3.
            MainForm.getHwpostil().SaveTo(imagePath, imageType + "-" + pageNumber, size);
            return imagePath;
        }

        public static string CreatePageImage(string fileId, int pageNumber)
        {
            return CreatePageImage(fileId, pageNumber, 1, "png");
        }

        public static string GetPageImage(string fileId, int pageNumber, int pageZoom, string imageType)
        {
            string imageFolder = GetImageFolder(fileId);
            string imageName = "page-" + pageNumber + "-" + pageZoom + "." + imageType;
            string imagePath = Path.Combine(imageFolder, imageName);
            // An existing file is returned without checking pageNumber or the open document, which
            // is why loads and uncached saves clear the image folder.
            if (!File.Exists(imagePath))
            {
                ImageService.CreatePageImage(fileId, pageNumber, pageZoom, imageType);
            }
            return imagePath;
        }

        public static string GetPageImage(string fileId, int pageNumber, string imageType)
        {
            return GetPageImage(fileId, pageNumber, 1, imageType);
        }

        public static string GetPageImage(string fileId, int pageNumber)
        {
            return GetPageImage(fileId, pageNumber, 1, "png");
        }

        public static JObject GetPageImage(JObject paramObj)
        {
            string fileId = paramObj.Value<string>("fileId");
            int pageNumber = paramObj.Value<int>("pageNumber");
            int pageZoom = paramObj.Value<int>("pageZoom");
            string imageType = paramObj.Value<string>("imageType");
            JObject resultObj = new JObject();
            // pageUrl holds the local file path returned above, not a web address.
            resultObj.Add("pageUrl", GetPageImage(fileId, pageNumber, pageZoom, imageType));
            return resultObj;
        }
    }
}
