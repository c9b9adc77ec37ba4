namespace Agilent.MassSpectrometry.MSDChem
{
   /// <summary>
   /// The values are fixed record type codes. The last two appear to combine a high byte with a
   /// base type in the low byte, so 0x0203 carries SIMspectrum 0x03 in its low byte.
   /// </summary>
   public enum SpectralRecordType
   {
      NormalScanSpectrum    = 0x0001,
	  ProfileScanSpectrum   = 0x0002,
	  SIMspectrum           = 0x0003,
      TotalIon              = 0x0004,
      Capture               = 0x0005,
      Rawscan               = 0x0006,
	  SimRamp               = 0x0007,
      SIMPlusScan_Scan      = 0x0101,
      SIMPlusScan_SIM       = 0x0203,
      // Names by acquisition kind, as readers classify a spectrum. The Alt scan names and
      // SimCentroid are the SIM+Scan codes (a high byte over the base type, as above).
      ScanCentroid          = NormalScanSpectrum,
      ScanProfile           = ProfileScanSpectrum,
      ScanCentroidAlt       = SIMPlusScan_Scan,
      ScanProfileAlt        = 0x0102,
      Sim                   = SIMspectrum,
      SimCentroid           = SIMPlusScan_SIM,
      SimProfile            = SimRamp
   }
}
