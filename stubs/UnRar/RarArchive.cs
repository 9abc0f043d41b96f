// Stand-in for the UnRar library (no registry serves it): the members the program calls,
// handed on to the SharpCompress package, which does the reading and the extracting.
using System.Collections.Generic;
using System.Linq;
using UnRar.Common;
using SharpRar = SharpCompress.Archives.Rar.RarArchive;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace UnRar.Common
{
    [System.Flags]
    public enum RarOptions
    {
        None = 0,
        GiveDirectoryEntries = 1
    }

    [System.Flags]
    public enum ExtractOptions
    {
        None = 0,
        ExtractFullPath = 1,
        Overwrite = 2
    }
}

namespace UnRar.Archive
{
    public class RarArchive : System.IDisposable
    {
        private readonly SharpRar _arsiv;

        private RarArchive(string path, RarOptions options)
        {
            _arsiv = SharpRar.Open(path);
            Entries = _arsiv.Entries
                .Where(e => !e.IsDirectory || (options & RarOptions.GiveDirectoryEntries) != 0)
                .Select(e => new RarArchiveEntry(e)).ToList();
        }

        public ICollection<RarArchiveEntry> Entries { get; private set; }

        public static RarArchive Open(string path)
        {
            return new RarArchive(path, RarOptions.None);
        }

        public static RarArchive Open(string path, RarOptions options)
        {
            return new RarArchive(path, options);
        }

        /// <summary>Releases the archive file.</summary>
        public void Dispose()
        {
            _arsiv.Dispose();
        }
    }

    public class RarArchiveEntry
    {
        private readonly IArchiveEntry _entry;

        internal RarArchiveEntry(IArchiveEntry entry)
        {
            _entry = entry;
        }

        /// <summary>The entry's path inside the archive.</summary>
        public string FilePath { get { return _entry.Key; } }

        public bool IsDirectory { get { return _entry.IsDirectory; } }

        /// <summary>The entry's CRC32; 0 for a folder.</summary>
        public uint Crc { get { return _entry.IsDirectory ? 0 : (uint)_entry.Crc; } }

        public void WriteToFile(string path, ExtractOptions options)
        {
            _entry.WriteToFile(path, new ExtractionOptions
            {
                ExtractFullPath = (options & ExtractOptions.ExtractFullPath) != 0,
                Overwrite = (options & ExtractOptions.Overwrite) != 0
            });
        }
    }
}
