/*
 * Tests the hash and file helpers: hashes of the fixed input "abc", a file hash that becomes null
 * once the file is deleted, rejection of a path that leaves the application folder, and the
 * failure result of TryFileDelete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MyLibrary;
using Xunit;

namespace Updater.Tests
{
    public class MyLibraryTests
    {
        [Fact]
        public void Hashes_match_known_values()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Crypto.SHA1Hex("abc"));

            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypto.Md5Hex(fileName));
            File.Delete(fileName);
            // The file was just deleted, so the hash of a missing file must come back as null
            // rather than throw.
            Assert.Null(Crypto.Md5Hex(fileName));
        }

        [Fact]
        public void UpdateFile_refuses_a_file_outside_the_application_folder()
        {
            var files = new Dictionary<string, KeyValuePair<long, string>>
            {
                { ".." + Path.DirectorySeparatorChar + "outside.txt", new KeyValuePair<long, string>(1, "x") }
            };
            // The ".." prefix points above the application folder. The fetch delegate throws a
            // plain Exception, and Assert.Throws needs the exact type, so the test fails if
            // UpdateFile starts fetching before it rejects the name.
            Assert.Throws<InvalidDataException>(() => FileExt.UpdateFile(files, (p, s) => { },
                (name, position) => throw new Exception("fetched " + name)));
        }

        [Fact]
        public void TryFileDelete_returns_the_exception_when_delete_fails()
        {
            // Папку нельзя удалить как файл
            Assert.False(FileExt.TryFileDelete(Path.GetTempPath(), out var exception));
            Assert.NotNull(exception);
        }
    }
}
