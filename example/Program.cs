using System;
using System.IO;
using MeldaRix.Services;

namespace MeldaRix.Example
{
    /// <summary>
    /// Signs in to the service at the address given (the stand-in in stubs/, with its demo user),
    /// makes a folder, uploads a file into it and lists the folder.
    /// Usage: Example.exe http://127.0.0.1:8480/ FILE
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Example.exe SERVICE-ADDRESS FILE");
                return 2;
            }
            WasabiWrapper w = new WasabiWrapper();
            w.ConfigureWasabi("acme");
            w.wasabi.Url = args[0].TrimEnd('/') + "/wasabi/wasabi.asmx";
            w.Authenticate("DEMOAPP", "demo-auth-string", "alice", "alice-pass");
            if (!Check(w, "Authenticate"))
                return 1;
            string folder = w.CreateFolderIfNecessary("/", "Example");
            if (!Check(w, "CreateFolderIfNecessary"))
                return 1;
            w.SendFile(args[1], Path.GetFileName(args[1]), folder, "", "", false, false, true, "example", null);
            if (!Check(w, "SendFile"))
                return 1;
            DirectoryEntry[] entries = w.GetDirectory(folder, false, false);
            if (!Check(w, "GetDirectory"))
                return 1;
            foreach (DirectoryEntry e in entries)
                Console.WriteLine("{0}  {1} bytes  md5 {2}", e.RelPath, e.SizeBytes, e.Hash);
            return 0;
        }

        static bool Check(WasabiWrapper w, string call)
        {
            if (!w.Success)
                Console.WriteLine("{0} failed: {1} {2}", call, w.ErrorCode, w.ErrorMessage);
            return w.Success;
        }
    }
}
