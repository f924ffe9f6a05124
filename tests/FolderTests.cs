/*
 * Checks folder creation, deletion, listing and item lookup. Each test makes a folder with a
 * random name under the root, builds a small tree in it, and compares the wrapper's answers by
 * name, ID and path.
 */
using System.Linq;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class FolderTests
    {
        [Fact]
        public void CreateFolderIfNecessaryThenDeleteFolder()
        {
            WasabiWrapper w = Service.SignIn();
            string top = Service.NewFolder(w);
            // Success is checked here because NewFolder itself asserts nothing.
            Assert.True(w.Success, w.ErrorMessage);
            string inner = w.CreateFolderIfNecessary(top, "Inner");
            // A second call with the same name gives the existing folder's ID instead of making a
            // new one.
            Assert.Equal(inner, w.CreateFolderIfNecessary(top, "Inner"));
            // With true, a folder that still has content is refused with NOTEMPTY; with false the
            // folder is deleted, and Inner goes with it, as the NOTFOUND below shows.
            Assert.False(w.DeleteFolder(top, true));
            Assert.Equal("NOTEMPTY", w.ErrorCode);
            Assert.True(w.DeleteFolder(top, false));
            w.GetItemInfo(inner);
            Assert.Equal("NOTFOUND", w.ErrorCode);
        }

        [Fact]
        public void ListingsOfATree()
        {
            WasabiWrapper w = Service.SignIn();
            string top = Service.NewFolder(w);
            string a = w.CreateFolderIfNecessary(top, "A");
            w.CreateFolderIfNecessary(a, "A1");
            w.CreateFolderIfNecessary(top, "B");
            byte[] bytes;
            string file = Service.Upload(w, a, "f.txt", 1000, out bytes);

            Assert.Equal(new[] { "A", "B" }, w.GetDirectory(top, false, false).Select(e => e.Name));
            // Recursive listings put a folder's contents right after it, depth first, and
            // GetDirectoryEx includes files.
            Assert.Equal(new[] { "A", "A1", "f.txt", "B" }, w.GetDirectoryEx(top, true, false).Select(e => e.Name));
            // With the third argument true, the same recursive walk leaves out f.txt.
            Assert.Equal(new[] { "A", "A1", "B" }, w.GetDirectory(top, true, true).Select(e => e.Name));
            // Entry 0 is A; its FileCount of 1 counts f.txt, and its ProgenyEditDateUtcTicks
            // equals the upload time of that only file below it.
            DirectoryEntry2 a2 = w.GetDirectory2(top, false, false)[0];
            Assert.Equal(1, a2.FileCount);
            Assert.Equal(w.GetItemInfo(file).UploadedDateUtcTicks, a2.ProgenyEditDateUtcTicks);
        }

        [Fact]
        public void ItemInfoByIDAndByPath()
        {
            WasabiWrapper w = Service.SignIn();
            string top = Service.NewFolder(w);
            string id = w.CreateFolderIfNecessary(top, "Docs");
            // Paths are joined with '/', and GetItemInfo accepts either an ID or such a path.
            string path = w.GetItemInfo(top).RelPath + "/Docs";
            Assert.Equal(path, w.GetItemInfo(id).RelPath);
            Assert.Equal(id, w.GetItemInfo(path).ID);
            Assert.Equal(top, w.GetItemInfoByPath(path).ParentID);
            Assert.Equal("folder", w.GetItemInfoByID(id).Type);
            Assert.Equal(path, w.GetItemInfo2(path).RelPath);
            Assert.Equal(0, w.GetItemInfoByID2(id).FileCount);
            Assert.True(w.Success, w.ErrorMessage);
            // A missing path fails with NOTFOUND and a message that quotes the path asked for.
            w.GetItemInfo(path + "/Missing");
            Assert.False(w.Success);
            Assert.Equal("NOTFOUND", w.ErrorCode);
            Assert.Equal("No item " + path + "/Missing", w.ErrorMessage);
        }
    }
}
