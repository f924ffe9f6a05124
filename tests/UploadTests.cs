using System;
using System.IO;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class UploadTests
    {
        static void AssertStored(WasabiWrapper w, string id, byte[] bytes)
        {
            Assert.True(w.Success, w.ErrorMessage);
            DirectoryEntry e = w.GetItemInfo(id);
            Assert.Equal(Service.Md5(bytes), e.Hash);
            Assert.Equal(bytes.Length, e.SizeBytes);
            Assert.Equal(bytes, File.ReadAllBytes(e.InternalFilePath));
        }

        [Fact]
        public void SendFileInOneRequestAndInStreamedChunks()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            foreach (int size in new[] { 3 * 1024 * 1024, 7 * 1024 * 1024 })
            {
                byte[] bytes;
                long done = -1;
                string id = w.SendFile(Service.LocalFile(size, out bytes), "f" + size, folder, "", "", false, false, false, "test",
                    (bytesDone, bytesTotal) => done = bytesDone);
                AssertStored(w, id, bytes);
                Assert.Equal(size, done);
            }
        }

        [Fact]
        public void SendFileOverwritesOnlyWhenAsked()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            byte[] first, second;
            string id = Service.Upload(w, folder, "a.txt", 10, out first);
            string path = Service.LocalFile(20, out second);
            Assert.StartsWith("ERROR", w.SendFile(path, "a.txt", folder, "", "", false, false, false, "test", null));
            Assert.Equal("uploadfailure", w.ErrorCode);
            Assert.Equal(id, w.SendFile(path, "a.txt", folder, "", "", false, false, true, "test", null));
            AssertStored(w, id, second);
        }

        [Fact]
        public void UploadEncParamsAreTakenUntilTheyExpire()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            byte[] bytes;
            string path = Service.LocalFile(100, out bytes);
            string lasting = w.GetUploadEncParams(folder);
            AssertStored(w, w.SendFile(path, "a", folder, "", lasting, false, false, false, "test", null), bytes);
            string dated = w.GetUploadEncParams(folder, DateTime.Now.AddDays(1));
            AssertStored(w, w.SendFile(path, "b", folder, "", dated, false, false, false, "test", null), bytes);
            string expired = w.GetUploadEncParams(folder, DateTime.Now.AddDays(-1));
            Assert.True(w.Success, w.ErrorMessage);
            w.SendFile(path, "c", folder, "", expired, false, false, false, "test", null);
            Assert.False(w.Success);
            Assert.Contains("EXPIRED", w.ErrorMessage);
        }

        [Fact]
        public void SendFileJavaUploadsInTheThreeResumableSteps()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            byte[] bytes;
            string id = w.SendFileJava(Service.LocalFile(4 * 1024 * 1024, out bytes), "r.bin", folder, "", "", false, false, false, "test", null);
            AssertStored(w, id, bytes);
        }

        [Fact]
        public void SendFileAnonNeedsParametersForTheFolder()
        {
            WasabiWrapper owner = Service.SignIn();
            string folder = Service.NewFolder(owner);
            WasabiWrapper w = Service.Connect();
            string authID;
            string encParams = w.GetUploadEncParamsAnon(folder, out authID);
            Assert.True(w.Success, w.ErrorMessage);
            foreach (int size in new[] { 1000, 4 * 1024 * 1024 })
            {
                byte[] bytes;
                string id = w.SendFileAnon(Service.LocalFile(size, out bytes), "anon" + size, folder, "", encParams, false, false, false, "test", "", null);
                Assert.True(w.Success, w.ErrorMessage);
                AssertStored(owner, id, bytes);
            }
            byte[] refused;
            w.SendFileAnon(Service.LocalFile(10, out refused), "none", folder, "", "", false, false, false, "test", "", null);
            Assert.False(w.Success);
        }
    }
}
