/*
 * Contract for a ChemStation data file that exposes its instrument name as read-only text.
 */
using System;

namespace Agilent.MassSpectrometry.MSDChem
{
   public interface IChemStationDataFile
   {
      String InstrumentName
      {
         get;
      }
   }
}
