using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace sealClient.Tests
{
    [Collection("service")]
    public class HostTests
    {
        private readonly ServiceFixture fixture;

        public HostTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void HomeAnswersHelloWorldAndActive()
        {
            Assert.Equal("Hello World", ServiceFixture.Get("/"));
            Assert.Equal("true", ServiceFixture.Get("/active"));
        }

        [Fact]
        public void RoutesJoinModulePathIgnoreCaseRunAfterItemsAndServeWebapp()
        {
            ServiceFixture.UseKey(true);
            using (WebClient client = new WebClient())
            {
                // The mixed-case path checks that routes ignore case. The module prefix and the
                // route must join to /seal/seal/checkukey.
                Assert.Contains("UK0000000001", client.DownloadString(ServiceFixture.Http + "/SEAL/Seal/checkukey"));
                Assert.Equal("https://staging.portal.example", client.ResponseHeaders["Access-Control-Allow-Origin"]);
                Assert.Contains("/seal/file/loadFile", client.DownloadString(ServiceFixture.Http + "/seal/index.html"));
            }
            WebException missing = Assert.Throws<WebException>(() => ServiceFixture.Get("/seal/seal/nothing"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            // An encoded parent-directory path must not serve files that sit beside the
            // executable.
            Assert.Throws<WebException>(() => ServiceFixture.Get("/%2e%2e/sealClient.exe.config"));
        }

        [Fact]
        public void TrayMenuStopsStartsAndExits()
        {
            MainForm form = fixture.Form;
            Menu.MenuItemCollection items = fixture.Tray.ContextMenu.MenuItems;
            MenuItem stop = items.Cast<MenuItem>().Single(m => m.Text == "停止");
            MenuItem start = items.Cast<MenuItem>().Single(m => m.Text == "启动");
            MenuItem exit = items.Cast<MenuItem>().Single(m => m.Text == "退出");

            // Menu clicks have to run on the form's UI thread, so they go through Invoke.
            form.Invoke(new MethodInvoker(stop.PerformClick));
            Assert.Throws<WebException>(() => ServiceFixture.Get("/active"));
            form.Invoke(new MethodInvoker(start.PerformClick));
            Assert.Equal("true", ServiceFixture.Get("/active"));

            // Exit ends the message loop, so Invoke could wait on a thread that never answers.
            // BeginInvoke returns at once and the thread is joined instead.
            form.BeginInvoke(new MethodInvoker(exit.PerformClick));
            Assert.True(fixture.UiThread.Join(20000));
            Assert.Throws<WebException>(() => ServiceFixture.Get("/active"));
            // The service is started again for the tests that follow in the collection.
            fixture.Start();
        }
    }
}
