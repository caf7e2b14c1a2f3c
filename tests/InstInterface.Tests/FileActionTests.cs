using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using InstInterface.InstallerActions;
using Xunit;

namespace InstInterface.Tests
{
    public class FileActionTests : TestBase
    {
        private class UnseekableStream : MemoryStream
        {
            public override bool CanSeek => false;
        }

        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(Dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ExtractFilesActionExtractsAZipFileRegistersAndUndoes()
        {
            string zip = MakeZip("product.zip", "readme.txt", "docs/", "docs/guide.txt");
            var action = Run(new ExtractFilesAction { ArchivePath = zip, TargetDir = Dir + @"\out\", NeedRegister = true });

            Assert.Equal("docs/guide.txt", File.ReadAllText(Path.Combine(Dir, "out/docs/guide.txt")));
            Assert.Contains(Path.Combine(Dir, "out/readme.txt"), RecordedFiles());

            action.Undo();

            Assert.False(Directory.Exists(Path.Combine(Dir, "out")));
            Assert.Equal("", RecordValue());

            // A streamed archive, whose entry sizes follow the data, that another reader holds open.
            string text = new string('x', 100000), big = Path.Combine(Dir, "big.zip");
            var streamed = new UnseekableStream();
            using (var output = new ZipOutputStream(streamed))
            {
                output.PutNextEntry(new ZipEntry("big.txt"));
                output.Write(Encoding.UTF8.GetBytes(text), 0, text.Length);
            }
            File.WriteAllBytes(big, streamed.ToArray());
            using (File.OpenRead(big))
                Run(new ExtractFilesAction { ArchivePath = big, TargetDir = Dir + @"\big" });
            Assert.Equal(text, File.ReadAllText(Path.Combine(Dir, "big/big.txt")));
        }

        [Fact]
        public void ExtractFilesActionReadsAnEmbeddedResourceOrItsStream()
        {
            Run(new ExtractFilesAction { ArchiveResource = "TestArchive.zip", TargetDir = Dir + @"\flat", FilesOnly = true });
            Run(new ExtractFilesAction { ArchiveResource = "TestArchive.zip", TargetDir = Dir + @"\stream", FromStream = true });

            Assert.Equal("b\n", File.ReadAllText(Path.Combine(Dir, "flat/b.txt")));
            Assert.Equal("b\n", File.ReadAllText(Path.Combine(Dir, "stream/sub/b.txt")));
        }

        [Fact]
        public void ExtractFilesActionRefusesEntriesOutsideTargetDirAndOverwritesOnlyWhenAsked()
        {
            Run(new ExtractFilesAction { ArchivePath = MakeZip("evil.zip", "../evil.txt"), TargetDir = Dir + @"\out" }, false);
            Assert.False(File.Exists(Path.Combine(Dir, "evil.txt")));
            Assert.NotEmpty(Processor.Errors);

            string old = Write("keep/readme.txt", "old");
            string zip = MakeZip("new.zip", "readme.txt");
            Run(new ExtractFilesAction { ArchivePath = zip, TargetDir = Dir + @"\keep" });
            Assert.Equal("old", File.ReadAllText(old));
            Run(new ExtractFilesAction { ArchivePath = zip, TargetDir = Dir + @"\keep", Overwrite = true });
            Assert.Equal("readme.txt", File.ReadAllText(old));
        }

        [Fact]
        public void CopyFileActionCopiesAndUndoes()
        {
            var action = Run(new CopyFileAction { FilePath = Write("a.txt", "a"), CopyFilePath = Dir + @"\b.txt" });
            Assert.Equal("a", File.ReadAllText(Path.Combine(Dir, "b.txt")));

            action.Undo();

            Assert.False(File.Exists(Path.Combine(Dir, "b.txt")));
        }

        [Fact]
        public void CopyFolderActionCopiesTheTreeAndUndoes()
        {
            Write("src/a.txt", "a");
            Write("src/sub/b.txt", "b");
            var action = Run(new CopyFolderAction { FolderPath = Dir + @"\src\", CopyFolderPath = Dir + @"\dst" });

            Assert.Equal("b", File.ReadAllText(Path.Combine(Dir, "dst/sub/b.txt")));

            action.Undo();

            Assert.False(Directory.Exists(Path.Combine(Dir, "dst")));
        }

        [Fact]
        public void CopyFolderActionFollowsItsListsOverwriteAndSubfolderRules()
        {
            foreach (string name in new[] { "a.txt", "b.txt", "c.txt", "sub/d.txt" })
                Write("src/" + name, "new");
            Write("white/a.txt", "old");
            Run(new CopyFolderAction { FolderPath = Dir + @"\src\", CopyFolderPath = Dir + @"\white", WhiteList = new List<string> { "a.txt", "b.txt" }, NotCopySubDirectories = true });
            Run(new CopyFolderAction { FolderPath = Dir + @"\src\", CopyFolderPath = Dir + @"\black", BlackList = new List<string> { "a.txt" }, Overwrite = true });

            Assert.Equal(new[] { "a.txt", "b.txt" }, Names("white"));
            Assert.Equal("old", File.ReadAllText(Path.Combine(Dir, "white/a.txt")));
            Assert.False(Directory.Exists(Path.Combine(Dir, "white/sub")));
            Assert.Equal(new[] { "b.txt", "c.txt" }, Names("black"));
            Assert.True(File.Exists(Path.Combine(Dir, "black/sub/d.txt")));
        }

        private string[] Names(string folder)
        {
            string[] names = Directory.GetFiles(Path.Combine(Dir, folder));
            for (int i = 0; i < names.Length; i++)
                names[i] = Path.GetFileName(names[i]);
            System.Array.Sort(names);
            return names;
        }

        [Fact]
        public void CopyFilesActionCopiesRelativeMissingAndRenamedFilesRegistersAndUndoes()
        {
            Write("src/a.txt", "a");
            Write("src/sub/b.txt", "b");
            Write("src/sub/deep/c.txt", "c");
            var action = Run(new CopyFilesAction
            {
                SourceDir = Dir + @"\src",
                TargetDir = Dir + @"\dst",
                RelativePathList = new List<FileSystemInfo> { new DirectoryInfo("sub"), new DirectoryInfo("sub/deep"), new FileInfo("a.txt"), new FileInfo(@"sub\b.txt"), new FileInfo("sub/deep/c.txt"), new FileInfo("gone.txt") },
                RelativeMissList = new List<FileSystemInfo> { new FileInfo("gone.txt") },
                WithRenameList = new List<CopyFilesAction.FileWithRename> { new CopyFilesAction.FileWithRename { FileInfo = new FileInfo("a.txt"), NewName = "renamed.txt" } },
                NeedRegister = true
            });

            Assert.Equal("b", File.ReadAllText(Path.Combine(Dir, "dst/sub/b.txt")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(Dir, "dst/sub/deep/c.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(Dir, "dst/renamed.txt")));
            Assert.Contains(Path.Combine(Dir, "dst/a.txt"), RecordedFiles());

            action.Undo();

            Assert.False(Directory.Exists(Path.Combine(Dir, "dst")));
            Assert.Equal("", RecordValue());
        }

        [Fact]
        public void BackupFilesActionBacksUpAndUndoPutsBack()
        {
            string replaced = Write("kept/b.txt", "b");
            string file = Write("data/a.txt", "a");
            string folder = Path.Combine(Dir, "data/empty");
            Directory.CreateDirectory(folder);
            var action = Run(new BackupFilesAction
            {
                BackupDirectory = Path.Combine(Dir, "backup"),
                SourcePathList = new List<FileSystemInfo> { new FileInfo(replaced), new FileInfo(file), new DirectoryInfo(folder) }
            });
            Assert.Equal("a", File.ReadAllText(Path.Combine(Dir, "backup") + file.Remove(0, 2)));

            Directory.Delete(Path.Combine(Dir, "data"), true);
            File.WriteAllText(replaced, "replaced");
            action.Undo();

            Assert.Equal("b", File.ReadAllText(replaced));
            Assert.Equal("a", File.ReadAllText(file));
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void SaveActionsWriteTheirBytesAndUndoDeletes()
        {
            var save = Run(new SaveFileAction { SavePath = Dir + @"\saved.bin", FileContent = new byte[] { 1, 2 } });
            var fromResource = Run(new SaveFileFromResourceAction { ResourceName = "TestArchive.zip", FilePath = Dir + @"\res.zip", NeedRegister = true });

            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(Dir, "saved.bin")));
            Assert.Equal(InstResources.ResourcesProvider.GetResource("TestArchive.zip"), File.ReadAllBytes(Path.Combine(Dir, "res.zip")));
            Assert.Contains(Path.Combine(Dir, "res.zip"), RecordedFiles());

            save.Undo();
            fromResource.Undo();

            Assert.False(File.Exists(Path.Combine(Dir, "saved.bin")));
            Assert.False(File.Exists(Path.Combine(Dir, "res.zip")));
            Assert.Equal("", RecordValue());
        }

        [Fact]
        public void RecordedFilesAreListedAndRemoved()
        {
            string file = Write("app/sub/deep/f.txt", "f");
            var paths = new List<FileSystemInfo>
            {
                new DirectoryInfo(Path.Combine(Dir, "app")), new DirectoryInfo(Path.Combine(Dir, "app/sub")),
                new DirectoryInfo(Path.Combine(Dir, "app/sub/deep")), new FileInfo(file)
            };
            Run(new RegisterFilesAction { FileList = paths });

            var list = Run(new GetFileListAction()).PathList;
            Assert.Contains(file, list.ConvertAll(info => info.FullName));
            Run(new RemoveFilesAction { PathList = list });

            Assert.False(Directory.Exists(Path.Combine(Dir, "app")));
        }
    }
}
