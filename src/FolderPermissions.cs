/*
 * Wraps an integer bit mask and exposes each of its ten low bits as a read-only boolean flag.
 */
namespace MeldaRix.Services
{
    public class FolderPermissions
    {
        int value;
        public FolderPermissions()
        {
            // Zero sets no bits, so every flag, IsValid included, reads false.
            this.value = 0;
        }
        public FolderPermissions(int permissionsInt)
        {
            this.value = permissionsInt;
        }
        /// <summary>
        /// Each getter masks one power-of-two bit; for example, a value of 5 (1 + 4) makes
        /// CanDownload and CanView true and the rest false.
        /// </summary>
        public bool CanDownload{ get { return ((value & 1) > 0); } }
        public bool CanUpload { get { return ((value & 2) > 0); } }
        public bool CanView { get { return ((value & 4) > 0); } }
        public bool CanDelete { get { return ((value & 8) > 0); } }
        public bool CanManagePermissions { get { return ((value & 16) > 0); } }
        public bool NotifyOnDownload { get { return ((value & 32) > 0); } }
        public bool NotifyOnUpload { get { return ((value & 64) > 0); } }
        public bool IsHidden { get { return ((value & 128) > 0); } }
        public bool IsOwner { get { return ((value & 256) > 0); } }
        public bool IsValid { get { return ((value & 512) > 0); } }

    }
}
