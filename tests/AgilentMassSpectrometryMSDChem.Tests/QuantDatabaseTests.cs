/*
 * Round-trip tests for the quant database and result files, each working in its own temporary
 * folder, which Dispose deletes. Each database test first writes an empty database file with
 * WriteEmptyDatabase, since these tests cannot start from nothing, and loads it through a
 * QUANT_QDB_MEMHANDLE. It then adds compounds made by Compound from the loaded environment, stores
 * the database, and reloads it through a fresh handle with Load. The result-file tests build a
 * QUANT_RSLTFILE_MEMMAP from a loaded database and read it back with a second instance. They also
 * check that a short file is released after loading and that a write to a missing folder throws.
 */
using System.Text;
using Agilent.MassSpectrometry.MSDChem.QDB;

namespace AgilentMassSpectrometryMSDChem.Tests;

public sealed class QuantDatabaseTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("qdb-").FullName;
    /// <summary>
    /// Ends with the separator, because the load and store calls take the folder and a bare file
    /// name as separate arguments.
    /// </summary>
    string Dir => _root + Path.DirectorySeparatorChar;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    // Nothing in the part creates a database file from scratch, so the test writes an empty one in
    // the current layout: the class tag that QUANT_QDB_MEMMAP reads, the environment through its own
    // Serialize, and a compound count of zero.
    void WriteEmptyDatabase(string name, QUANT_ENVIRONMENT env)
    {
        using var w = new BinaryWriter(File.Create(Path.Combine(_root, name)), Encoding.Unicode);
        w.Write((ushort)0xFFFF);
        w.Write((ushort)2009);
        // The 16 is the byte length of the ASCII tag that follows, which is written without a
        // terminator. The 2009 written above is the same value passed to Serialize below.
        w.Write((ushort)16);
        w.Write(Encoding.ASCII.GetBytes("QUANT_QDB_MEMMAP"));
        env.Serialize(w, 2009);
        // A four-byte int zero as the compound count, so the loaded database starts with no
        // entries.
        w.Write(0);
    }

    QUANT_QDB_MEMMAP Load(string name)
    {
        // A fresh handle each time, so the reloaded database cannot share state with the handle
        // that stored it.
        var handle = new QUANT_QDB_MEMHANDLE();
        handle.LoadQuantDatabase(Dir, name);
        return handle.GetQuantDB;
    }

    static QUANT_CPNDENTRY Compound(QUANT_QDB_MEMMAP db, string name)
    {
        // The compound is built from db.env, so any fields it takes from the environment come from
        // the database it will be inserted into.
        QUANT_CPNDENTRY.NewCompound(out QUANT_CPNDENTRY c, db.env);
        c.CompoundName = name;
        return c;
    }

    [Fact]
    public void Stores_and_loads_a_quant_database()
    {
        WriteEmptyDatabase("DA.qdb", new QUANT_ENVIRONMENT { title = "Volatiles", rt_radius = 30000, defUnitsStr = "ng/mL" });
        var handle = new QUANT_QDB_MEMHANDLE();
        handle.LoadQuantDatabase(Dir, "DA.qdb");
        QUANT_QDB_MEMMAP db = handle.GetQuantDB;

        QUANT_CPNDENTRY istd = Compound(db, "Toluene-d8");
        istd.SetQuantRole(QuantDatabaseCompoundRoles.QUANT_ROLE_ISTD, false);
        QUANT_CPNDENTRY target = Compound(db, "Toluene");
        // Qualifier 0 is given m/z 1820 in twentieths and level 0 a concentration of 2.5. Both
        // must survive the store unchanged.
        target.SetQualifierMz20ths(0, 1820);
        target.SetLevelConcentration(0, 2.5);
        db.InsertEntry(istd, 0);
        db.InsertEntry(target, 1);
        // Stores over the same file that was loaded, so the reload below reads only what
        // StoreQuantDatabase wrote.
        handle.StoreQuantDatabase(Dir, "DA.qdb");

        QUANT_QDB_MEMMAP loaded = Load("DA.qdb");
        Assert.Equal(("Volatiles", "ng/mL", 2), (loaded.env.title, loaded.env.defUnitsStr, loaded.GetSizeInEntries()));
        loaded.GetCompoundNumber(0, out QUANT_CPNDENTRY first);
        loaded.GetCompoundNumber(1, out QUANT_CPNDENTRY second);
        Assert.Equal(("Toluene-d8", true), (first.CompoundName, first.IsIstd));
        // RTDeltaLeft and the units name are never set on the compound. The expected 0.5 and
        // "ng/mL" are therefore whatever NewCompound filled in when given this environment, with
        // rt_radius 30000 and defUnitsStr "ng/mL".
        Assert.Equal(("Toluene", 1820, 2.5, 0.5, "ng/mL"),
            (second.CompoundName, second.GetQualifierMz20ths(0), second.GetLevelConcentration(0), second.RTDeltaLeft, second.ConcentrationUnitsName));
    }

    [Fact]
    public void Strings_of_any_length_survive_a_store()
    {
        WriteEmptyDatabase("A.qdb", new QUANT_ENVIRONMENT());
        var handle = new QUANT_QDB_MEMHANDLE();
        handle.LoadQuantDatabase(Dir, "A.qdb");
        // Twenty copies of a 15-character piece make a 300-character name, too long for a one-byte
        // length. The empty name tests the other end of the range.
        string longName = string.Concat(Enumerable.Repeat("Benzo[a]pyrene-", 20));
        handle.GetQuantDB.InsertEntry(Compound(handle.GetQuantDB, longName), 0);
        handle.GetQuantDB.InsertEntry(Compound(handle.GetQuantDB, ""), 1);
        // Stored under a new name, so B.qdb can only contain what the store wrote.
        handle.StoreQuantDatabase(Dir, "B.qdb");

        QUANT_QDB_MEMMAP loaded = Load("B.qdb");
        Assert.Equal([longName, ""], loaded.dbRec.Select(c => c.CompoundName));
    }

    [Fact]
    public void Strings_whose_length_has_a_low_byte_of_255_survive_a_store()
    {
        WriteEmptyDatabase("A.qdb", new QUANT_ENVIRONMENT());
        var handle = new QUANT_QDB_MEMHANDLE();
        handle.LoadQuantDatabase(Dir, "A.qdb");
        // Lengths 255 (0x0FF) and 511 (0x1FF) both have a low byte of 0xFF. The short name after
        // them shows that reading resumes at the right place after each long one.
        string[] names = [new string('C', 255), new string('H', 511), "Toluene"];
        for (int i = 0; i < names.Length; i++)
            handle.GetQuantDB.InsertEntry(Compound(handle.GetQuantDB, names[i]), (short)i);
        handle.StoreQuantDatabase(Dir, "B.qdb");

        Assert.Equal(names, Load("B.qdb").dbRec.Select(c => c.CompoundName));
    }

    [Fact]
    public void An_old_format_database_is_converted_and_stored_in_the_current_format()
    {
        // The older layout is a fixed image: the environment (format code 3 at byte 32), the
        // compound count at byte 1024, and the compound records from byte 2048, each starting
        // with a 40-byte name followed by the first qualifier's m/z in twentieths.
        byte[] image = new byte[2048 + 2048];
        // Every byte not set here stays zero, so the name is zero-padded within its 40-byte field.
        BitConverter.GetBytes((short)3).CopyTo(image, 32);
        BitConverter.GetBytes((ushort)1).CopyTo(image, 1024);
        Encoding.ASCII.GetBytes("Benzene").CopyTo(image, 2048);
        BitConverter.GetBytes((ushort)1561).CopyTo(image, 2048 + 40);
        File.WriteAllBytes(Path.Combine(_root, "OLD.qdb"), image);

        var handle = new QUANT_QDB_MEMHANDLE();
        handle.LoadQuantDatabase(Dir, "OLD.qdb");
        // Storing under a new name and loading that file checks the converted form on its own, not
        // the old image.
        handle.StoreQuantDatabase(Dir, "NEW.qdb");

        QUANT_QDB_MEMMAP loaded = Load("NEW.qdb");
        QUANT_CPNDENTRY c = Assert.Single(loaded.dbRec);
        Assert.Equal(("Benzene", 1561), (c.CompoundName, c.GetQualifierMz20ths(0)));
    }

    [Fact]
    public void Result_file_saves_and_loads_its_records_and_hits()
    {
        WriteEmptyDatabase("DA.qdb", new QUANT_ENVIRONMENT { title = "Volatiles" });
        QUANT_QDB_MEMMAP db = Load("DA.qdb");
        string path = Path.Combine(_root, "DA.res");

        var results = new QUANT_RSLTFILE_MEMMAP(path);
        // The first count argument sets NumberOfResults: here 1, and 2 in the test further down.
        results.InitQuantResult(db, 1, 0, 1, path, false);
        var record = new QUANT_RSLT_FILE_REC { dbEntry = Compound(db, "Toluene") };
        record.rslt.primaryHit.response = 1234.5;
        results.mainResults.Add(record);
        // An alternate hit kept apart from the main records. Its response and tgt_rt must both
        // round-trip.
        results.alternateHits.Add(new QUANT_SINGLE_HIT { response = 99, tgt_rt = 61000 });
        results.Save();

        var loaded = new QUANT_RSLTFILE_MEMMAP(path);
        loaded.Load();
        // The environment title comes from the database given to InitQuantResult, not from
        // anything set on the result file.
        Assert.Equal(("Volatiles", 1, 1), (loaded.header.env.title, loaded.header.NumberOfResults, loaded.header.NumberOfInternalStandards));
        QUANT_RSLT_FILE_REC r = Assert.Single(loaded.mainResults);
        Assert.Equal(("Toluene", 1234.5), (r.dbEntry.CompoundName, r.rslt.primaryHit.response));
        QUANT_SINGLE_HIT hit = Assert.Single(loaded.alternateHits);
        Assert.Equal((99d, 61000u), (hit.response, hit.tgt_rt));
    }

    [Fact]
    public void A_result_file_too_short_to_load_is_not_left_open()
    {
        string path = Path.Combine(_root, "SHORT.res");
        File.WriteAllBytes(path, new byte[16]);
        // A 16-byte file is too short to load, yet Load returns without throwing.
        new QUANT_RSLTFILE_MEMMAP(path).Load();
        // Opening with FileShare.None fails with an IOException if any handle on the file is still
        // open, so this line passing shows Load released it.
        File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }

    [Fact]
    public void A_result_file_is_initialised_under_the_name_given()
    {
        WriteEmptyDatabase("DA.qdb", new QUANT_ENVIRONMENT { title = "Volatiles" });
        string path = Path.Combine(_root, "DA2.res");
        // The instance is constructed for DA.res, but InitQuantResult gets DA2.res and nothing
        // calls Save. Loading DA2.res below shows that the header was written under the name
        // passed in.
        new QUANT_RSLTFILE_MEMMAP(Path.Combine(_root, "DA.res")).InitQuantResult(Load("DA.qdb"), 2, 0, 1, path, false);

        var loaded = new QUANT_RSLTFILE_MEMMAP(path);
        loaded.Load();
        Assert.Equal(("Volatiles", 2), (loaded.header.env.title, loaded.header.NumberOfResults));
    }

    [Fact]
    public void A_result_file_that_cannot_be_written_is_not_reported_as_saved()
    {
        var rslt = new QUANT_RSLTFILE_MEMMAP(Path.Combine(_root, "missing", "DA.res"));
        // The folder "missing" is never created, so Save must surface the exception rather than
        // return as if the file were written.
        Assert.Throws<DirectoryNotFoundException>(rslt.Save);
    }
}
