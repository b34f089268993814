// Replacement for the outside CraftyCompress library, which no registry serves. It holds only
// the members that Launchie calls and hands the zip reading to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftyCompress.Archive.Zip;

namespace CraftyCompress.Archive {
    public static class ArchiveFactory {
        public static ZipArchive Open(string filePath) {
            return new ZipArchive(System.IO.Compression.ZipFile.OpenRead(filePath));
        }
    }
}

namespace CraftyCompress.Archive.Zip {
    public class ZipArchive : IDisposable {
        private readonly System.IO.Compression.ZipArchive _zip;

        public ZipArchive(System.IO.Compression.ZipArchive zip) {
            _zip = zip;
            Entries = zip.Entries.Select(e => new ZipArchiveEntry(e)).ToList();
        }

        public IReadOnlyList<ZipArchiveEntry> Entries { get; }

        public void Dispose() {
            _zip.Dispose();
        }
    }

    public class ZipArchiveEntry {
        private readonly System.IO.Compression.ZipArchiveEntry _entry;

        public ZipArchiveEntry(System.IO.Compression.ZipArchiveEntry entry) {
            _entry = entry;
        }

        public string FilePath => _entry.FullName;

        public bool IsDirectory => _entry.FullName.EndsWith("/") || _entry.FullName.EndsWith("\\");

        public long Size => _entry.Length;

        public Stream OpenEntryStream() {
            return _entry.Open();
        }
    }
}
