/*
 * Gives Nancy its root path: a webapp folder under the program's startup directory, falling back
 * to the current working directory when that is empty.
 */
using Nancy;
using System.Windows.Forms;
using NLog;
using System.IO;

namespace sealClient.control.nancy
{
    class CustomRootPathProvider : IRootPathProvider
    {
        private ILogger log = LogManager.GetCurrentClassLogger();
        public string GetRootPath()
        {
            string rootPath = Application.StartupPath;
            if (string.IsNullOrEmpty(rootPath))
            {
                rootPath = Directory.GetCurrentDirectory();
            }
            else
            {
                // Example: startup path C:\app becomes C:\app\, and Path.Combine then yields
                // C:\app\webapp.
                rootPath += "\\";
            }
            //NancyServer中用来监听web请求的根本path
            //webapp相对StartupPath的目录位置，跟随StartupPath改变
            var webappPath = Path.Combine(rootPath, "webapp");
            log.Info("设置webappPath=" + webappPath);
            return webappPath;
        }
    }
}
