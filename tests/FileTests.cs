/*
 * Walks one file through a rename, a same-folder copy, two moves and deletion, checking the folder
 * listings by name after each step and the ErrorCode left by each refused call.
 */
using System.Linq;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class FileTests
    {
        [Fact]
        public void RenameCopyMoveAndDeleteFiles()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            string other = w.CreateFolderIfNecessary(folder, "Other");
            byte[] bytes;
            string id = Service.Upload(w, folder, "a.txt", 50, out bytes);
            Assert.True(w.RenameFile(id, "b.txt"));
            string copy = w.CopySameFolder(id, "c.txt");
            // The expected order puts the subfolder Other before the two files.
            Assert.Equal(new[] { "Other", "b.txt", "c.txt" }, w.GetDirectory(folder, false, false).Select(e => e.Name));
            // The copy must carry the same content hash as the original.
            Assert.Equal(Service.Md5(bytes), w.GetItemInfo(copy).Hash);

            // Renaming onto a name already taken in the folder fails with EXISTS.
            Assert.False(w.RenameFile(id, "c.txt"));
            Assert.Equal("EXISTS", w.ErrorCode);
            Assert.True(w.MoveFile(id, other));
            // The optional third argument renames during the move, so the copy lands as d.txt.
            Assert.True(w.MoveFile(copy, other, "d.txt"));
            Assert.Equal(new[] { "b.txt", "d.txt" }, w.GetDirectory(other, false, false).Select(e => e.Name));
            // Passing the test folder, which holds other, is refused with BADMOVE.
            Assert.False(w.MoveFile(folder, other));
            Assert.Equal("BADMOVE", w.ErrorCode);

            Assert.True(w.DeleteFile(id));
            Assert.Equal(new[] { "d.txt" }, w.GetDirectory(other, false, false).Select(e => e.Name));
            Assert.False(w.DeleteFile(id));
            Assert.Equal("NOTFOUND", w.ErrorCode);
        }
    }
}
