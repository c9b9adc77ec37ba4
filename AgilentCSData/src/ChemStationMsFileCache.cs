using System.Collections.Concurrent;
using Agilent.MassSpectrometry.MSDChem;

namespace AgilentCSData;

/// <summary>
/// One open reader a ChemStation MS file, shared by every read of that path. Reads of one file
/// take turns; a file written again since it was opened is opened anew.
/// </summary>
public static class ChemStationMsFileCache
{
    private static readonly ConcurrentDictionary<string, Entry> Entries = new(StringComparer.OrdinalIgnoreCase);

    public static Entry Get(string msFilePath) =>
        Entries.GetOrAdd(Path.GetFullPath(msFilePath), path => new Entry(path));

    public sealed class Entry
    {
        private readonly string _path;
        private readonly object _gate = new();
        private MSDChemDataMSFile? _file;
        private DateTime _writeTime;

        internal Entry(string path) => _path = path;

        public T Read<T>(Func<MSDChemDataMSFile, T> read)
        {
            lock (_gate)
                return read(Open());
        }

        public void Read(Action<MSDChemDataMSFile> read)
        {
            lock (_gate)
                read(Open());
        }

        /// <summary>Throws <see cref="IOException"/> when the file cannot be opened.</summary>
        private MSDChemDataMSFile Open()
        {
            DateTime writeTime = File.GetLastWriteTimeUtc(_path);
            if (_file is not null && writeTime == _writeTime)
                return _file;

            _file?.Close();
            _file = null;
            var file = new MSDChemDataMSFile();
            if (!file.OpenRead(_path))
                throw new IOException("Cannot open " + _path);
            _file = file;
            _writeTime = writeTime;
            return file;
        }
    }
}
