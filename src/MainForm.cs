using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using AxHWFOUPOSTILLib;
using NLog;
using RestSharp;
using AxLICREGCLIENTLib;
using Nancy.Hosting.Self;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using sealClient.pojo;
using sealClient.service;
using sealClient.service.seal;
using sealClient.utils;
using System.Text.RegularExpressions;
using AutoUpdaterDotNET;


namespace sealClient
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Static so getHwpostil and getHwpostil2 can return the instances; both are set only in
        /// createHwPostil.
        /// </summary>
        private static AxHWFouPostil axHWPostil;

        private static AxHWFouPostil axHWPostil_t2;

        private AxHWFouPostil axHWPostil1;
        private AxHWFouPostil axHWPostil2;
        private AxLicRegClient axLicRegClient1;
        private ILogger log = LogManager.GetCurrentClassLogger();
        private string downCode = null;
        private string downUrl = null;
        /// <summary>
        /// -1000 stays until checkExpire assigns a value. The renewal prompt in checkAuth needs 1
        /// to 10 and the login label needs more than 0, so neither reacts to it.
        /// </summary>
        private int expireDay = -1000;
        /// <summary>
        /// Counts doAuthCheck calls for the current key. checkAuth stops querying once this exceeds
        /// 5, that is after 6 calls, until a different key resets it.
        /// </summary>
        private int checkTime = 0;
        private string keyId = null;
        private string lkeyId = null;
        private int httpPort = 23480;
        private int httpsPort = 23443;
        public static NancyHost nancyHost;

        private List<Uri> uriList = new List<Uri>();
        private NotifyIcon notifyIcon;
        private MenuItem[] menuItems;
        private string HttpPortLast;

        public string HttpResourceLast;

        private string WebSocketPortLast;

        private System.Timers.Timer timer;//计时器

        private bool autoCheck = true;

        /// <summary>
        /// While false, checkExpire queries the server; it turns true after the first request
        /// whatever the outcome. Only a successful login in button1_Click sets it back, so the
        /// timer checks expiry at most once until then.
        /// </summary>
        private bool hasCheck = false;

		private static Dictionary<string, SignGrantEntity> signGrants = new Dictionary<string, SignGrantEntity>();

		public MainForm()
		{
			InitializeComponent();
			try
			{
                createHwPostil();
			}
			catch (Exception e)
			{
				log.Error("HWPostil控件创建失败:" + e.Message);
				if (!File.Exists("C:\\Windows\\HWFOURPostil.ocx"))
				{
					MessageBox.Show("签名盖章控件'HWFOURPostil.ocx'不存在！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					Environment.Exit(1);
				}
				else
				{
					// This second attempt is not wrapped, so a repeated failure leaves the
					// constructor with an exception.
					if (Util.RegisterDll("C:\\Windows\\HWFOURPostil.ocx"))
					{
						createHwPostil();
					}
					else
					{
						MessageBox.Show("控件注册出错！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						Environment.Exit(1);
					}
				}
            }
            try
            {
               createLicRegClient();
            }
            catch (Exception e)
            {
                log.Error("LicRegClient控件创建失败:" + e.Message);
                if (!File.Exists("C:\\Windows\\LicRegClient.ocx"))
                {
                    MessageBox.Show("签名盖章控件'LicRegClient.ocx'不存在！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Environment.Exit(1);
                }
                else
                {
                    if (Util.RegisterDll("C:\\Windows\\LicRegClient.ocx"))
                    {
                        createLicRegClient();
                    }
                    else
                    {
                        MessageBox.Show("控件注册出错！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        Environment.Exit(1);
                    }
                }
            }
            InitialTray();

            // The URIs must be in place before ImportCert, because ImportCert ends by starting
            // Nancy on this list.
            uriList.Add(new Uri("http://localhost:" + httpPort.ToString()));
            uriList.Add(new Uri("https://localhost:" + httpsPort.ToString()));
            ImportCert();
			String str = ConfigurationManager.AppSettings["autoCheckAuth"];
			// Only the exact, case-sensitive value "true" enables the timer. A missing key or any
			// other value turns autoCheck off and hides btn_auth.
			if (!string.IsNullOrEmpty(str) && str.Equals("true"))
			{
				// Start() sets Enabled to true, so the timer runs every 15 s despite the line
				// above. The handler is attached after Start but before the first tick. With no
				// SynchronizingObject, checkAuth runs on a thread-pool thread, not the UI thread.
				timer = new System.Timers.Timer();
				timer.Enabled = false; //设置是否执行Elapsed事件
				timer.Interval = 15000; //执行间隔时间,单位为毫秒
				timer.Start();
				timer.Elapsed += checkAuth;
			}
			else
			{
                autoCheck = false;
			}
            btn_auth.Visible = (autoCheck);
            AutoUpdater.Start(ConfigurationManager.AppSettings["UpdateServerUrl"]);//自动更新
        }

        /// <summary>
        /// Added to the form and hidden so the ActiveX control is hosted without being visible.
        /// Handlers are attached before EndInit.
        /// </summary>
        private void createLicRegClient()
        {
            axLicRegClient1 = new AxLicRegClient();
            axLicRegClient1.BeginInit();
            axLicRegClient1.Enabled = true;
            Controls.Add(this.axLicRegClient1);
            axLicRegClient1.Name = "axLicRegClient1";
            axLicRegClient1.MonitorError += axLicRegClient1_MonitorError;
            axLicRegClient1.LicUpdated += axLicRegClient1_LicUpdated;
            axLicRegClient1.LicAdded += axLicRegClient1_LicAdded;
            axLicRegClient1.Hide();
            axLicRegClient1.EndInit();
        }
        /// <summary>
        /// Creates two hidden instances; the first is returned by getHwpostil and the second by
        /// getHwpostil2.
        /// </summary>
        private void createHwPostil()
        {
            axHWPostil1 = new AxHWFouPostil();
            axHWPostil1.BeginInit();
            axHWPostil1.Enabled = true;
            Controls.Add(this.axHWPostil1);
            axHWPostil1.Name = "axHWFouPostil1";
            axHWPostil1.Hide();
            axHWPostil1.EndInit();

            axHWPostil2 = new AxHWFouPostil();
            axHWPostil2.BeginInit();
            axHWPostil2.Enabled = true;
            Controls.Add(this.axHWPostil2);
            axHWPostil2.Name = "axHWFouPostil2";
            axHWPostil2.Hide();
            axHWPostil2.EndInit();

            axHWPostil1.ShowErrMsgMode = 0;
            axHWPostil2.ShowErrMsgMode = 0;
            axHWPostil = axHWPostil1;
            axHWPostil_t2 = axHWPostil2;
        }

        /// <summary>
        /// Null until createHwPostil has completed.
        /// </summary>
        public static AxHWFouPostil getHwpostil()
        {
            return axHWPostil;
        }
        public static AxHWFouPostil getHwpostil2()
        {
            return axHWPostil_t2;
        }
        /// <summary>
        /// 定时器定时检查授权状态
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void checkAuth(Object source, ElapsedEventArgs e)
        {
            String certPubKeyKeyId = getHwpostil().GetValue("GET_KEY_SERIALNUMBER");
            // On the first tick keyId is still null, so this branch also runs then and only resets
            // fields that are already empty.
            if (string.IsNullOrEmpty(certPubKeyKeyId) || !certPubKeyKeyId.Equals(keyId))
            {
                downUrl = null;
                downCode = null;
                checkTime = 0;
                keyId = null;
                lkeyId = null;
            }
			if (!string.IsNullOrEmpty(downUrl))
			{
                return;
            }
			if (checkTime > 5)
			{
                return;
            }
			String certSN = getHwpostil().GetSerialNumber();

			if (string.IsNullOrEmpty(certSN) || string.IsNullOrEmpty(certPubKeyKeyId))
			{
                return;
            }
            setLicRegDriver();
			String cardId = axLicRegClient1.GetCardID();

            //到期日期判断
            checkExpire(cardId);

			var certData = getHwpostil().CurrSubjectName;
            doAuthCheck(cardId, certPubKeyKeyId, certSN, certData);
			if (!string.IsNullOrEmpty(downUrl))
			{
				// expireDay -1 (no online check or no active record) and the initial -1000 never
				// prompt. The expiry warning in checkExpire starts earlier, below 15 days.
				if (expireDay <= 10 && expireDay > 0 && MessageBox.Show("现在进行授权更新吗？", "发现待更新Ukey授权信息", MessageBoxButtons.YesNo)
                    == DialogResult.Yes)
				{
					ukeyAuth(downCode);
				}
            }
        }

        /// <summary>
        /// Clears the SKF driver list and registers one entry in slot 21. It is called before
        /// LicRegClient card reads and updates so they use this driver.
        /// </summary>
        private void setLicRegDriver()
		{
            axLicRegClient1.SetValue("CLEAR_SKFDRIVER_PATH", "1");
            axLicRegClient1.SetValue("SET_SKFDRIVER_PATH:21", "mtoken_gm3000.dll");
		}

        private void getUkeyInfo()
        {
          
            // Flag 4 is tried first, and a licence string under 30 characters falls back to flag
            // 5. The certificate info uses a stricter test, so exactly 30 characters also falls
            // back, to flag 0.
            int flag = 4;
            String licInfo = null;
            String certInfo = null;
			try
			{
                setLicRegDriver();
                axLicRegClient1.FlagType = flag;
                licInfo = axLicRegClient1.GetCardLicInfo(flag);
                if(string.IsNullOrEmpty(licInfo) || licInfo.Length < 30)
                {
                    flag = 5;
                    axLicRegClient1.FlagType = flag;
                    licInfo = axLicRegClient1.GetCardLicInfo(flag);
                }
                certInfo = axLicRegClient1.GetCardCertInfo(flag);
                if (string.IsNullOrEmpty(certInfo) || certInfo.Length <= 30)
                {
                    certInfo = axLicRegClient1.GetCardCertInfo(0);
                }
			}
			catch (Exception e)
			{
                log.Error(e, "获取Ukey授权错误!");
				MessageBox.Show("获取Ukey授权错误！");
                richTextBox.Clear();
				return;
			}
            richTextBox.Clear();
			// Nothing is shown when certInfo is empty, even if licInfo was read.
			if (!string.IsNullOrEmpty(certInfo))
			{
                richTextBox.AppendText(certInfo);
                richTextBox.AppendText("\n");
                richTextBox.AppendText("Ukey授权信息：\n");
                richTextBox.AppendText(licInfo);
			}
		}

        /// <summary>
        /// downCode and downUrl are cleared right after CardUpdate whatever it returns, so the next
        /// check queries again. The write outcome arrives through the LicUpdated, LicAdded and
        /// MonitorError handlers; only the "x-出现错误" result is handled here.
        /// </summary>
        private void ukeyAuth(String downCode)
		{
			if (string.IsNullOrEmpty(downCode))
			{
                MessageBox.Show("UKey授权码为空,无法授权！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
			}
            String authApiUrl = Util.GetConfigValue("keyAuthApiUrl");
            if (string.IsNullOrEmpty(authApiUrl))
            {
                authApiUrl = "http://auth.garvadex.example/KeyAuth/api/authOnLine/dealCardOnLine";
            }
            setLicRegDriver();
            axLicRegClient1.ServerAddr = authApiUrl;
            axLicRegClient1.CurrUser = downCode;
            axLicRegClient1.CurrBusiness = "";
			var cardUpdater = axLicRegClient1.CardUpdate(0);
            this.downCode=null;
            downUrl =null;
			if (cardUpdater.Equals("x-出现错误"))
			{
				MessageBox.Show("请您检查是否插入智能卡！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
        }
        /// <summary>
        /// 检查授权有效日期
        /// </summary>
        /// <param name="licKeyId">ukey的keyId</param>
        private void checkExpire(String licKeyId)
        {
            // The -1 stands only if the query below does not reach the point where expireDay is
            // assigned.
            if (!autoCheck)//不在线检查授权
            {
                expireDay = -1;
            }
			if (!string.IsNullOrEmpty(licKeyId) && !hasCheck)
			{
                string reqUrl = ConfigurationManager.AppSettings["keyAuthUrl"];
                if (string.IsNullOrEmpty(reqUrl))
                {
                    reqUrl = "http://auth.garvadex.example/KeyAuth/api/authpage";
                }
                //当前时间戳
                string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "100";
                reqUrl = reqUrl + "?noCache=" + timeStamp + "&keyId=" + licKeyId + "&size=20&page=0&sord=asc&totalrows=-1";
                var restClient = new RestClient(reqUrl);
                var request = new RestRequest(Method.GET);
                request.RequestFormat = DataFormat.Json;
                request.Timeout = 10000;
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Accept", "*/*");
                IRestResponse response = restClient.Execute(request);
                var appsStr = response.Content;
                log.Info("GetAuthResultStr={}", appsStr);
                // Set before the response is checked, so an empty, failed or non-JSON response is
                // not retried while the flag stays true.
                hasCheck = true;
				// A reply that does not start with "{", such as an empty body after the 10 s
				// timeout, leaves expireDay unchanged.
				if (string.IsNullOrEmpty(appsStr) || !appsStr.StartsWith("{"))
				{
                    return;
                }
                var jsonObject = JObject.Parse(appsStr);
                JArray applyArray = (JArray)JsonConvert.DeserializeObject(jsonObject["content"].ToString());
                log.Info("发现Ukey授权={}", applyArray.Count);
				if (applyArray.Count < 1)
				{
					return;
				}
                // Starts at -1, so when no record has status 1 or 5, expireDay becomes -1 and the
                // expired message is shown. TimeSpan.Days truncates: an endTime 20 days 6 hours
                // ahead gives 20, while one 6 hours ahead gives 0 and counts as expired.
                int days = -1;
                for (int i = 0; i < applyArray.Count; i++)
                {
                    int status = Convert.ToInt32(applyArray[i]["status"]);
                    log.Info("auth endTime ={}", applyArray[i]["endTime"]);
                    if (status == 5 || status == 1)
                    {
                        DateTime endtime = Convert.ToDateTime(applyArray[i]["endTime"]);
                        TimeSpan dt = endtime.Subtract(DateTime.Now);
						if (dt.Days > days)
						{
                            days = dt.Days;
						}
					}
				}
                expireDay = days;
                // Always true here, since an empty array already returned above.
                if (applyArray.Count > 0)
                {
                    if (days < 15 && days > 0)
                    {
                        MessageBox.Show("签章授权还有" + days+"天过期，请尽快进行延期！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    if (days <= 0)
                    {
                        MessageBox.Show("签章授权已经过期！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                }
			}
        }
        /// <summary>
        /// 调用授权软件进行授权匹配
        /// </summary>
        /// <param name="licKeyId"></param>
        /// <param name="keyNo"></param>
        /// <param name="certSn"></param>
        /// <param name="certData"></param>
        private void doAuthCheck(string licKeyId, string keyNo, string certSn, string certData)
        {
            JObject requestData = new JObject();
            requestData.Add("keyId", licKeyId);
            requestData.Add("keyNo", keyNo);
            requestData.Add("certSN", certSn);
            requestData.Add("certData", certData);
            log.Info("授权检查:" + JsonConvert.SerializeObject(requestData));
            keyId = keyNo;
            checkTime++;
            log.Info("checkTime={}", checkTime);
            JObject respData = QRCodeService.callAuthMethod("/auth/queryAuth", requestData);
			if (respData.Value<Int32>("code") == 0)
			{
				JObject data = respData.Value<JObject>("data");
				// The key must match the field name returned by the service exactly.
				downUrl = data.Value<string>("wirteUrl");
				lkeyId = licKeyId;
                downCode = data.Value<string>("downloadCode");
                notifyIcon.BalloonTipText = "您有新的授权要更新...";
                notifyIcon.ShowBalloonTip(2000);
            }
        }

        /// <summary>
        /// Installs the root certificate's public part into LocalMachine Root and server.pfx with
        /// its private key into LocalMachine My. It then checks both by issuer, reserves the https
        /// URL, rebinds the SSL certificate on httpsPort and finally starts Nancy. Writing
        /// LocalMachine stores and running netsh need administrator rights. Any exception skips the
        /// remaining steps, so the web service is then not started.
        /// </summary>
        private void ImportCert()
        {
            try
            {
                String exeFullPath = Application.StartupPath;
                log.Info("Application.StartupPath=" + Application.StartupPath);
                log.Info("Environment.CurrentDirectory=" + Environment.CurrentDirectory);

                //根
                string certPath = Path.Combine(exeFullPath, "cert\\ca.crt");
                log.Info("证书路径:" + certPath);
                String certPasswd = "123456";
                X509Certificate2 rootCert;
                using (X509Certificate2 caFileCert = new X509Certificate2(certPath, certPasswd))
                {
                    //根证书只导入公钥部分
                    rootCert = new X509Certificate2(caFileCert.RawData);
                }

                X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(rootCert);
                store.Close();
                log.Info("注册证书'" + certPath + "'");

                //本机
                String certFile = Path.Combine(exeFullPath, "cert\\server.pfx");
                String certPassWord = "123456";
                // MachineKeySet with PersistKeySet keeps the private key in the machine key store
                // after this object is gone, which is where the SSL binding looks for it.
                X509Certificate2 localCert = new X509Certificate2(certFile, certPassWord, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                X509Store store1 = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store1.Open(OpenFlags.ReadWrite);
                store1.Add(localCert);
                store1.Close();
                log.Info("注册证书'" + certFile + "'");

                //判断是否已经添加成功
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so an expired or untrusted certificate still counts as
                // found.
                var list = store.Certificates.Find(X509FindType.FindByIssuerName, "garvadex", false);
                //证书的数量大于0则表示安装成功。
                if (list.Count < 1)
                {
                    log.Info("本机没有找到dianju颁发的根证书");
                    MessageBox.Show("Https服务根证书导入出错！");
                }
                else
                {
                    log.Info("本机找到dianju颁发的根证书");

                }
                store.Close();

                store1.Open(OpenFlags.ReadOnly);
                var list1 = store1.Certificates.Find(X509FindType.FindByIssuerName, "garvadex", false);
                //证书的数量大于0则表示安装成功。
                if (list1.Count <1)
                {
                    log.Info("本机没有找到dianju颁发的localhost证书");
                    MessageBox.Show("Https服务证书导入出错！");

                }
                else
                {
                    log.Info("本机找到dianju颁发的localhost证书");
                }
                store1.Close();
                Util.RunNetshCommand(string.Format("http add urlacl url={0} user={1}", "https://+:" + httpsPort.ToString() + "/", "Everyone"));
                log.Info("注册URL:https://+:" + httpsPort.ToString() + "/");
                // Deleting first lets the following add succeed when the port already has a
                // binding.
                Util.RunNetshCommand(string.Format("http delete sslcert ipport=0.0.0.0:{0}", httpsPort));
                log.Info("删除之前sslcert凭证");
                // This must be the thumbprint of cert\server.pfx; if that file is replaced, the
                // binding points at a different certificate until this value is changed.
                string certHash = "93f656f4d2d43e8388a9410441108a59321b6ba0";
                string appId = @"{9C1974CE-25F6-44C4-9366-B2424FE0AF23}";
                Util.RunNetshCommand(string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={2} clientcertnegotiation=disable", httpsPort, certHash, appId));
                log.Info("绑定sslcert新凭证");
                InitNancy();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                MessageBox.Show("导入证书失败:" + e.Message);
            }
        }

		private void InitNancy()
		{
            nancyHost = new NancyHost(new HostConfiguration
            {
                UrlReservations = new UrlReservations() { CreateAutomatically = true }
            }, uriList.ToArray());
            nancyHost.Start();
            log.Info("nancy-web服务启动！");
        }

        /// <summary>
        /// Waits 5 s, then reruns the whole ImportCert sequence, which also creates and starts a
        /// new host.
        /// </summary>
        public void ReStartNancy()
        {
            nancyHost.Stop();
            log.Info("nancy-web服务停止！");
            Thread.Sleep(TimeSpan.FromSeconds(5));
            ImportCert();
            log.Info("nancy-web服务启动！");
        }

        /// <summary>
        /// Starts minimised and hidden from the taskbar. menuItems holds start, stop, restart and
        /// exit at indexes 0 to 3, and the handlers enable or disable entries by these indexes, so
        /// the order must stay. Start begins disabled because the constructor starts the service.
        /// </summary>
        private void InitialTray()
        {

            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            this.notifyIcon = new NotifyIcon();
            this.notifyIcon.Text = "点聚签章服务";
            this.notifyIcon.Visible = true;
            this.notifyIcon.Icon = Resource.favicon;
            notifyIcon.BalloonTipText = "服务运行中...";
            notifyIcon.ShowBalloonTip(1000);
            notifyIcon.MouseDoubleClick += new MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            MenuItem menuItem1 = new MenuItem("启动");
            menuItem1.Enabled = false;
            menuItem1.Click += new EventHandler(this.start_Click);
            MenuItem menuItem2 = new MenuItem("停止");
            menuItem2.Click += new EventHandler(this.stop_Click);
            MenuItem menuItem3 = new MenuItem("重启");
            menuItem3.Click += new EventHandler(this.restart_Click);
            MenuItem menuItem4 = new MenuItem("控件修复");
            menuItem4.Click += new EventHandler(this.reregister_Click);
            MenuItem menuItem5 = new MenuItem("更新");
            menuItem5.Click += new EventHandler(this.update_Click);
            MenuItem menuItem6 = new MenuItem("退出");
            menuItem6.Click += new EventHandler(this.exit_Click);
            this.menuItems = new MenuItem[] { menuItem1, menuItem2, menuItem3, menuItem6 };
            this.notifyIcon.ContextMenu = new ContextMenu(this.menuItems);
        }


        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
                this.ShowInTaskbar = true;
            }
        }
        /// <summary>
        /// The timer is stopped before the host so no new check starts during shutdown.
        /// </summary>
        private void exit_Click(object sender, EventArgs e)
        {
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
            }
            nancyHost.Stop();
            notifyIcon.BalloonTipText = "服务已经停止...";
            notifyIcon.ShowBalloonTip(1000);
            Application.Exit();
        }
        private void stop_Click(object sender, EventArgs e)
        {
            nancyHost.Stop();
            notifyIcon.BalloonTipText = "服务已经停止...";
            notifyIcon.ShowBalloonTip(1000);
            menuItems[0].Enabled = true;
            menuItems[1].Enabled = false;
            menuItems[2].Enabled = false;
        }

        private void start_Click(object sender, EventArgs e)
        {
            InitNancy();
            notifyIcon.BalloonTipText = "服务已经启动...";
            notifyIcon.ShowBalloonTip(1000);
            menuItems[0].Enabled = false;
            menuItems[1].Enabled = true;
            menuItems[2].Enabled = true;
        }

        private void restart_Click(object sender, EventArgs e)
        {
            nancyHost.Stop();
            menuItems[0].Enabled = true;
            menuItems[1].Enabled = false;
            menuItems[2].Enabled = false;
            // Blocks the UI thread for 5 s before the host is started again.
            Thread.Sleep(TimeSpan.FromSeconds(5));
            start_Click(sender, e);
        }

        /// <summary>
        /// Unregisters and re-registers the control from the ocx folder under the startup path,
        /// waiting only for the unregister step. The new host is built without the
        /// HostConfiguration used in InitNancy.
        /// </summary>
        private void reregister_Click(object sender, EventArgs e)
        {
            nancyHost.Stop();
			string exePath = Application.StartupPath;
			if (string.IsNullOrEmpty(exePath))
			{
				exePath=Directory.GetCurrentDirectory();
			}
			else
			{
				exePath=exePath + "\\";
			}
            notifyIcon.BalloonTipText = "签章组件修复中...";
            notifyIcon.ShowBalloonTip(1000);
            System.Diagnostics.Process.Start("regsvr32", " /u /s  \"" + exePath + "ocx\\HWFOURPostil.ocx\" ").WaitForExit();
            System.Diagnostics.Process.Start("regsvr32", " /s  \"" + exePath + "ocx\\HWFOURPostil.ocx\" ");

            nancyHost = new NancyHost(uriList.ToArray());
            nancyHost.Start();
        }

        private void update_Click(object sender, EventArgs e)
        {
            AutoUpdater.Start(ConfigurationManager.AppSettings["UpdateServerUrl"]);//自动更新
        }

		/// <summary>
		/// A user close only hides the window to the tray; other reasons, such as Application.Exit
		/// or Windows shutdown, close normally.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            notifyIcon.Visible = true;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

		private void button_start_ws_Click(object sender, EventArgs e)
		{

		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			Application.Exit();
		}

		private void button_start_http_Click(object sender, EventArgs e)
		{
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Checks card presence and certificate state, verifies the password and logs in; on error
		/// -140 it re-queries the auth service. A successful login forces a fresh expiry check. The
		/// seal count is read last and the session is logged out.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			String readyState = axHWPostil.GetValue("GET_KEY_READYSTATE");

			// Convert.ToInt32 turns a null result into 0 and throws on non-numeric text.
			if (Convert.ToInt32(readyState) == -200)
			{
				MessageBox.Show("没有插入智能卡!", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			if (Convert.ToInt32(readyState) == -12)
			{

                getUkeyInfo();
                //证书有效性已经过期
                MessageBox.Show("数字证书已过期请进行更新！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
            getUkeyInfo();
            String password = textBox_keypwd.Text;
			if (string.IsNullOrEmpty(password))
			{
				textBox_keypwd.Focus();
				MessageBox.Show("请输入Ukey密码！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			String checkRet = axHWPostil.GetValue("GET_CERTLOGIN_CHECK:" + password);
			if (Convert.ToInt32(checkRet) == -201)
			{
				textBox_keypwd.Focus();
				MessageBox.Show("Ukey密码错误！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			if (Convert.ToInt32(checkRet) != 0)
			{
				textBox_keypwd.Focus();
				MessageBox.Show("证书过期或其他类错误！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			var setLoginRet = axHWPostil.SetValue("SET_CERT_LOGIN", password);
            log.Info("setLoginRet={}", setLoginRet);

			if (setLoginRet != 1)
			{
				label_login.ForeColor = Color.Red;
                var errMsg = SealService.getErrorMsg(setLoginRet);
                label_login.Text = "失败，" + errMsg;
				label_login.ForeColor = Color.Red;
				if (setLoginRet == -140)
				{
					String cardKeyId = getHwpostil().GetValue("GET_KEY_SERIALNUMBER");

					String certSN = getHwpostil().GetSerialNumber();

					if (string.IsNullOrEmpty(certSN) || string.IsNullOrEmpty(cardKeyId))
					{
						MessageBox.Show("未检测到Ukey！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						return;
					}
					String licKeyId = axLicRegClient1.GetCardID();

					var certData = getHwpostil().CurrSubjectName;
					doAuthCheck(licKeyId, cardKeyId, certSN, certData);
				}

			}
			else
			{
				var loginRet = axHWPostil.Login("测试用户", 1, 65535, "", null);
                log.Info("loginRet={}", loginRet);
                if (loginRet != 0)
				{
					//登录失败
					var errMsg = SealService.getErrorMsg(loginRet);
					label_login.Text ="失败，"+errMsg;
					label_login.ForeColor = Color.Red;
					if (loginRet == -140)
					{
						String cardKeyId = getHwpostil().GetValue("GET_KEY_SERIALNUMBER");

						String certSN = getHwpostil().GetSerialNumber();

						if (string.IsNullOrEmpty(certSN) || string.IsNullOrEmpty(cardKeyId))
						{
							MessageBox.Show("未检测到Ukey！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							return;
						}
                        String licKeyId = axLicRegClient1.GetCardID();

                        var certData = getHwpostil().CurrSubjectName;
                        doAuthCheck(licKeyId, cardKeyId, certSN, certData);
                    }
				}
				else
				{
                    // Reset so that checkExpire below queries the server again; the following
                    // condition is therefore always true.
                    hasCheck = false;
                    if (!hasCheck)
					{
                        string licKeyId = axLicRegClient1.GetCardID();
                        checkExpire(licKeyId);
					}
				
					label_login.ForeColor = Color.Green;
					// Values of 0 or less, including the initial -1000, show only the plain text.
					if (expireDay > 0)
					{
                        label_login.Text = "授权正常"+expireDay+"天后过期";
                    }
					else
					{
                        label_login.Text = "授权正常";
                    }
				}
			}
			String sealStr = axHWPostil.GetValue("GET_KEY_SEALIDLIST");
			// Values under 6 characters count as no seals. Otherwise the count is the number of
			// separators plus one, so "A>><<B" gives 2.
			if ( string.IsNullOrEmpty(sealStr)|| sealStr.Length < 6)
			{
				label_seal.ForeColor = Color.Red;
				label_seal.Text = "UKey中无印章";
			}
			else
			{
				string[] seals = Regex.Split(sealStr, ">><<");
				label_seal.ForeColor = Color.Green;
				label_seal.Text = seals.Length + "个印章";
			}
			axHWPostil.Logout();
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{

		}

		private void button2_Click(object sender, EventArgs e)
		{
            string exePath = Application.StartupPath;
            if (string.IsNullOrEmpty(exePath))
            {
                exePath = Directory.GetCurrentDirectory();
            }
            else
            {
                exePath = exePath + "\\";
            }
            try
            {
                // Opens the page in the default browser through the local https endpoint, so it
                // works only while Nancy is running on httpsPort.
                System.Diagnostics.Process.Start("https://localhost:" + httpsPort + "/seal/index.html?fileUrl="+ exePath + "test.pdf&savePath=D:\\test33.pdf");
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                if (win32Exception.ErrorCode == -2147467259)
                    MessageBox.Show(win32Exception.Message);
            }
            catch (System.Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
		}

		private void button3_Click(object sender, EventArgs e)
		{
            MessageBox.Show(getHwpostil().CurrSubjectName+":::"+getHwpostil().CurrCertDN);
            string certData = getHwpostil().GetValue("GET_CURRENT_CERT");
            doAuthCheck("YOUR_CARD_ID", "YOUR_KEY_NO", "YOUR_CERT_SN", certData);
        }

		/// <summary>
		/// The cached download code is reused only while the same key is inserted; otherwise the
		/// auth service is queried first.
		/// </summary>
		private void btn_auth_Click(object sender, EventArgs e)
		{
            var certPubKeyKeyId = getHwpostil().GetValue("GET_KEY_SERIALNUMBER");
			if (string.IsNullOrEmpty(downUrl) || !certPubKeyKeyId.Equals(keyId))
			{
                if (string.IsNullOrEmpty(certPubKeyKeyId))
                {
                    if (Convert.ToInt32(axHWPostil.GetValue("GET_KEY_READYSTATE")) == -200)
                    {
                        MessageBox.Show("没有插入智能卡!", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    MessageBox.Show("请检查智能卡中证书是否正常", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                String certSN = getHwpostil().GetSerialNumber();
				
				if (string.IsNullOrEmpty(certSN) || string.IsNullOrEmpty(certPubKeyKeyId))
				{
					MessageBox.Show("未检测到Ukey！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
                setLicRegDriver();
                String cardId = axLicRegClient1.GetCardID();
                var certData = getHwpostil().CurrSubjectName;
                doAuthCheck(cardId, certPubKeyKeyId, certSN, certData);
            }
			if (string.IsNullOrEmpty(downUrl))
			{
				MessageBox.Show("无在线延期授权数据，无需进行授权！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			ukeyAuth(downCode);
		}

		private void axLicRegClient1_MonitorError(object sender, _DLicRegClientEvents_MonitorErrorEvent e)
		{
			MessageBox.Show("授权写入失败:" + e.strErrMsg, "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Error);

		}

		private void axLicRegClient1_LicUpdated(object sender, _DLicRegClientEvents_LicUpdatedEvent e)
		{
			MessageBox.Show("授权更新成功！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void axLicRegClient1_LicAdded(object sender, _DLicRegClientEvents_LicAddedEvent e)
		{
			MessageBox.Show("授权添加成功！", "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

		}

		/// <summary>
		/// signGrants is static and Dictionary.Add throws on an existing key, so a second click in
		/// the same process fails at the first Add. The loop sleeps on the UI thread, up to 10000 ×
		/// 100 ms, and ends early once both grants fail checkGrant.
		/// </summary>
		private void button4_Click(object sender, EventArgs e)
		{
            JObject param = new JObject();
            param.Add("test1", "测试1");
            param.Add("test2", "测试2");
            param.Add("test3", 123456789L);
			SignGrantEntity item = new SignGrantEntity();
            item.overTime = Util.getNowTimeStamp();
			item.overTime += 20000;
            signGrants.Add("mytest1",item);
			SignGrantEntity item2 = new SignGrantEntity();
            item2.remainder = 100;
            signGrants.Add("mytest2", item2);
			for (int i = 0; i < 10000; i++)
			{
				var entity1 = signGrants["mytest1"];
                log.Info("测试授权日期:{}", entity1.checkGrant());
				var entity2 = signGrants["mytest2"];
                if (entity2.checkGrant())
				{
					entity2.remainder--;
					signGrants["mytest2"] = entity2;
					log.Info("测试授权次数:{} -- 次数{}", entity2.checkGrant(), entity2.remainder);
				}
                if (!entity1.checkGrant() && !entity2.checkGrant())
				{
					break;
				}
				try
				{
					Thread.Sleep(100);
                }
				catch (Exception e1)
				{
					log.Info(e1.Message);
				}
			}
            log.Info("测试授权结束");
            DateTime resultRet = DateTime.ParseExact("2023-10-31 20:42:39", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            MessageBox.Show(resultRet.ToString());
        }
    }
    }
