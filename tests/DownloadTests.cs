/*
 * Checks WasabiWrapper's download paths against the running service. Each test signs in through
 * Service, uploads random files into a new folder of its own, and fetches bytes over HTTP, either
 * by a direct URL or by a token appended to the storage center's download.aspx, then compares them
 * with what was uploaded. Refused calls are checked through the wrapper's ErrorCode, not through
 * their return values.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// A fresh WebClient fetches the whole body and is disposed after one request; an error
        /// status makes DownloadData throw, which fails the test.
        /// </summary>
        static byte[] Get(string url)
        {
            using (WebClient client = new WebClient())
                return client.DownloadData(url);
        }

        [Fact]
        public void DownloadUrlAndTokensGiveEachFilesBytes()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            byte[] a, b;
            // Service seeds its generator with the size, so sizes 100 and 200 give different
            // contents, and a token mixed up between the two files would show.
            string idA = Service.Upload(w, folder, "a", 100, out a), idB = Service.Upload(w, folder, "b", 200, out b);
            Assert.Equal(a, Get(w.GetDownloadUrlSingleFile(idA)));
            // The IDs are asked for in reverse upload order, so tokens[0] must serve b and
            // tokens[1] must serve a; this checks that tokens follow the order of the request.
            string[] tokens = w.GetDownloadTokensMultipleFiles(new[] { idB, idA });
            Assert.Equal(b, Get(w.LI.StorageCenterUrl + "download.aspx?token=" + tokens[0]));
            Assert.Equal(a, Get(w.LI.StorageCenterUrl + "download.aspx?token=" + tokens[1]));
            // A random GUID names no file, so the call is expected to leave NOTFOUND in ErrorCode;
            // the returned tokens are not looked at.
            w.GetDownloadTokensMultipleFiles(new[] { idA, Guid.NewGuid().ToString() });
            Assert.Equal("NOTFOUND", w.ErrorCode);
        }

        [Fact]
        public void MagellanOpenItemPreparesFilesAndListsFolders()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            byte[] bytes;
            string id = Service.Upload(w, folder, "m.bin", 300, out bytes);

            // Opening a folder gives its listing in Children, which here holds only the one
            // upload.
            OpenFileInformation open = w.MagellanOpenItem(folder, true);
            Assert.True(open.IsFolder);
            Assert.Equal(id, Assert.Single(open.Children).ID);

            // Opening a file gives a token that download.aspx accepts, preparation XML naming the
            // file, and a DownloadLogInfo ticket.
            open = w.MagellanOpenItem(id, true);
            Assert.Equal(bytes, Get(w.LI.StorageCenterUrl + "download.aspx?token=" + open.MagellanToken));
            Assert.Contains(id, open.PrepXml);
            Assert.NotEmpty(open.DownloadLogInfo);

            // When given the file's current MD5 in lowercase hex, this variant is expected to
            // return permissions but no token.
            open = w.MagellanOpenItem2(id, true, Service.Md5(bytes));
            Assert.Null(open.MagellanToken);
            // alice's permission number in the stand-in's data file is 263.
            Assert.True(open.Permissions.IsOwner && open.Permissions.CanView && open.Permissions.CanDownload);
            Assert.False(open.Permissions.CanDelete);

            string url;
            // With an empty third argument this variant still gives a token, and it hands back the
            // storage center URL through url.
            open = w.MagellanOpenItem3(id, true, "", out url);
            Assert.NotNull(open.MagellanToken);
            Assert.Equal(w.LI.StorageCenterUrl, url);
        }

        [Fact]
        public void MagellanLogDownloadTakesOnlyIssuedTickets()
        {
            WasabiWrapper w = Service.SignIn();
            byte[] bytes;
            string id = Service.Upload(w, Service.NewFolder(w), "l.bin", 10, out bytes);
            // The ticket comes from opening the file, and the log call must leave a record that
            // starts with the method name and holds the ticket.
            string ticket = w.MagellanOpenItem(id, true).DownloadLogInfo;
            Assert.True(w.MagellanLogDownload(ticket, true, 10, DateTime.Now, DateTime.Now, "127.0.0.1", "test", "done", ""));
            Assert.Contains(Service.StandIn.Records, r => r.StartsWith("MagellanLogDownload") && r.Contains(ticket));
            Assert.False(w.MagellanLogDownload("unknown", true, 10, DateTime.Now, DateTime.Now, "127.0.0.1", "test", "done", ""));
            Assert.Equal("BADTICKET", w.ErrorCode);
        }

        [Fact]
        public void UpdateHashesCountsChangedFiles()
        {
            WasabiWrapper w = Service.SignIn("bob", "bob-pass");
            byte[] bytes;
            string id = Service.Upload(w, Service.NewFolder(w), "h.bin", 10, out bytes);
            // The first call expects 0, so every hash it checks must already match when the test
            // starts.
            Assert.Equal(0, w.UpdateHashes());
            // One byte is changed and the file is written straight to its InternalFilePath, which
            // leaves the stored hash stale; UpdateHashes should then count exactly this file,
            // store the new MD5, and find nothing on a second pass.
            bytes[0]++;
            File.WriteAllBytes(w.GetItemInfo(id).InternalFilePath, bytes);
            Assert.Equal(1, w.UpdateHashes());
            Assert.Equal(Service.Md5(bytes), w.GetItemInfo(id).Hash);
            Assert.Equal(0, w.UpdateHashes());
        }
    }
}
