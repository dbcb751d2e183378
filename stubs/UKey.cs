// Stand-in for the USB key (UKey) behind the signing control and the licence client: the key is the
// folder named by the environment variable UKEY_DIR (key.json and key.pfx), read again at each call.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace AxHWFOUPOSTILLib
{
    internal class UKey
    {
        public string Dir;
        public JObject Info;
        public X509Certificate2 Cert;

        /// <summary>The key that is in, or null when UKEY_DIR is unset or holds no key.</summary>
        public static UKey Read()
        {
            string dir = Environment.GetEnvironmentVariable("UKEY_DIR");
            if (string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir, "key.json")))
            {
                return null;
            }
            JObject info = JObject.Parse(File.ReadAllText(Path.Combine(dir, "key.json")));
            X509Certificate2 cert = new X509Certificate2(Path.Combine(dir, "key.pfx"), (string)info["password"], X509KeyStorageFlags.Exportable);
            return new UKey { Dir = dir, Info = info, Cert = cert };
        }

        public bool Expired
        {
            get { return Cert.NotAfter < DateTime.Now; }
        }

        public JObject Seal(string id)
        {
            return ((JArray)Info["seals"]).OfType<JObject>().FirstOrDefault(s => (string)s["id"] == id);
        }

        public string SealImage(string id)
        {
            JObject seal = Seal(id);
            return seal == null ? "" : Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Dir, (string)seal["image"])));
        }
    }
}
