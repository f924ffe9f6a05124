using System.IO;
using System.Text;

namespace MeldaRix.Services
{
    /// <summary>
    /// MD5 hashes as 32 lowercase hex digits, as the Storage Center checks them; the hashing itself
    /// is the framework's.
    /// </summary>
    public static class MD5
    {
        public static string BytesToHex(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
        public static string GetString(byte[] data)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return BytesToHex(md5.ComputeHash(data));
        }
        public static string GetStringFromFile(string path)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            using (FileStream stream = File.OpenRead(path))
                return BytesToHex(md5.ComputeHash(stream));
        }
    }

    /// <summary>
    /// An MD5 built up block by block: Initialize, HashCore for each block, then HashFinal once.
    /// </summary>
    public class MD5Managed
    {
        private readonly System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        public void Initialize()
        {
            md5.Initialize();
        }
        public void HashCore(byte[] array, int ibStart, int cbSize)
        {
            md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }
        public byte[] HashFinal()
        {
            md5.TransformFinalBlock(new byte[0], 0, 0);
            return md5.Hash;
        }
    }
}
