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
            // Construction and Clear share one set of defaults, so a cleared request matches a new
            // one.
            Clear();
        }

        public void Clear()
        {
            Kind = 5;
            Level = 0;
            ScanType = 7951;
            Polarity = 3;

            Precursor = Window.Empty;
            Product = Window.Empty;
            Time = Window.Empty;
            CollisionEnergy = Window.Empty;
            FragmentorVoltage = Window.Empty;
        }

        public static ChromRequest Sim()
        {
            // Presets set only the four scalar fields. Every range stays Window.Empty from Clear.
            var r = new ChromRequest();
            r.Kind = 7;
            r.Level = 1;
            r.ScanType = 2;
            r.Polarity = 0;
            return r;
        }

        public static ChromRequest Scan()
        {
            var r = new ChromRequest();
            r.Kind = 7;
            r.Level = 1;
            r.ScanType = 1;
            r.Polarity = 0;
            return r;
        }

        public static ChromRequest Mrm()
        {
            var r = new ChromRequest();
            r.Kind = 10;
            r.Level = 2;
            r.ScanType = 256;
            r.Polarity = 0;
            return r;
        }

        public static ChromRequest Tic(int scanType)
        {
            var r = new ChromRequest();
            r.Kind = 5;
            // Scan type 256 gets MS level 2, the same pairing Mrm uses. Any other value, such as 1
            // or 2, gets level 1.
            r.Level = scanType == 256 ? 2 : 1;
            r.ScanType = scanType;
            r.Polarity = 0;
            return r;
        }
    }
}
