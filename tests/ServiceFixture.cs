using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using sealClient;
using Xunit;

namespace sealClient.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does, on its own UI thread, with the auth stand-in beside it.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string KeyDir = Path.Combine(Dir, "ukey");
        public const string Http = "http://localhost:23480";

        private Process authServer;
        public Thread UiThread;
        public MainForm Form;
        public NotifyIcon Tray;

        public ServiceFixture()
        {
            StartAuthServer();
            Start();
        }

        public void Start()
        {
            // This runs the program's entry point in the same process, so UseKey's environment
            // variable is visible to the service. WinForms needs an STA thread.
            UiThread = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            // The service counts as up once /active answers "true". WaitFor allows about 30
            // seconds.
            WaitFor(() => Get("/active") == "true");
            Form = Application.OpenForms.OfType<MainForm>().Single();
            // notifyIcon is a private field, so it is read by reflection.
            Tray = (NotifyIcon)typeof(MainForm).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            // Mono's NotifyIcon finalizer reaches for the X display after the UI thread has ended.
            GC.SuppressFinalize(Tray);
        }

        public void StartAuthServer()
        {
            authServer = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Dir, "auth_server.py") + "\"") { UseShellExecute = false });
            // A successful TCP connect on 23490 means the auth server is listening. A refused
            // connect throws, and WaitFor treats that as not ready.
            WaitFor(() => { using (new TcpClient("127.0.0.1", 23490)) { return true; } });
        }

        public void StopAuthServer()
        {
            // Waiting for the exit means the auth server has stopped before the caller goes on.
            authServer.Kill();
            authServer.WaitForExit();
        }

        public void Dispose()
        {
            // The host is stopped on the UI thread before the message loop ends.
            Form.Invoke(new MethodInvoker(() => MainForm.nancyHost.Stop()));
            Form.BeginInvoke(new MethodInvoker(Application.Exit));
            UiThread.Join(20000);
            StopAuthServer();
        }

        private static void WaitFor(Func<bool> ready)
        {
            // The check runs at most 150 times at 200 ms each, about 30 seconds. Any exception
            // from ready counts as not ready yet.
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    if (ready())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException();
        }

        public static string Get(string path)
        {
            // UTF-8 lets the Chinese texts in replies survive the round trip.
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(Http + path);
            }
        }

        public static JObject Post(string path, object body)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The body is sent as JSON, and @params serializes as "params".
                return JObject.Parse(client.UploadString(Http + path, JToken.FromObject(body).ToString()));
            }
        }

        /// <summary>Loads a file of tests/data (or the program's own test.pdf) under fileId.</summary>
        public static JObject Load(string fileId, string file)
        {
            // A file in the data folder wins over one of the same name in the base directory.
            string path = File.Exists(Path.Combine(Dir, "data", file)) ? Path.Combine(Dir, "data", file) : Path.Combine(Dir, file);
            return Post("/seal/file/loadFile", new { fileId = fileId, filePath = path });
        }

        public static void UseKey(bool inserted)
        {
            // Passing null removes UKEY_DIR, which the service treats as no key inserted.
            Environment.SetEnvironmentVariable("UKEY_DIR", inserted ? KeyDir : null);
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}

namespace sealClient.Tests
{
    /// <summary>A small HTTP server of the tests' own on localhost:23491 that keeps what it was sent.</summary>
    public class OwnServer : IDisposable
    {
        public const string Url = "http://localhost:23491";
        private readonly HttpListener listener = new HttpListener();
        public string LastBody;

        public OwnServer()
        {
            // The * prefix accepts any host name on port 23491.
            listener.Prefixes.Add("http://*:23491/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Close makes GetContext throw, and that ends the thread.
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Code page 28591 maps each byte to one char, so the body is kept without
                    // UTF-8 decoding. LastBody stays null until the first request arrives.
                    LastBody = new StreamReader(context.Request.InputStream, Encoding.GetEncoding(28591)).ReadToEnd();
                    bool fail = context.Request.Url.AbsolutePath == "/fail";
                    byte[] reply = Encoding.UTF8.GetBytes(fail ? "{\"code\": 4501, \"msg\": \"bad\"}" : "{\"token\": \"T1\", \"result\": true}");
                    // /fail answers 500 with a code/msg body. Every other path answers 200 with
                    // token T1.
                    context.Response.StatusCode = fail ? 500 : 200;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
