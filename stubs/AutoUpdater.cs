// Stand-in for AutoUpdater.NET (AutoUpdaterDotNET, not served by the package registry): reads the
// appcast, compares its version with the program's, and offers the newer one.
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        /// <summary>Checks the appcast at appCastUrl in the background; an empty url does nothing.</summary>
        public static void Start(string appCastUrl)
        {
            if (string.IsNullOrEmpty(appCastUrl))
            {
                return;
            }
            Version installed = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
            new Thread(() => Check(appCastUrl, installed)) { IsBackground = true }.Start();
        }

        private static void Check(string appCastUrl, Version installed)
        {
            XmlDocument appCast = new XmlDocument();
            try
            {
                using (WebClient client = new WebClient())
                {
                    appCast.LoadXml(client.DownloadString(appCastUrl));
                }
            }
            catch (Exception)
            {
                return;
            }
            XmlNode version = appCast.SelectSingleNode("//item/version");
            XmlNode url = appCast.SelectSingleNode("//item/url");
            Version current;
            if (version == null || url == null || !Version.TryParse(version.InnerText.Trim(), out current) || current <= installed)
            {
                return;
            }
            string question = "There is a new version " + current + " available. You are using version " + installed
                + ". Do you want to update the application now?";
            if (MessageBox.Show(question, "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                try
                {
                    // This stub only opens the url. AutoUpdater.NET downloads the update itself
                    // and starts it.
                    Process.Start(url.InnerText.Trim());
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Update Check Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
