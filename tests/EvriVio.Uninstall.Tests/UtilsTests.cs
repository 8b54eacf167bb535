/*
 * Tests the utility classes against real files, environment variables and known values: directory
 * deletion, MD5, an AES round trip, the two JSON config readers, the .NET release key mapping and
 * an XML round trip.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EvriVio.Uninstall.Utils;
using Xunit;

namespace EvriVio.Uninstall.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void DeleteDirRemovesNestedTreeAndRoot()
        {
            // A fresh GUID folder under temp keeps runs apart; the tree has a file at the root and
            // one two levels down, so both the recursion and the final removal of the root are
            // exercised.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllText(Path.Combine(root, "top.txt"), "x");
            File.WriteAllText(Path.Combine(root, "a", "b", "font.ttf"), "x");

            FounderFile.DeleteDir(root);

            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void CreateMD5UniqueIDGivesLowerHexMd5OfUtf8()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Encrypt.CreateMD5UniqueID("abc"));
            // Multi-byte characters are hashed as their UTF-8 bytes, the encoding
            // CreateMD5UniqueID uses.
            Assert.Equal("588e8de905dda9aa67ab1188b18706e5", Encrypt.CreateMD5UniqueID("字加"));
        }

        [Fact]
        public void AESDecryptReadsWhatAesCbcEncrypted()
        {
            const string key = "0123456789abcdef", iv = "fedcba9876543210";
            string cipher;
            // The encryptor keeps the Aes defaults, CBC with PKCS7 padding, which match the mode
            // AESDecrypt sets, and the 16-character ASCII key and IV give 16 bytes each.
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)))
            {
                byte[] plain = Encoding.UTF8.GetBytes("token-字加");
                cipher = Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }

            Assert.Equal("token-字加", Encrypt.AESDecrypt(cipher, key, iv));
            Assert.Equal("", Encrypt.AESDecrypt("", key, iv));
        }

        [Fact]
        public void AppPackageConfigReadsPackageJsonBesideTheProgram()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "app");
            // Passes only while no resources folder exists beside the test assembly, because a
            // missing file reads as empty.
            Assert.Equal("", AppPackageConfig.GetAppVersion());

            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "package.json"), "{\"version\":\"3.1.2.0\",\"interfaceUrl\":\"http://127.0.0.1:1\"}");
            try
            {
                Assert.Equal("3.1.2.0", AppPackageConfig.GetAppVersion());
                Assert.Equal("http://127.0.0.1:1", AppPackageConfig.GetAppInterfaceUrl());
            }
            finally
            {
                // Removes the whole resources folder, not just package.json, so the empty-read
                // assertion above holds on the next run.
                Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources"), true);
            }
        }

        [Fact]
        public void PackageConfigReadsConfigJsonInRoamingAppData()
        {
            string appData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Mono takes the roaming AppData folder from XDG_CONFIG_HOME
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                Assert.Equal("", PackageConfig.GetValue("channel"));
                Directory.CreateDirectory(Path.Combine(appData, "字加"));
                File.WriteAllText(Path.Combine(appData, "字加", "config.json"), "{\"channel\":\"web\"}");

                Assert.Equal("web", PackageConfig.GetValue("channel"));
                // A key absent from an existing file also reads as empty.
                Assert.Equal("", PackageConfig.GetValue("usrTokenElectron"));
            }
            finally
            {
                // The variable is process-wide, so it is restored and the temp folder removed even
                // when an assertion fails.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                if (Directory.Exists(appData))
                    Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void CheckFor45PlusVersionMapsEachReleaseBoundary()
        {
            // Each value is the lowest one the test expects for its label, and 378388, one below
            // the 4.5 value, must report that no 4.5 or later version was found.
            Assert.Equal("No 4.5 or later version detected", Register.CheckFor45PlusVersion(378388));
            Assert.Equal("4.5", Register.CheckFor45PlusVersion(378389));
            Assert.Equal("4.5.1", Register.CheckFor45PlusVersion(378675));
            Assert.Equal("4.5.2", Register.CheckFor45PlusVersion(379893));
            Assert.Equal("4.6", Register.CheckFor45PlusVersion(393295));
            Assert.Equal("4.6.1", Register.CheckFor45PlusVersion(394254));
            Assert.Equal("4.6.2", Register.CheckFor45PlusVersion(394802));
            Assert.Equal("4.7", Register.CheckFor45PlusVersion(460798));
            Assert.Equal("4.7.1", Register.CheckFor45PlusVersion(461308));
            Assert.Equal("4.7.2", Register.CheckFor45PlusVersion(461808));
            Assert.Equal("4.8 or later", Register.CheckFor45PlusVersion(528040));
        }

        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void XmlUtilRoundTripsAndGivesNullForNonXml()
        {
            // Chinese text in Name checks that non-ASCII characters survive the round trip.
            string xml = XmlUtil.Serializer(typeof(Sample), new Sample { Name = "字加", Count = 3 });

            Sample back = (Sample)XmlUtil.Deserialize(typeof(Sample), xml);

            Assert.Equal("字加", back.Name);
            Assert.Equal(3, back.Count);
            // Text that is not XML yields null rather than an exception.
            Assert.Null(XmlUtil.Deserialize(typeof(Sample), "no xml"));
        }
    }
}
