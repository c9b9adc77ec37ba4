/*
 * Describes what chromatogram to extract, as public fields plus preset factories. Each factory
 * starts from the defaults set by Clear, then overrides the kind, MS level, scan type and
 * polarity, leaving all five windows Empty.
 */
namespace GalriRel
{
    public sealed class ChromRequest
    {
        public int Kind;
        public int Level;
        public int ScanType;
        public int Polarity;
        public Window Precursor;
        public Window Product;
        public Window Time;
        public Window CollisionEnergy;
        public Window FragmentorVoltage;

        public ChromRequest()
        {
            // Calling Clear here makes a new request identical to a reset one.
            Clear();
        }

        /// <summary>
        /// Resets every field, so a reused request keeps no windows from earlier use.
        /// </summary>
        public void Clear()
        {
            Kind = ChromKind.Tic;
            Level = MsLevel.All;
            // The type is qualified because the field named ScanType hides the ScanType type
            // inside this class.
            ScanType = GalriRel.ScanType.All;
            Polarity = 3;

            Precursor = Window.Empty;
            Product = Window.Empty;
            Time = Window.Empty;
            CollisionEnergy = Window.Empty;
            FragmentorVoltage = Window.Empty;
        }

        public static ChromRequest Sim()
        {
            var r = new ChromRequest();
            r.Kind = ChromKind.Eic;
            r.Level = MsLevel.Ms;
            r.ScanType = GalriRel.ScanType.Sim;
            r.Polarity = 0;
            return r;
        }

        public static ChromRequest Scan()
        {
            var r = new ChromRequest();
            r.Kind = ChromKind.Eic;
            r.Level = MsLevel.Ms;
            r.ScanType = GalriRel.ScanType.Scan;
            r.Polarity = 0;
            return r;
        }

        public static ChromRequest Mrm()
        {
            var r = new ChromRequest();
            r.Kind = ChromKind.Mrm;
            r.Level = MsLevel.MsMs;
            r.ScanType = GalriRel.ScanType.Mrm;
            r.Polarity = 0;
            return r;
        }

        public static ChromRequest Tic(int scanType)
        {
            var r = new ChromRequest();
            r.Kind = ChromKind.Tic;
            // Tic(ScanType.Mrm) gets level MsMs; any other scan type, for example Sim, gets level
            // Ms.
            r.Level = scanType == GalriRel.ScanType.Mrm ? MsLevel.MsMs : MsLevel.Ms;
            r.ScanType = scanType;
            r.Polarity = 0;
            return r;
        }
    }
}
