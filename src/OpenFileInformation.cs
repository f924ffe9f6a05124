/*
 * Builds a local copy of the service's open-file result, deep-copying the item and its child
 * entries, and attaches a permissions mask supplied by the caller.
 */
using MeldaRix.Services.WasabiWS;

namespace MeldaRix.Services
{
    public class OpenFileInformation
    {
        public bool IsFolder;
        public DirectoryEntry Item;
        public string MagellanToken;
        public string PrepXml;
        public string DownloadLogInfo;
        public DirectoryEntry[] Children;
        public FolderPermissions Permissions;
        public OpenFileInformation() { }
        public OpenFileInformation(MeldaRix.Services.WasabiWS.OpenFileInformation ofi)
        {
            this.IsFolder = ofi.IsFolder;
            // A null ofi.Item makes the DirectoryEntry constructor throw, while a null Children
            // array simply stays null.
            this.Item = new DirectoryEntry(ofi.Item);
            this.MagellanToken = ofi.MagellanToken;
            this.PrepXml = ofi.PrepXml;
            this.DownloadLogInfo = ofi.DownloadLogInfo;
            this.Children = DirectoryEntry.CopyArray(ofi.Children);
            // Defaults to no permissions; the two-argument constructor runs this one first and
            // then replaces the value.
            this.Permissions = new FolderPermissions(0);
        }
        public OpenFileInformation(MeldaRix.Services.WasabiWS.OpenFileInformation ofi, int folderPermissions)
            : this(ofi)
        {
            this.Permissions = new FolderPermissions(folderPermissions);
        }
    }
}
