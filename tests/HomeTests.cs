using Newtonsoft.Json.Linq;
using Xunit;

namespace sealClient.Tests
{
    /// <summary>
    /// This collection shares one running service with the other test classes, and xUnit runs tests
    /// in one collection one at a time, so the process-wide key setting and the auth server state
    /// do not race.
    /// </summary>
    [Collection("service")]
    public class HomeTests
    {
        private readonly ServiceFixture fixture;

        public HomeTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void HttpPostKeepsTheTokenAndReportsFailures()
        {
            using (OwnServer server = new OwnServer())
            {
                // The service must refuse this URL without forwarding anything. LastBody stays
                // null only if the listener never received a request.
                JObject refused = ServiceFixture.Post("/seal/httpPost", new { url = "http://127.0.0.1:23491/ok", @params = new { a = 1 } });
                Assert.NotEqual(0, (int)refused["code"]);
                Assert.Null(server.LastBody);

                JObject first = ServiceFixture.Post("/seal/httpPost", new { url = OwnServer.Url + "/ok", @params = new { token = "no", a = 1 } });
                Assert.Equal(0, (int)first["code"]);
                Assert.Equal("T1", (string)first["data"]["token"]);

                // The caller sends token "no" again, but the body that arrives must carry T1. The
                // token from the earlier reply replaces the caller's own.
                ServiceFixture.Post("/seal/httpPost", new { url = OwnServer.Url + "/ok", @params = new { token = "no" } });
                Assert.Equal("T1", (string)JObject.Parse(server.LastBody)["token"]);

                // /fail answers 500 with its own code and msg, and both must reach the caller
                // unchanged.
                JObject failed = ServiceFixture.Post("/seal/httpPost", new { url = OwnServer.Url + "/fail", @params = new { a = 1 } });
                Assert.Equal(4501, (int)failed["code"]);
                Assert.Equal("bad", (string)failed["msg"]);
            }
        }

        [Fact]
        public void CallMethodHandsBackTheAuthReplyAndFailsWithoutOne()
        {
            JObject reply = ServiceFixture.Post("/seal/auth/callMethod", new { method = "/auth/queryAuth", @params = new { keyId = "K1" } });
            Assert.Equal(0, (int)reply["code"]);
            Assert.Equal("/auth/queryAuth", (string)reply["data"]["method"]);
            Assert.Equal("K1", (string)reply["data"]["params"]["keyId"]);

            // The finally block restarts the auth server because later tests in the collection
            // share it.
            fixture.StopAuthServer();
            try
            {
                JObject failed = ServiceFixture.Post("/seal/auth/callMethod", new { method = "/auth/queryAuth", @params = new { keyId = "K1" } });
                Assert.NotEqual(0, (int)failed["code"]);
                Assert.Contains("/auth/queryAuth", (string)failed["msg"]);
            }
            finally
            {
                fixture.StartAuthServer();
            }
        }
    }
}
