using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using NLog;

namespace sealClient.utils
{
    class Util
    {
        private static ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 注册控件（regsvr32 /s），成功返回true
        /// </summary>
        public static bool RegisterDll(string dllPath)
        {
            try
            {
                // The path is quoted so spaces survive. The result is true only for exit code 0; a
                // failure to start is logged and returns false.
                Process process = Process.Start("regsvr32", " /s \"" + dllPath + "\"");
                // Waits with no timeout.
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Exception e)
            {
                log.Error("注册控件失败:" + e.Message);
                return false;
            }
        }

        public static string GetConfigValue(string key)
        {
            // Null when appSettings lacks the key.
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// 执行netsh命令；本机没有netsh时只记录日志
        /// </summary>
        public static void RunNetshCommand(string command)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("netsh", command);
                // CreateNoWindow only takes effect without the shell.
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                Process process = Process.Start(startInfo);
                process.WaitForExit();
                log.Info("netsh {} 返回 {}", command, process.ExitCode);
            }
            catch (Exception e)
            {
                log.Info("netsh不可用，未执行：netsh {}（{}）", command, e.Message);
            }
        }

        /// <summary>
        /// 当前时间戳（毫秒）
        /// </summary>
        public static long getNowTimeStamp()
        {
            // Unix time does not depend on the offset, so Now gives the same value as UtcNow.
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        public static string GenerateMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in hash)
                {
                    // Two lowercase hex digits per byte give 32 characters for MD5.
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        public static List<T> XmlToList<T>(string xml, string rootName)
        {
            // rootName replaces the default root element name of a serialized list.
            XmlSerializer serializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute(rootName));
            using (StringReader reader = new StringReader(xml))
            {
                return (List<T>)serializer.Deserialize(reader);
            }
        }
    }
}
