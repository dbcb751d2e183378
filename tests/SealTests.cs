using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using sealClient.exception;
using sealClient.pojo;
using sealClient.service.seal;
using Xunit;

namespace sealClient.Tests
{
    [Collection("service")]
    public class SealTests
    {
        private static JArray Verify(string fileId)
        {
            return (JArray)ServiceFixture.Post("/seal/seal/verifySign", new { fileId = fileId })["data"];
        }

        private static JObject GetJson(string path)
        {
            return JObject.Parse(ServiceFixture.Get(path));
        }

        [Fact]
        public void KeyQueriesAnswerFromTheKeyAndNoKeyIsAnError()
        {
            ServiceFixture.UseKey(true);
            // This test needs the UK0000000001 key files from KeyDir.
            Assert.Equal("测试签章用户", (string)GetJson("/seal/seal/certInfo")["data"]["subjectName"]);
            JArray seals = (JArray)ServiceFixture.Post("/seal/seal/getUserSealList", new { })["data"];
            Assert.Equal(new[] { "S001", "S002" }, seals.Select(s => (string)s["sealId"]));
            // The seal list gives ids only. The images come from getKeySeals.
            Assert.All(seals, s => Assert.Equal(JTokenType.Null, s["base64"].Type));
            JArray images = (JArray)GetJson("/seal/seal/getKeySeals")["data"];
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(ServiceFixture.KeyDir, "seal1.png"))), (string)images[0]["base64"]);
            Assert.Equal("UK0000000001", (string)GetJson("/seal/seal/CheckUkey")["data"]);

            ServiceFixture.UseKey(false);
            // Without UKEY_DIR, every key query returns -200 rather than throwing.
            Assert.Equal(-200, (int)GetJson("/seal/seal/CheckUkey")["code"]);
            Assert.Equal(-200, (int)GetJson("/seal/seal/certInfo")["code"]);
            Assert.Equal(-200, (int)ServiceFixture.Post("/seal/seal/signData", new { oriData = "x" })["code"]);
        }

        [Fact]
        public void SigningFromTheKeyIsRefusedWithoutLicenceOrLoadedFile()
        {
            ServiceFixture.UseKey(true);
            ServiceFixture.Load("lic", "outline.pdf");
            var pos = new { pageNumber = 0, left = 10, top = 10, sealData = "S001" };
            JObject[] replies =
            {
                ServiceFixture.Post("/seal/seal/SignSealPos", new { fileId = "lic", rules = pos }),
                ServiceFixture.Post("/seal/seal/SignSealDy", new { fileId = "lic", rules = new { startPage = 0, endPage = 1, sealData = "S001" } }),
                ServiceFixture.Post("/seal/seal/SignSealQf", new { fileId = "lic", rules = new { startPage = 0, endPage = 1, heightPercent = 50, firstPercent = 50, sealData = "S001" } }),
                ServiceFixture.Post("/seal/seal/signSeal", new { fileId = "lic", signType = "pos", rules = pos }),
                ServiceFixture.Post("/seal/seal/signSealPtMulti", new { fileId = "lic", rules = new[] { pos, pos } })
            };
            // Every signing route must give the same code, with the message getErrorMsg maps to
            // it. The file must also carry no signature afterwards.
            Assert.All(replies, r => Assert.Equal(-140, (int)r["code"]));
            Assert.All(replies, r => Assert.Equal(SealService.getErrorMsg(-140), (string)r["msg"]));
            Assert.Empty(Verify("lic"));

            // The message for an unknown fileId must name that id.
            Assert.Equal("文件未加载：never-loaded", (string)ServiceFixture.Post("/seal/seal/SignSealPos", new { fileId = "never-loaded", rules = pos })["msg"]);
        }

        [Fact]
        public void PosSealIsPlacedSavedAndVerifiedBehindTheCheck()
        {
            ServiceFixture.UseKey(true);
            ServiceFixture.Load("pos", "outline.pdf");
            // The later tests also sign through the Ex methods directly, passing 1 as the last
            // argument, and these calls succeed.
            string saved = SealService.SignSealPosEx("pos", new SignRulePosEntity { pageNumber = 1, left = 100, top = 200, sealData = "S001" }, 1);
            Assert.Contains("%SEALNOTE", File.ReadAllText(saved));
            JToken note = Verify("pos").Single();
            Assert.Equal(new object[] { "C=CN, O=garvadex test, CN=测试签章用户", 1, true }, new object[] { (string)note["signer"], (int)note["page"], (bool)note["valid"] });

            // Page 3 must be refused with -101. The other tests seal only pages 0 to 2 of
            // outline.pdf.
            BusinessException refused = Assert.Throws<BusinessException>(() => SealService.SignSealPosEx("pos", new SignRulePosEntity { pageNumber = 3, sealData = "S001" }, 1));
            Assert.Equal(-101, refused.getCode());
        }

        [Fact]
        public void DySealGoesOnEveryPageOfTheRange()
        {
            ServiceFixture.UseKey(true);
            ServiceFixture.Load("dy", "outline.pdf");
            SealService.SignSealDyEx("dy", new SignRuleDyEntity { startPage = 1, endPage = 2, left = 50, top = 60, sealData = "S002" }, 1);
            // endPage is inclusive: startPage 1 and endPage 2 give one note on each of pages 1 and
            // 2.
            Assert.Equal(new[] { 1, 2 }, Verify("dy").Select(n => (int)n["page"]));
        }

        [Fact]
        public void QfSealIsSplitAcrossThePagesAtTheRightEdge()
        {
            ServiceFixture.UseKey(true);
            ServiceFixture.Load("qf", "outline.pdf");
            SealService.SignSealQfEx("qf", new SignRuleQfEntity { startPage = 0, endPage = 2, heightPercent = 50, firstPercent = 40, sealData = "S001" }, 1);
            JArray notes = Verify("qf");
            Assert.Equal(new[] { 0, 1, 2 }, notes.Select(n => (int)n["page"]));
            // seal1.png is 120 wide: 48 on the first page, 36 on each of the others; pages are 612 x 792.
            Assert.Equal(new[] { 564.0, 576.0, 576.0 }, notes.Select(n => (double)n["left"]));
            // heightPercent 50 of the 792-point page height puts every part at top 396.
            Assert.All(notes, n => Assert.Equal(396.0, (double)n["top"]));
        }

        [Fact]
        public void QrSignSealKeepsTheFirstGrantAndStopsWhenItIsSpent()
        {
            // No key is inserted. The seal image comes from userSeals, which is why sealData is
            // empty.
            ServiceFixture.UseKey(false);
            ServiceFixture.Load("qr", "outline.pdf");
            string seal = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(ServiceFixture.KeyDir, "seal2.png")));
            Func<string, long, long, JObject> sign = (user, remainder, overTime) => ServiceFixture.Post("/seal/seal/qrSignSeal", new
            {
                fileId = "qr", userId = user, remainder = remainder, overTime = overTime, returnValue = new { done = user },
                userSeals = new { name = seal }, rules = new { pageNumber = 2, left = 5, top = 6, sealData = "" }
            });
            Assert.Equal("u1", (string)sign("u1", 2, 0)["data"]["done"]);
            // The first grant was remainder 2, so this second signature still succeeds.
            Assert.Equal(0, (int)sign("u1", 2, 0)["code"]);
            // A fresh remainder must not renew the grant once its two uses are spent.
            Assert.NotEqual(0, (int)sign("u1", 5, 0)["code"]);
            Assert.Equal(new[] { "u1", "u1" }, Verify("qr").Select(n => (string)n["signer"]));

            // overTime is in Unix milliseconds. A new user with remainder 0 and a time one second
            // in the past is refused.
            Assert.NotEqual(0, (int)sign("u2", 0, DateTimeOffset.Now.ToUnixTimeMilliseconds() - 1000)["code"]);
        }

        [Fact]
        public void SignSealSavePutsAnOutsideSignatureInAndRefusesANonCertificate()
        {
            ServiceFixture.Load("ext", "test.pdf");
            X509Certificate2 signer = new X509Certificate2(Path.Combine(ServiceFixture.KeyDir, "key.pfx"), "111111");
            // The signature is SHA-256 with PKCS#1 padding over the bytes of test.pdf exactly as
            // they are on disk.
            byte[] signature = signer.GetRSAPrivateKey().SignData(File.ReadAllBytes(Path.Combine(ServiceFixture.Dir, "test.pdf")), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            JObject saved = ServiceFixture.Post("/seal/seal/SignSealSave", new { fileId = "ext", publicCert = Convert.ToBase64String(signer.RawData), signRet = Convert.ToBase64String(signature) });
            Assert.Equal(0, (int)saved["code"]);
            JToken note = Verify("ext").Single();
            // The note's signer must equal the certificate's Subject string.
            Assert.Equal(signer.Subject, (string)note["signer"]);
            Assert.True((bool)note["valid"]);

            // An invalid publicCert and signRet pair must be refused with a non-zero code.
            JObject refused = ServiceFixture.Post("/seal/seal/SignSealSave", new { fileId = "ext", publicCert = "bm90IGEgY2VydA==", signRet = "AAAA" });
            Assert.NotEqual(0, (int)refused["code"]);
        }

        [Fact]
        public void ClearSignRemovesEverySeal()
        {
            ServiceFixture.UseKey(true);
            ServiceFixture.Load("clear", "outline.pdf");
            SealService.SignSealDyEx("clear", new SignRuleDyEntity { startPage = 0, endPage = 2, sealData = "S001" }, 1);
            Assert.Equal(0, (int)ServiceFixture.Post("/seal/seal/clearSign", new { fileId = "clear" })["code"]);
            Assert.Empty(Verify("clear"));
        }

        [Fact]
        public void EncryptedFileDecryptsOnlyWithItsPassword()
        {
            string plain = Path.Combine(ServiceFixture.Dir, "test.pdf");
            string encrypted = Path.GetTempFileName();
            string decrypted = Path.GetTempFileName();
            ServiceFixture.Post("/seal/seal/encryptFile", new { inputFilePath = plain, outputFilePath = encrypted, password = "pw1" });
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(encrypted));
            Assert.Equal(0, (int)ServiceFixture.Post("/seal/seal/decryptFile", new { inputFilePath = encrypted, outputFilePath = decrypted, password = "pw1" })["code"]);
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(decrypted));

            // A wrong password and a missing input file must each return a non-zero code, not
            // throw through the route.
            Assert.NotEqual(0, (int)ServiceFixture.Post("/seal/seal/decryptFile", new { inputFilePath = encrypted, outputFilePath = decrypted, password = "pw2" })["code"]);
            Assert.NotEqual(0, (int)ServiceFixture.Post("/seal/seal/encryptFile", new { inputFilePath = plain + ".missing", outputFilePath = encrypted, password = "pw1" })["code"]);
        }

        [Fact]
        public void SignedDataVerifiesOnlyUnchanged()
        {
            ServiceFixture.UseKey(true);
            string signature = (string)ServiceFixture.Post("/seal/seal/signData", new { oriData = "合同123" })["data"];
            Assert.True((bool)ServiceFixture.Post("/seal/seal/verifyData", new { oriData = "合同123", signData = signature })["data"]);
            // Changing one character of the original data must make verification false.
            Assert.False((bool)ServiceFixture.Post("/seal/seal/verifyData", new { oriData = "合同124", signData = signature })["data"]);
        }
    }
}
