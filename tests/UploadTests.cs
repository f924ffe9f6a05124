/*
 * Exercises WasabiWrapper's upload calls against a signed-in session, or against a local
 * HttpListener that fails only chosen requests. Each test writes a local file of a set size, sends
 * it to a new folder and compares the stored copy through AssertStored. Failures never throw here;
 * they come back as a result starting with ERROR, with Success, ErrorCode and ErrorMessage set.
 * The code shows the failing step: nouploadid when no upload ID is obtained, uploadfailure when
 * the transfer or overwrite check fails, and NON-WASABI when the web service endpoint is wrong.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MeldaRix.Services.WasabiWS;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// Call right after the upload, because it first asserts Success, which reflects the last
        /// call. It then checks the server's MD5 and size against the local bytes and reads
        /// InternalFilePath back for a byte-for-byte match.
        /// </summary>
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
                // Starting at -1 makes the size check fail if the progress callback never fires,
                // and the last bytesDone reported must equal the whole file size.
                long done = -1;
                string id = w.SendFile(Service.LocalFile(size, out bytes), "f" + size, folder, "", "", false, false, false, "test",
                    (bytesDone, bytesTotal) => done = bytesDone);
                AssertStored(w, id, bytes);
                Assert.Equal(size, done);
            }
        }

        [Fact]
        public void SendFileReportsAFinalChunkLostOnTheNetwork()
        {
            // A Storage Center that takes the upload ID and the middle chunks, and fails the final one.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the OS pick a free port, and stopping the probe leaves that port for
            // HttpListener to bind.
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener storage = new HttpListener();
            storage.Prefixes.Add(url);
            storage.Start();
            new Thread(() =>
            {
                // The loop never ends, so the thread is marked as a background thread and does not
                // keep the test process alive. Each request body is drained before the reply.
                for (HttpListenerContext ctx = storage.GetContext(); ; ctx = storage.GetContext())
                {
                    ctx.Request.InputStream.CopyTo(Stream.Null);
                    ctx.Response.StatusCode = ctx.Request.QueryString["finish"] == "true" ? 500 : 200;
                    ctx.Response.Close(Encoding.ASCII.GetBytes("true"), false);
                }
            }) { IsBackground = true }.Start();
            WasabiWrapper w = Service.Connect();
            // Setting LI directly skips sign-in. Because the upload-ID request gets 200 here, the
            // failure is reported as uploadfailure rather than nouploadid.
            w.LI = new LoginInformation { StorageCenterUrl = url, AuthenticationID = "a" };
            byte[] bytes;
            Assert.StartsWith("ERROR", w.SendFile(Service.LocalFile(7 * 1024 * 1024, out bytes), "lost", "/", "", "", false, false, false, "test", null));
            Assert.Equal("uploadfailure", w.ErrorCode);
        }

        [Fact]
        public void UploadsToAnUnreachableStorageCenterRecordTheFailure()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            // The storage URL now points at a path with nothing behind it, so both SendFile and
            // SendFileJava fail before getting an upload ID.
            w.LI.StorageCenterUrl = Service.StandIn.Url + "nowhere/";
            byte[] bytes;
            string path = Service.LocalFile(4 * 1024 * 1024, out bytes);
            Assert.Equal("ERROR", w.SendFile(path, "s", folder, "", "", false, false, false, "test", null));
            Assert.Equal("nouploadid", w.ErrorCode);
            // Opening with FileShare.None succeeds only if the failed SendFile has released its
            // handle on the local file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            Assert.Equal("ERROR", w.SendFileJava(path, "r", folder, "", "", false, false, false, "test", null));
            Assert.Equal("nouploadid", w.ErrorCode);
            // Against the same URL, the 10-byte file fails as uploadfailure rather than
            // nouploadid, at a different step from the 4 MB files.
            Assert.StartsWith("ERROR", w.SendFile(Service.LocalFile(10, out bytes), "c", folder, "", "", false, false, false, "test", null));
            Assert.Equal("uploadfailure", w.ErrorCode);
        }

        [Fact]
        public void SendFileOverwritesOnlyWhenAsked()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            byte[] first, second;
            string id = Service.Upload(w, folder, "a.txt", 10, out first);
            string path = Service.LocalFile(20, out second);
            // The eighth flag is overwrite. With it false, sending to the existing a.txt is
            // refused as uploadfailure.
            Assert.StartsWith("ERROR", w.SendFile(path, "a.txt", folder, "", "", false, false, false, "test", null));
            Assert.Equal("uploadfailure", w.ErrorCode);
            // With overwrite true, SendFile returns the existing item's ID, and its content
            // becomes the 20-byte second file.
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
            // The fifth SendFile argument carries these params. Undated params and params dated a
            // day ahead are both accepted.
            string lasting = w.GetUploadEncParams(folder);
            AssertStored(w, w.SendFile(path, "a", folder, "", lasting, false, false, false, "test", null), bytes);
            string dated = w.GetUploadEncParams(folder, DateTime.Now.AddDays(1));
            AssertStored(w, w.SendFile(path, "b", folder, "", dated, false, false, false, "test", null), bytes);
            string expired = w.GetUploadEncParams(folder, DateTime.Now.AddDays(-1));
            Assert.True(w.Success, w.ErrorMessage);
            // Params dated a day back are still issued successfully, but the upload that uses them
            // fails with EXPIRED in the message.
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
            // The anonymous wrapper never signs in and gets upload params for a folder owned by
            // another user.
            string encParams = w.GetUploadEncParamsAnon(folder, out authID);
            Assert.True(w.Success, w.ErrorMessage);
            foreach (int size in new[] { 1000, 4 * 1024 * 1024 })
            {
                byte[] bytes;
                string id = w.SendFileAnon(Service.LocalFile(size, out bytes), "anon" + size, folder, "", encParams, false, false, false, "test", "", null);
                Assert.True(w.Success, w.ErrorMessage);
                // The stored item is checked through the owner's wrapper, which created the
                // folder.
                AssertStored(owner, id, bytes);
            }
            byte[] refused;
            // With empty params the anonymous upload is refused.
            w.SendFileAnon(Service.LocalFile(10, out refused), "none", folder, "", "", false, false, false, "test", "", null);
            Assert.False(w.Success);
            // A missing .asmx endpoint yields NON-WASABI. This tells a broken service endpoint
            // apart from a refused upload.
            w.wasabi.Url = Service.StandIn.Url + "nowhere.asmx";
            Assert.Equal("ERROR", w.SendFileAnon(Service.LocalFile(10, out refused), "none", folder, "", encParams, false, false, false, "test", "", null));
            Assert.Equal("NON-WASABI", w.ErrorCode);
        }
    }
}
