/*
 * Builds the document outline as a flat list of entities that carry parent links and page
 * positions. The outline comes as XML text from `MainForm.getHwpostil().GetValue`. The code first
 * repairs a cut-off document and escapes the text of each name attribute. It then deserializes the
 * list and walks it in order, deriving each item's `pId` from its level and from the items before
 * it. `GetImageFolder` only combines the file folder returned by `FileService` with "images".
 */
using Newtonsoft.Json.Linq;
using NLog;
using sealClient.utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace sealClient.service.seal
{
    class OutlineService
    {
        public static string GetImageFolder(string fileId)
        {
            return Path.Combine(FileService.GetFileFolder(fileId), "images");
        }

        private static ILogger log = LogManager.GetCurrentClassLogger();

        public static List<pojo.OutlineInfoEntity> getOutlineList(string fileId)
        {
            log.Info("进入：outline");
            List<pojo.OutlineInfoEntity> outlineList = new List<pojo.OutlineInfoEntity>();
            if (string.IsNullOrEmpty(fileId))
            {
                throw new exception.BusinessException("参数：fileId 不能为空！");
            }
            string saveFileXml = MainForm.getHwpostil().GetValue("SAVE_OUTLINELIST_TO_XML");
            log.Info("outlineXml={}", saveFileXml);
            if (string.IsNullOrEmpty(saveFileXml))
            {
                log.Info("目录为空！");
                return outlineList;
            }
            // If the XML lacks its closing tag, everything from the last "<outlineinf" onward is
            // dropped and the closing tag is appended, so the partial final entry is lost rather
            // than producing malformed XML.
            if (!saveFileXml.EndsWith("</outlinelist>"))
            {
                saveFileXml = saveFileXml.Substring(0, saveFileXml.LastIndexOf("<outlineinf")) + "</outlinelist>";
                log.Info("目录数据超出64K,目录显示不全！");
            }
            // Splitting on `name="` (any case) makes each piece after the first start with that
            // attribute's value, which runs up to the next quote.
            string[] nodeNameArray = Regex.Split(saveFileXml, "name=\"", RegexOptions.IgnoreCase);
            for (int i = 0; i < nodeNameArray.Length; i++)
            {
                if (i != 0)
                {
                    string temp = nodeNameArray[i];
                    string before = temp.Substring(0, temp.IndexOf('"'));
                    string after = before;
                    // The ampersand is replaced first so that the entities added by the later
                    // replacements are not escaped a second time; for example, name="A & B"
                    // becomes name="A &amp; B".
                    after = after.Replace("&", "&amp;");
                    after = after.Replace("<", "&lt;");
                    after = after.Replace(">", "&gt;");
                    after = after.Replace("'", "&apos;");
                    after = after.Replace("\"", "&quot;");
                    nodeNameArray[i] = after + temp.Substring(before.Length);
                }

            }
            // Joining with the same delimiter restores the original layout around the now-escaped
            // values.
            saveFileXml = string.Join("name=\"", nodeNameArray);
            log.Info("outlineXml={}", saveFileXml);
            outlineList = Util.XmlToList<pojo.OutlineInfoEntity>(saveFileXml, "outlinelist");

            // `levelMap` records, for each level, the `pId` most recently assigned at that level;
            // it is used when the outline steps back up to a shallower level.
            Dictionary<int, string> levelMap = new Dictionary<int, string>();
            pojo.OutlineInfoEntity lastEntity = null;
            int lastLevel = 1;
            foreach (pojo.OutlineInfoEntity item in outlineList)
            {
                int level = item.level;
                // A deeper level becomes a child of the previous item even if levels are skipped.
                // For levels 1,2,3,2 the items get the pIds root, A, B, A, where the last value is
                // read from `levelMap[2]`. A level that was never seen takes the entry of the
                // smallest recorded level above it.
                if (level == 1)
                {
                    item.pId = "root";
                }
                else if (level > lastLevel)
                {
                    item.pId = lastEntity == null ? "root" : lastEntity.id;
                }
                else if (level == lastLevel)
                {
                    item.pId = lastEntity.pId;
                }
                else
                {
                    item.pId = levelMap.ContainsKey(level) ? levelMap[level] : levelMap[levelMap.Keys.Where(k => k > level).Min()];
                }
                lastLevel = level;
                lastEntity = item;
                levelMap[level] = item.pId;

                // `pos` holds three space-separated integers; "3 100 250" gives page 3, left 100,
                // top 250.
                var posArray = item.pos.Split(' ');
                item.pageNumber = int.Parse(posArray[0]);
                item.left = int.Parse(posArray[1]);
                item.top = int.Parse(posArray[2]);
            }
            return outlineList;
        }

        /// <summary>
        /// A missing `paramObj` or a missing "fileId" property yields null, which the overload
        /// above rejects with a `BusinessException`.
        /// </summary>
        public static List<pojo.OutlineInfoEntity> getOutlineList(JObject paramObj)
        {
            string fileId = paramObj == null||paramObj.Property("fileId")==null ? null : paramObj.Value<string>("fileId");
            return getOutlineList(fileId);
        }
    }
}
