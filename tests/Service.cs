using System;
using System.IO;
using MeldaRix.Services;
using Xunit;

namespace MeldaRix.Services.Tests
{
    /// <summary>One stand-in of the service for the whole test run, and wrappers pointed at it.</summary>
    static class Service
    {
        public static readonly MeldaRix.StandIn.StandIn StandIn = new MeldaRix.StandIn.StandIn();

        public static WasabiWrapper Connect()
        {
            WasabiWrapper w = new WasabiWrapper();
            w.ConfigureWasabi("acme");
            w.wasabi.Url = StandIn.Url + "wasabi/wasabi.asmx";
            return w;
        }

        public static WasabiWrapper SignIn(string username = "alice", string password = "alice-pass")
        {
            WasabiWrapper w = Connect();
            w.Authenticate("DEMOAPP", "demo-auth-string", username, password);
            Assert.True(w.Success, w.ErrorMessage);
            return w;
        }

        /// <summary>A new folder under the root, so that each test has its own.</summary>
        public static string NewFolder(WasabiWrapper w)
        {
            return w.CreateFolderIfNecessary("/", Guid.NewGuid().ToString("N"));
        }

        public static string LocalFile(int size, out byte[] bytes)
        {
            bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>Uploads a new local file of random bytes with SendFile; gives the new file's ID.</summary>
        public static string Upload(WasabiWrapper w, string folder, string name, int size, out byte[] bytes)
        {
            string id = w.SendFile(LocalFile(size, out bytes), name, folder, "", "", false, false, false, "test", null);
            Assert.True(w.Success, w.ErrorMessage);
            return id;
        }

        public static string Md5(byte[] data)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }
    }
}
