// Stand-in for the licence client ActiveX control (AxLICREGCLIENTLib.AxLicRegClient): it reads the
// key folder of UKey.cs, holds no licence, and every licence update is refused.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AxHWFOUPOSTILLib;

namespace AxLICREGCLIENTLib
{
    public class _DLicRegClientEvents_MonitorErrorEvent
    {
        public string strErrMsg;

        public _DLicRegClientEvents_MonitorErrorEvent(string strErrMsg)
        {
            this.strErrMsg = strErrMsg;
        }
    }

    public class _DLicRegClientEvents_LicUpdatedEvent { }

    public class _DLicRegClientEvents_LicAddedEvent { }

    public class AxLicRegClient : Control, ISupportInitialize
    {
        public event EventHandler<_DLicRegClientEvents_MonitorErrorEvent> MonitorError;
        public event EventHandler<_DLicRegClientEvents_LicUpdatedEvent> LicUpdated;
        public event EventHandler<_DLicRegClientEvents_LicAddedEvent> LicAdded;

        public int FlagType { get; set; }
        public string ServerAddr { get; set; }
        public string CurrUser { get; set; }
        public string CurrBusiness { get; set; }

        public void BeginInit() { }

        public void EndInit() { }

        public int SetValue(string name, string value)
        {
            return 0;
        }

        public string GetCardID()
        {
            UKey key = UKey.Read();
            return key == null ? "" : (string)key.Info["cardId"];
        }

        public string GetCardCertInfo(int flag)
        {
            UKey key = UKey.Read();
            if (key == null)
            {
                return "";
            }
            return "证书主题：" + key.Cert.Subject + "\n颁发者：" + key.Cert.Issuer + "\n序列号：" + key.Cert.SerialNumber
                + "\n有效期：" + key.Cert.NotBefore + " 至 " + key.Cert.NotAfter;
        }

        /// <summary>A licence can only come from the licence service: the key holds none.</summary>
        public string GetCardLicInfo(int flag)
        {
            return "";
        }

        /// <summary>The licence service always refuses.</summary>
        public string CardUpdate(int flag)
        {
            if (UKey.Read() == null)
            {
                return "x-出现错误";
            }
            string refusal = "授权服务拒绝了授权更新：" + ServerAddr;
            if (MonitorError != null)
            {
                MonitorError(this, new _DLicRegClientEvents_MonitorErrorEvent(refusal));
            }
            return "x-" + refusal;
        }
    }
}
