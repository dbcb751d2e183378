using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace sealClient.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so these tests never use the shared
    /// service at the same time.
    /// </summary>
    [Collection("service")]
    public class FileTests
    {
        [Fact]
        public void LoadFileCountsPagesAndReloads()
        {
            JObject loaded = ServiceFixture.Load("f1", "outline.pdf");
            Assert.Equal(0, (int)loaded["code"]);
            Assert.Equal(3, (int)loaded["data"]["pageCount"]);
            Assert.True((bool)ServiceFixture.Post("/seal/file/reLoadFile", new { fileId = "f1" })["data"]);
            // A fileId that was never loaded gives false in data rather than a non-zero code.
            Assert.False((bool)ServiceFixture.Post("/seal/file/reLoadFile", new { fileId = "never-loaded" })["data"]);

            string wordId = Guid.NewGuid().ToString("N");
            // The upper-case extension checks that the save path uses the lower-case ".docx". The
            // file is a PDF under a Word name, and reloading it still succeeds.
            string word = Path.Combine(Path.GetTempPath(), wordId + ".DOCX");
            File.Copy(Path.Combine(ServiceFixture.Dir, "data", "outline.pdf"), word);
            Assert.EndsWith(wordId + ".docx", (string)ServiceFixture.Post("/seal/file/loadFile", new { fileId = wordId, filePath = word })["data"]["savePath"]);
            Assert.True((bool)ServiceFixture.Post("/seal/file/reLoadFile", new { fileId = wordId })["data"]);
        }

        [Fact]
        public void LoadFileRefusesAMissingFileAndAFileIdOutsideTemp()
        {
            Assert.NotEqual(0, (int)ServiceFixture.Load("f2", "missing.pdf")["code"]);
            // A fileId that climbs out of the temp folder must be refused with this message.
            JObject escaped = ServiceFixture.Load("../../escaped", "outline.pdf");
            Assert.Equal("参数：fileId 不合法！", (string)escaped["msg"]);
        }

        [Fact]
        public void PageImageIsMadeForAPageAndRefusedPastTheLast()
        {
            ServiceFixture.Load("img", "test.pdf");
            JObject image = ServiceFixture.Post("/seal/image/getPageImage", new { fileId = "img", pageNumber = 1, pageZoom = 1, imageType = "png" });
            Assert.True(File.Exists((string)image["data"]["pageUrl"]));
            // Page 1 of test.pdf is rendered but page 2 is refused, so the last page is page 1.
            JObject past = ServiceFixture.Post("/seal/image/getPageImage", new { fileId = "img", pageNumber = 2, pageZoom = 1, imageType = "png" });
            Assert.Equal("参数：pageNumber超出范围！", (string)past["msg"]);
        }

        [Fact]
        public void OutlineListBuildsTheBookmarkTree()
        {
            ServiceFixture.Load("outline", "outline.pdf");
            JArray list = (JArray)ServiceFixture.Post("/seal/outline/getOutlineList", new { fileId = "outline" })["data"];
            Func<string, JToken> item = name => list.Single(i => (string)i["name"] == name);
            Assert.Equal(6, list.Count);
            Assert.Equal("root", (string)item("第一章")["pId"]);
            Assert.Equal(item("第一章")["id"], item("1.1 Scope")["pId"]);
            Assert.Equal(item("1.1 Scope")["id"], item("1.1.1 Terms & Names")["pId"]);
            Assert.Equal(item("第一章")["id"], item("1.2 Rules")["pId"]);
            Assert.Equal(item("第一章")["id"], item("1.3 Notes")["pId"]);
            Assert.Equal("root", (string)item("Chapter 2")["pId"]);
            // These are the page and position that the nested bookmark points to.
            Assert.Equal(new[] { 1, 90, 400 }, new[] { (int)item("1.1.1 Terms & Names")["pageNumber"], (int)item("1.1.1 Terms & Names")["left"], (int)item("1.1.1 Terms & Names")["top"] });

            ServiceFixture.Load("names", "names.pdf");
            JArray names = (JArray)ServiceFixture.Post("/seal/outline/getOutlineList", new { fileId = "names" })["data"];
            // The names must keep their ampersands unchanged, and a bookmark without a name still
            // appears, with an empty name.
            Assert.Equal(new[] { "R&D", "R&D & Sales", "" }, names.Select(i => (string)i["name"]));
        }

        [Fact]
        public void UploadFileCopiesSendsOrEncodesTheDocument()
        {
            string original = Path.Combine(ServiceFixture.Dir, "data", "outline.pdf");
            ServiceFixture.Load("up", "outline.pdf");
            // The folder under this target does not exist yet, so a local upload must create it.
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "saved.pdf");
            Assert.Equal(0, (int)ServiceFixture.Post("/seal/upload/uploadFile", new { fileId = "up", type = "local", path = target })["code"]);
            Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(target));

            // The path is not used by a base64 upload, because the document is returned in data.
            JObject base64 = ServiceFixture.Post("/seal/upload/uploadFile", new { fileId = "up", type = "base64", path = "-" });
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(original)), (string)base64["data"]);

            using (OwnServer server = new OwnServer())
            {
                JObject sent = ServiceFixture.Post("/seal/upload/uploadFile", new { fileId = "up", type = "net", path = OwnServer.Url + "/upload", token = "tk" });
                Assert.Equal(0, (int)sent["code"]);
                // The body received by the test server must hold the PDF header, so the file
                // itself is sent.
                Assert.Contains("%PDF-1.4", server.LastBody);
            }
        }

        [Fact]
        public void OpenFileSavesEveryUploadedFileUnderTemp()
        {
            using (HttpClient client = new HttpClient())
            using (MultipartFormDataContent form = new MultipartFormDataContent())
            {
                form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "a", "first.bin");
                // Both uploaded files must be saved byte for byte under webapp/temp, each with the
                // name it was sent with.
                form.Add(new ByteArrayContent(new byte[] { 13, 10, 45, 45 }), "b", "second.bin");
                string reply = client.PostAsync(ServiceFixture.Http + "/seal/upload/openFile", form).Result.Content.ReadAsStringAsync().Result;
                Assert.Equal(0, (int)JObject.Parse(reply)["code"]);
            }
            string temp = Path.Combine(ServiceFixture.Dir, "webapp", "temp");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(temp, "first.bin")));
            Assert.Equal(new byte[] { 13, 10, 45, 45 }, File.ReadAllBytes(Path.Combine(temp, "second.bin")));
        }
    }
}
