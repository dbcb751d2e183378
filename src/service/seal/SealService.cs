using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using NLog;

using AxHWFOUPOSTILLib;
using sealClient.common.enums;
using sealClient.exception;
using sealClient.pojo;

using Newtonsoft.Json.Linq;

namespace sealClient.service.seal
{
    /// <summary>
    /// qrUsers and signGrants live only in memory for the life of the process and are keyed by
    /// userId. All work goes through the one control from MainForm.
    /// </summary>
    class SealService
    {
        private static ILogger log = LogManager.GetCurrentClassLogger();

        private static Dictionary<string, QrUserEntity> qrUsers = new Dictionary<string, QrUserEntity>();

        private static Dictionary<string, SignGrantEntity> signGrants = new Dictionary<string, SignGrantEntity>();

        public static string getErrorMsg(int code)
        {
            string msg;
            // An unknown code still yields a message, with the code appended.
            return ErrorCode.messages.TryGetValue(code, out msg) ? msg : "签章控件错误，错误码：" + code;
        }

        /// <summary>
        /// Ukey可用时返回其序列号，否则抛出其错误
        /// </summary>
        public static string CheckUkey()
        {
            // 0 means ready. Any other state becomes both the exception code and the message key,
            // and a non-numeric reply makes Convert throw FormatException.
            int state = Convert.ToInt32(MainForm.getHwpostil().GetValue("GET_KEY_READYSTATE"));
            if (state != 0)
            {
                throw new BusinessException(state, getErrorMsg(state));
            }
            return MainForm.getHwpostil().GetValue("GET_KEY_SERIALNUMBER");
        }

        public static CertInfoEntity getUkeyCert()
        {
            // Checking first makes a missing or expired key fail with its code instead of
            // returning empty fields.
            CheckUkey();
            CertInfoEntity certInfo = new CertInfoEntity();
            certInfo.certSn = MainForm.getHwpostil().GetSerialNumber();
            certInfo.certDn = MainForm.getHwpostil().CurrCertDN;
            certInfo.subjectName = MainForm.getHwpostil().CurrSubjectName;
            return certInfo;
        }

        public static List<SealInfoEntity> GetKeySealList()
        {
            CheckUkey();
            List<SealInfoEntity> sealList = new List<SealInfoEntity>();
            string sealStr = MainForm.getHwpostil().GetValue("GET_KEY_SEALIDLIST");
            if (string.IsNullOrEmpty(sealStr))
            {
                return sealList;
            }
            // The list has the form "<<A>><<B>>". Cutting two characters from each end leaves
            // "A>><<B", which splits into A and B. A reply shorter than four characters makes
            // Substring throw.
            foreach (string sealId in sealStr.Substring(2, sealStr.Length - 4).Split(new string[] { ">><<" }, StringSplitOptions.None))
            {
                SealInfoEntity seal = new SealInfoEntity();
                seal.sealId = sealId;
                seal.sealName = MainForm.getHwpostil().GetValue("GET_KEY_SEALNAME:" + sealId);
                seal.sealType = MainForm.getHwpostil().GetValue("GET_KEY_SEALTYPE:" + sealId);
                sealList.Add(seal);
            }
            return sealList;
        }

        public static List<SealInfoEntity> getKeySealImages()
        {
            List<SealInfoEntity> sealList = GetKeySealList();
            foreach (SealInfoEntity seal in sealList)
            {
                // One control call per seal, made after the whole list is read.
                seal.base64 = MainForm.getHwpostil().GetValue("GET_KEY_SEALIMAGE:" + seal.sealId);
            }
            return sealList;
        }

        /// <summary>
        /// 取已加载的文件的签章控件；fileId未加载时抛出异常
        /// </summary>
        private static AxHWFouPostil getLoadedPostil(string fileId)
        {
            // Called only for its check. The same control is returned whatever the fileId.
            FileService.GetLoadedFile(fileId);
            return MainForm.getHwpostil();
        }

        /// <summary>
        /// 授权检查：flag为0时登录签章控件，flag为1表示调用方已登录
        /// </summary>
        private static void login(string loginId, int flag)
        {
            // SignSeal and SignSealPosMulti log in once and then pass 1, so the per-rule methods
            // skip a second login.
            if (flag != 0)
            {
                return;
            }
            // A null loginId is sent as an empty string, and any nonzero result is raised.
            int loginRet = MainForm.getHwpostil().Login(loginId ?? "", 1, 65535, "", null);
            log.Info("loginRet={}", loginRet);
            if (loginRet != 0)
            {
                throw new BusinessException(loginRet, getErrorMsg(loginRet));
            }
        }

        /// <summary>
        /// 印章：sealData为Ukey中的印章ID，否则取sealBase64
        /// </summary>
        private static string getSealImage(string sealData, string sealBase64)
        {
            // sealData takes precedence. If it names a seal the key lacks, the call fails instead
            // of falling back to sealBase64.
            if (!string.IsNullOrEmpty(sealData))
            {
                string image = MainForm.getHwpostil().GetValue("GET_KEY_SEALIMAGE:" + sealData);
                if (string.IsNullOrEmpty(image))
                {
                    throw new BusinessException("Ukey中没有印章：" + sealData);
                }
                return image;
            }
            if (string.IsNullOrEmpty(sealBase64))
            {
                throw new BusinessException("参数：sealData 和 sealBase64 不能都为空！");
            }
            return sealBase64;
        }

        private static void addSeal(AxHWFouPostil postil, string user, int page, double left, double top, string sealImage)
        {
            // A null user leaves the signer to the control.
            int ret = postil.AddSealNote(user, page, left, top, sealImage);
            if (ret != 0)
            {
                throw new BusinessException(ret, getErrorMsg(ret));
            }
        }

        public static string SignSealPosEx(string fileId, SignRulePosEntity rule, int flag)
        {
            AxHWFouPostil postil = getLoadedPostil(fileId);
            login(rule.loginId, flag);
            addSeal(postil, null, rule.pageNumber, rule.left, rule.top, getSealImage(rule.sealData, rule.sealBase64));
            return FileService.SaveFile(fileId);
        }

        public static string SignSealDyEx(string fileId, SignRuleDyEntity rule, int flag)
        {
            AxHWFouPostil postil = getLoadedPostil(fileId);
            login(rule.loginId, flag);
            string sealImage = getSealImage(rule.sealData, rule.sealBase64);
            // endPage is inclusive. If endPage is below startPage, no seal is added but the file
            // is still saved. A failing page throws before SaveFile is reached.
            for (int page = rule.startPage; page <= rule.endPage; page++)
            {
                addSeal(postil, null, page, rule.left, rule.top, sealImage);
            }
            return FileService.SaveFile(fileId);
        }

        /// <summary>
        /// 骑缝章：印章按页切分，首页占firstPercent%，其余页均分；位于页面右边缘、页高的heightPercent%处
        /// </summary>
        public static string SignSealQfEx(string fileId, SignRuleQfEntity rule, int flag)
        {
            AxHWFouPostil postil = getLoadedPostil(fileId);
            login(rule.loginId, flag);
            // Slices: the first is firstPercent of the width, the middle ones split the rest
            // evenly, and the last takes whatever remains, so integer division loses no pixels.
            // For example, width 301, 3 pages and 50% give 150, 75 and 76.
            int pageCount = rule.endPage - rule.startPage + 1;
            using (Bitmap seal = new Bitmap(new MemoryStream(Convert.FromBase64String(getSealImage(rule.sealData, rule.sealBase64)))))
            {
                int firstWidth = pageCount == 1 ? seal.Width : (int)(seal.Width * rule.firstPercent / 100);
                int x = 0;
                for (int i = 0; i < pageCount; i++)
                {
                    int page = rule.startPage + i;
                    int width = i == 0 ? firstWidth : i == pageCount - 1 ? seal.Width - x : (seal.Width - firstWidth) / (pageCount - 1);
                    string piece;
                    // The rectangle must stay inside the image; firstPercent above 100 makes Clone
                    // throw. Max keeps a zero width from failing.
                    using (Bitmap part = seal.Clone(new Rectangle(x, 0, Math.Max(1, width), seal.Height), seal.PixelFormat))
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Each slice is re-encoded as PNG whatever the format of the source image.
                        part.Save(stream, ImageFormat.Png);
                        piece = Convert.ToBase64String(stream.ToArray());
                    }
                    double top = postil.GetPageHeight(page) * rule.heightPercent / 100;
                    // The slice's right edge is placed on the page's right edge, and heightPercent
                    // sets its vertical place.
                    addSeal(postil, null, page, postil.GetPageWidth(page) - width, top, piece);
                    x += width;
                }
            }
            return FileService.SaveFile(fileId);
        }

        /// <summary>
        /// 统一签章：一次授权检查后按signType签章
        /// </summary>
        public static string SignSeal(JObject paramObj)
        {
            string fileId = paramObj.Value<string>("fileId");
            string signType = paramObj.Value<string>("signType");
            JObject rules = paramObj.Value<JObject>("rules");
            // The file is checked before login, so an unloaded file fails without a login attempt.
            getLoadedPostil(fileId);
            login(rules.Value<string>("loginId"), 0);
            switch (signType)
            {
                case "pos":
                    // Passing flag 1 stops the Ex methods from logging in again.
                    return SignSealPosEx(fileId, rules.ToObject<SignRulePosEntity>(), 1);
                case "dy":
                    return SignSealDyEx(fileId, rules.ToObject<SignRuleDyEntity>(), 1);
                case "qf":
                    return SignSealQfEx(fileId, rules.ToObject<SignRuleQfEntity>(), 1);
                default:
                    throw new BusinessException("参数：signType 错误！");
            }
        }

        public static string SignSealPosMulti(JObject paramObj)
        {
            string fileId = paramObj.Value<string>("fileId");
            List<SignRulePosEntity> rules = paramObj["rules"].ToObject<List<SignRulePosEntity>>();
            getLoadedPostil(fileId);
            // With an empty list, login still runs with an empty id, and null is returned.
            login(rules.Count > 0 ? rules[0].loginId : null, 0);
            string savePath = null;
            foreach (SignRulePosEntity rule in rules)
            {
                // Every rule saves the file, and only the path of the last save is returned.
                savePath = SignSealPosEx(fileId, rule, 1);
            }
            return savePath;
        }

        /// <summary>
        /// 扫码签章：首次调用时保存用户及其签章授权，之后按保存的授权签章
        /// </summary>
        public static JObject QrSignSeal(JObject paramObj)
        {
            string fileId = paramObj.Value<string>("fileId");
            string userId = paramObj.Value<string>("userId");
            AxHWFouPostil postil = getLoadedPostil(fileId);
            if (string.IsNullOrEmpty(userId))
            {
                throw new BusinessException("参数：userId 不能为空！");
            }
            // Only the first call per userId stores overTime, remainder, userSeals and
            // returnValue. Later calls ignore these fields, even when they differ.
            if (!qrUsers.ContainsKey(userId))
            {
                QrUserEntity user = new QrUserEntity();
                user.userId = userId;
                user.overTime = paramObj.Value<long>("overTime");
                user.userSeals = paramObj.Value<JObject>("userSeals");
                user.returnValue = paramObj.Value<JObject>("returnValue");
                qrUsers[userId] = user;
                SignGrantEntity grant = new SignGrantEntity();
                grant.overTime = user.overTime;
                grant.remainder = paramObj.Value<long>("remainder");
                grant.returnValue = user.returnValue;
                signGrants[userId] = grant;
            }
            SignGrantEntity signGrant = signGrants[userId];
            // The grant is refused before any seal is added.
            if (!signGrant.checkGrant())
            {
                throw new BusinessException("签章授权已用完或已过期！");
            }
            QrUserEntity qrUser = qrUsers[userId];
            SignRulePosEntity rule = paramObj["rules"].ToObject<SignRulePosEntity>();
            // Without sealData the first of the user's seals is used. A sealData the user lacks
            // gives null and is refused below.
            JToken seal = string.IsNullOrEmpty(rule.sealData) ? qrUser.userSeals.Properties().Select(s => s.Value).FirstOrDefault() : qrUser.userSeals[rule.sealData];
            if (seal == null)
            {
                throw new BusinessException("用户没有印章：" + rule.sealData);
            }
            addSeal(postil, userId, rule.pageNumber, rule.left, rule.top, seal.ToString());
            FileService.SaveFile(fileId);
            // The grant is used only after both the seal and the save succeed.
            signGrant.recordSign();
            return qrUser.returnValue;
        }

        /// <summary>
        /// 合成外部签名：publicCert为Base64证书，signRet为Base64签名值
        /// </summary>
        public static string SignSealSaveEx(string fileId, string publicCert, string signRet)
        {
            AxHWFouPostil postil = getLoadedPostil(fileId);
            try
            {
                // Parsed only to reject bad Base64 or a non-certificate early. signRet is passed
                // on unchecked.
                new X509Certificate2(Convert.FromBase64String(publicCert));
            }
            catch (Exception)
            {
                throw new BusinessException("参数：publicCert 不是有效的证书！");
            }
            int ret = postil.AddSignNote(publicCert, signRet);
            if (ret != 0)
            {
                throw new BusinessException(ret, getErrorMsg(ret));
            }
            return FileService.SaveFile(fileId);
        }

        public static JArray verifySign(JObject paramObj)
        {
            string notes = getLoadedPostil(paramObj.Value<string>("fileId")).VerifyNotes("", "", 0);
            if (notes.StartsWith("X-"))
            {
                // The "X-" prefix is dropped before parsing. An empty reply gives an empty array.
                notes = notes.Substring(2);
            }
            return string.IsNullOrEmpty(notes) ? new JArray() : JArray.Parse(notes);
        }

        public static string clearSign(JObject paramObj)
        {
            string fileId = paramObj.Value<string>("fileId");
            // Saving afterwards makes the removal persist in the file.
            getLoadedPostil(fileId).DeleteAllNotes();
            return FileService.SaveFile(fileId);
        }

        public static string EncFile(string inputFilePath, string outputFilePath, string password)
        {
            byte[] data = readInput(inputFilePath, password);
            // A fresh salt per file gives different keys for the same password.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            byte[] key = deriveKey(password, salt);
            using (Aes aes = createAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                byte[] head = salt.Concat(aes.IV).ToArray();
                // File layout: salt (16 bytes), IV (16), HMAC-SHA256 of the ciphertext (32), then
                // the ciphertext. DecFile reads back the same offsets.
                File.WriteAllBytes(outputFilePath, head.Concat(mac(key, cipher)).Concat(cipher).ToArray());
            }
            return outputFilePath;
        }

        public static string DecFile(string inputFilePath, string outputFilePath, string password)
        {
            byte[] data = readInput(inputFilePath, password);
            // 64 bytes is the header alone. With the default CBC mode and PKCS7 padding, even
            // empty content adds a 16-byte block.
            if (data.Length < 64)
            {
                throw new BusinessException("文件不是加密文件：" + inputFilePath);
            }
            byte[] salt = data.Take(16).ToArray();
            byte[] cipher = data.Skip(64).ToArray();
            byte[] key = deriveKey(password, salt);
            // The MAC is checked before decryption, so a wrong password or altered ciphertext is
            // refused without decrypting.
            if (!mac(key, cipher).SequenceEqual(data.Skip(32).Take(32)))
            {
                throw new BusinessException("解密失败：密码错误或文件已损坏！");
            }
            using (Aes aes = createAes(key))
            {
                aes.IV = data.Skip(16).Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    File.WriteAllBytes(outputFilePath, decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            return outputFilePath;
        }

        private static byte[] readInput(string inputFilePath, string password)
        {
            // The password is checked before the file.
            if (string.IsNullOrEmpty(password))
            {
                throw new BusinessException("参数：password 不能为空！");
            }
            if (string.IsNullOrEmpty(inputFilePath) || !File.Exists(inputFilePath))
            {
                throw new BusinessException("文件不存在：" + inputFilePath);
            }
            return File.ReadAllBytes(inputFilePath);
        }

        /// <summary>
        /// 由密码派生64字节：前32字节为AES密钥，后32字节为HMAC密钥
        /// </summary>
        private static byte[] deriveKey(string password, byte[] salt)
        {
            // PBKDF2 with this constructor uses HMAC-SHA1. Changing the iteration count or the
            // length makes existing files undecryptable.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                return derive.GetBytes(64);
            }
        }

        private static Aes createAes(byte[] key)
        {
            Aes aes = Aes.Create();
            // The first 32 bytes give AES-256. mac uses the other 32.
            aes.Key = key.Take(32).ToArray();
            return aes;
        }

        private static byte[] mac(byte[] key, byte[] cipher)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key.Skip(32).ToArray()))
            {
                return hmac.ComputeHash(cipher);
            }
        }

        public static string SignData(string oriData)
        {
            // Signing needs a ready key; VerifyData skips this check.
            CheckUkey();
            return MainForm.getHwpostil().SignData(oriData);
        }

        public static bool VerifyData(string oriData, string signData)
        {
            int ret = MainForm.getHwpostil().VerifyData(oriData, signData);
            // Only -200 is raised. Every other nonzero result means the signature does not verify.
            if (ret == -200)
            {
                throw new BusinessException(ret, getErrorMsg(ret));
            }
            return ret == 0;
        }
    }
}
