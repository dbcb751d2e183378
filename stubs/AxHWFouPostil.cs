// Stand-in for the document-signing ActiveX control (AxHWFOUPOSTILLib.AxHWFouPostil), a renderer and
// a device: it reads the loaded PDF's own objects, keeps seal records appended to the file as
// "%SEALNOTE {json}" lines, renders blank page images, and answers for the key of UKey.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AxHWFOUPOSTILLib
{
    /// <summary>
    /// This stub derives from Control and hosts no ActiveX control, whereas a wrapper generated for
    /// an ActiveX control derives from AxHost.
    /// </summary>
    public class AxHWFouPostil : Control, ISupportInitialize
    {
        private const string NoteMark = "%SEALNOTE ";
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private byte[] document;
        private bool isImage;
        private Size imageSize;
        private readonly List<JObject> notes = new List<JObject>();

        public int ShowErrMsgMode { get; set; }

        public void BeginInit() { }

        public void EndInit() { }

        // ---- document ----

        /// <summary>1 when loaded; -1 when the file is missing, -2 when it is no PDF or image.</summary>
        public int LoadFile(string path)
        {
            CloseDoc(0);
            if (!File.Exists(path))
            {
                return -1;
            }
            byte[] data = File.ReadAllBytes(path);
            try
            {
                using (Image image = Image.FromStream(new MemoryStream(data)))
                {
                    imageSize = image.Size;
                }
                isImage = true;
                document = data;
                return 1;
            }
            catch (ArgumentException)
            {
            }
            string text = Latin1.GetString(data);
            if (!text.StartsWith("%PDF"))
            {
                return -2;
            }
            int mark = text.IndexOf("\n" + NoteMark, StringComparison.Ordinal);
            document = mark < 0 ? data : data.Take(mark + 1).ToArray();
            if (mark >= 0)
            {
                foreach (string line in text.Substring(mark + 1).Split('\n').Where(l => l.StartsWith(NoteMark)))
                {
                    notes.Add(JObject.Parse(Encoding.UTF8.GetString(Latin1.GetBytes(line.Substring(NoteMark.Length)))));
                }
            }
            return 1;
        }

        public int CloseDoc(int flag)
        {
            document = null;
            isImage = false;
            notes.Clear();
            return 1;
        }

        public int PageCount
        {
            get { return document == null ? 0 : isImage ? 1 : Pages().Count; }
        }

        public int GetPageWidth(int page)
        {
            return (int)PageBox(page)[0];
        }

        public int GetPageHeight(int page)
        {
            return (int)PageBox(page)[1];
        }

        /// <summary>
        /// Writes the document with its seal records to path; type "png-N", "jpg-N" or "bmp-N" writes a
        /// blank image of page N at size / 10 dots per inch instead.
        /// </summary>
        public int SaveTo(string path, string type, int size)
        {
            if (document == null || string.IsNullOrEmpty(path))
            {
                return -1;
            }
            Match image = Regex.Match(type, "^(png|jpg|bmp)-(\\d+)$");
            if (!image.Success)
            {
                StringBuilder records = new StringBuilder();
                foreach (JObject note in notes)
                {
                    records.Append(NoteMark).Append(note.ToString(Formatting.None)).Append('\n');
                }
                File.WriteAllBytes(path, document.Concat(Encoding.UTF8.GetBytes(records.ToString())).ToArray());
                return 1;
            }
            int page = int.Parse(image.Groups[2].Value);
            if (page < 0 || page >= PageCount)
            {
                return -101;
            }
            double[] box = PageBox(page);
            using (Bitmap bitmap = new Bitmap(Math.Max(1, (int)(box[0] * size / 720)), Math.Max(1, (int)(box[1] * size / 720))))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                }
                ImageFormat format = image.Groups[1].Value == "png" ? ImageFormat.Png : image.Groups[1].Value == "jpg" ? ImageFormat.Jpeg : ImageFormat.Bmp;
                bitmap.Save(path, format);
            }
            return 1;
        }

        public string GetFileBase64(string path, int flag)
        {
            return File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : "";
        }

        /// <summary>A save dialog; the chosen path, or "" when cancelled.</summary>
        public string ShowDialog(int type, string fileName, string title, string filter)
        {
            if (InvokeRequired)
            {
                return (string)Invoke(new Func<string>(() => ShowDialog(type, fileName, title, filter)));
            }
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = fileName;
                dialog.Title = title;
                dialog.Filter = filter.TrimEnd('|');
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }

        /// <summary>The seal records as a JSON array, starting with "X-" when one no longer holds.</summary>
        public string VerifyNotes(string user, string password, int flag)
        {
            if (notes.Count == 0)
            {
                return "";
            }
            string digest = Digest();
            JArray result = new JArray();
            bool allValid = true;
            foreach (JObject note in notes)
            {
                bool valid = (string)note["digest"] == digest;
                if (valid && note["sign"] != null)
                {
                    X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String((string)note["cert"]));
                    valid = cert.GetRSAPublicKey().VerifyData(document, Convert.FromBase64String((string)note["sign"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
                allValid &= valid;
                result.Add(new JObject { { "signer", note["signer"] }, { "page", note["page"] }, { "left", note["left"] }, { "top", note["top"] }, { "valid", valid } });
            }
            return (allValid ? "" : "X-") + result.ToString(Formatting.None);
        }

        /// <summary>
        /// Places a seal image on a page: 0, or -100 without a document, -101 for a page the document
        /// lacks, -102 when the image is not base64. Signed by the key's certificate when a key is in.
        /// </summary>
        public int AddSealNote(string user, int page, double left, double top, string sealBase64)
        {
            if (document == null)
            {
                return -100;
            }
            if (page < 0 || page >= PageCount)
            {
                return -101;
            }
            try
            {
                Convert.FromBase64String(sealBase64 ?? "");
            }
            catch (FormatException)
            {
                return -102;
            }
            UKey key = UKey.Read();
            JObject note = new JObject { { "page", page }, { "left", left }, { "top", top }, { "digest", Digest() }, { "image", sealBase64 } };
            note["signer"] = !string.IsNullOrEmpty(user) ? user : key == null ? "" : key.Cert.Subject;
            if (key != null && !key.Expired)
            {
                note["cert"] = Convert.ToBase64String(key.Cert.RawData);
                note["sign"] = Convert.ToBase64String(key.Cert.GetRSAPrivateKey().SignData(document, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
            notes.Add(note);
            return 0;
        }

        /// <summary>Puts in a signature of the document made elsewhere: 0, -100 without a document, -103 for a bad certificate.</summary>
        public int AddSignNote(string certBase64, string signBase64)
        {
            if (document == null)
            {
                return -100;
            }
            X509Certificate2 cert;
            try
            {
                cert = new X509Certificate2(Convert.FromBase64String(certBase64));
                Convert.FromBase64String(signBase64);
            }
            catch (Exception)
            {
                return -103;
            }
            notes.Add(new JObject { { "page", 0 }, { "left", 0 }, { "top", 0 }, { "digest", Digest() }, { "signer", cert.Subject }, { "cert", certBase64 }, { "sign", signBase64 } });
            return 0;
        }

        /// <summary>Removes every seal; the number removed.</summary>
        public int DeleteAllNotes()
        {
            int count = notes.Count;
            notes.Clear();
            return count;
        }

        // ---- key ----

        public string GetValue(string name)
        {
            if (name == "SAVE_OUTLINELIST_TO_XML")
            {
                return OutlineXml();
            }
            UKey key = UKey.Read();
            if (name == "GET_KEY_READYSTATE")
            {
                return key == null ? "-200" : key.Expired ? "-12" : "0";
            }
            if (key == null)
            {
                return name.StartsWith("GET_CERTLOGIN_CHECK:") ? "-200" : "";
            }
            string argument = name.Substring(name.IndexOf(':') + 1);
            if (name.StartsWith("GET_CERTLOGIN_CHECK:"))
            {
                return argument == (string)key.Info["password"] ? "0" : "-201";
            }
            if (name.StartsWith("GET_KEY_SEALNAME:") || name.StartsWith("GET_KEY_SEALTYPE:"))
            {
                JObject seal = key.Seal(argument);
                return seal == null ? "" : (string)seal[name.StartsWith("GET_KEY_SEALNAME:") ? "name" : "type"];
            }
            if (name.StartsWith("GET_KEY_SEALIMAGE:"))
            {
                return key.SealImage(argument);
            }
            switch (name)
            {
                case "GET_KEY_SERIALNUMBER": return (string)key.Info["keySerial"];
                case "GET_KEY_SEALIDLIST": return string.Concat(key.Info["seals"].Select(s => "<<" + (string)s["id"] + ">>"));
                case "GET_CURRENT_CERT": return Convert.ToBase64String(key.Cert.RawData);
                default: return "";
            }
        }

        public int SetValue(string name, string value)
        {
            if (name != "SET_CERT_LOGIN")
            {
                return 0;
            }
            UKey key = UKey.Read();
            return key == null ? -200 : value == (string)key.Info["password"] ? 1 : -201;
        }

        /// <summary>The licence check: -200 without a key, else -140, since no licence is on any key.</summary>
        public int Login(string user, int type, int rights, string password, object data)
        {
            return UKey.Read() == null ? -200 : -140;
        }

        public int Logout()
        {
            return 0;
        }

        public string GetSerialNumber()
        {
            UKey key = UKey.Read();
            return key == null ? "" : key.Cert.SerialNumber;
        }

        public string CurrSubjectName
        {
            get
            {
                UKey key = UKey.Read();
                return key == null ? "" : key.Cert.GetNameInfo(X509NameType.SimpleName, false);
            }
        }

        public string CurrCertDN
        {
            get
            {
                UKey key = UKey.Read();
                return key == null ? "" : key.Cert.Subject;
            }
        }

        public string SignData(string data)
        {
            UKey key = UKey.Read();
            return key == null ? "" : Convert.ToBase64String(key.Cert.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(data ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>0 when sign is the key's signature of data, -1 when not, -200 without a key.</summary>
        public int VerifyData(string data, string sign)
        {
            UKey key = UKey.Read();
            if (key == null)
            {
                return -200;
            }
            try
            {
                return key.Cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(data ?? ""), Convert.FromBase64String(sign ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) ? 0 : -1;
            }
            catch (FormatException)
            {
                return -1;
            }
        }

        // ---- the PDF's own objects ----

        private string Digest()
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(document));
            }
        }

        private Dictionary<int, string> Objects()
        {
            Dictionary<int, string> objects = new Dictionary<int, string>();
            foreach (Match m in Regex.Matches(Latin1.GetString(document), "(\\d+)\\s+\\d+\\s+obj\\b(.*?)\\bendobj", RegexOptions.Singleline))
            {
                objects[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value;
            }
            return objects;
        }

        private List<int> Pages()
        {
            return Objects().Where(o => Regex.IsMatch(o.Value, "/Type\\s*/Page(?![A-Za-z])")).Select(o => o.Key).ToList();
        }

        private double[] PageBox(int page)
        {
            if (document == null || page < 0 || page >= PageCount)
            {
                return new double[] { 0, 0 };
            }
            if (isImage)
            {
                return new double[] { imageSize.Width, imageSize.Height };
            }
            string pattern = "/MediaBox\\s*\\[\\s*([-\\d.]+)\\s+([-\\d.]+)\\s+([-\\d.]+)\\s+([-\\d.]+)";
            Match box = Regex.Match(Objects()[Pages()[page]], pattern);
            if (!box.Success)
            {
                box = Regex.Match(Latin1.GetString(document), pattern);
            }
            if (!box.Success)
            {
                return new double[] { 612, 792 };
            }
            Func<int, double> at = i => double.Parse(box.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
            return new double[] { at(3) - at(1), at(4) - at(2) };
        }

        private static int Ref(string body, string key)
        {
            Match m = Regex.Match(body, "/" + key + "\\s+(\\d+)\\s+\\d+\\s+R");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        private string OutlineXml()
        {
            if (document == null || isImage)
            {
                return "";
            }
            Dictionary<int, string> objects = Objects();
            string catalog = objects.Values.FirstOrDefault(b => Regex.IsMatch(b, "/Type\\s*/Catalog"));
            int root = catalog == null ? 0 : Ref(catalog, "Outlines");
            if (root == 0 || !objects.ContainsKey(root))
            {
                return "";
            }
            StringBuilder xml = new StringBuilder("<outlinelist>");
            AppendOutlines(objects, Pages(), Ref(objects[root], "First"), 1, xml);
            return xml.Append("</outlinelist>").ToString();
        }

        private static void AppendOutlines(Dictionary<int, string> objects, List<int> pages, int id, int level, StringBuilder xml)
        {
            while (id != 0 && objects.ContainsKey(id))
            {
                string body = objects[id];
                Match dest = Regex.Match(body, "\\[\\s*(\\d+)\\s+\\d+\\s+R\\s*/XYZ\\s+([-\\d.]+|null)\\s+([-\\d.]+|null)");
                string left = dest.Success && dest.Groups[2].Value != "null" ? ((int)double.Parse(dest.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)).ToString() : "0";
                string top = dest.Success && dest.Groups[3].Value != "null" ? ((int)double.Parse(dest.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture)).ToString() : "0";
                int page = dest.Success ? pages.IndexOf(int.Parse(dest.Groups[1].Value)) : 0;
                xml.Append("<outlineinf name=\"" + Title(body) + "\" id=\"" + id + "\" level=\"" + level + "\" pos=\"" + page + " " + left + " " + top + "\"/>");
                AppendOutlines(objects, pages, Ref(body, "First"), level + 1, xml);
                id = Ref(body, "Next");
            }
        }

        /// <summary>The /Title string: literal or hex, UTF-16 when it starts with a byte order mark.</summary>
        private static string Title(string body)
        {
            Match m = Regex.Match(body, "/Title\\s*(?:\\(((?:\\\\.|[^\\\\)])*)\\)|<([0-9A-Fa-f\\s]*)>)", RegexOptions.Singleline);
            if (!m.Success)
            {
                return "";
            }
            List<byte> bytes = new List<byte>();
            if (m.Groups[2].Success)
            {
                string hex = Regex.Replace(m.Groups[2].Value, "\\s", "");
                for (int i = 0; i + 1 < hex.Length; i += 2)
                {
                    bytes.Add(Convert.ToByte(hex.Substring(i, 2), 16));
                }
            }
            else
            {
                string literal = m.Groups[1].Value;
                for (int i = 0; i < literal.Length; i++)
                {
                    char c = literal[i];
                    if (c == '\\' && i + 1 < literal.Length)
                    {
                        c = literal[++i];
                        int escape = "nrtbf".IndexOf(c);
                        c = escape >= 0 ? "\n\r\t\b\f"[escape] : c;
                    }
                    bytes.Add((byte)c);
                }
            }
            byte[] data = bytes.ToArray();
            return data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF
                ? Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2)
                : Latin1.GetString(data);
        }
    }
}
