/*
 * Holds a date and time as eight 16-bit fields, in the field order of the Win32 SYSTEMTIME
 * structure, and moves it to and from binary streams. It can be built empty, copied from another
 * instance, or filled from a .NET DateTime. Read and Write use the same field order, so a written
 * record reads back unchanged.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem
{
    class SYSTEMTIME
    {
        internal UInt16 wYear;
        internal UInt16 wMonth;
        internal UInt16 wDayOfWeek;
        internal UInt16 wDay;
        internal UInt16 wHour;
        internal UInt16 wMinute;
        internal UInt16 wSecond;
        internal UInt16 wMilliseconds;

        internal SYSTEMTIME()
        {
        }

        internal SYSTEMTIME(SYSTEMTIME other)
        {
            wYear = other.wYear;
            wMonth = other.wMonth;
            wDayOfWeek = other.wDayOfWeek;
            wDay = other.wDay;
            wHour = other.wHour;
            wMinute = other.wMinute;
            wSecond = other.wSecond;
            wMilliseconds = other.wMilliseconds;
        }

        internal SYSTEMTIME( DateTime dateTime)
        {
            wYear = (UInt16)dateTime.Year;
            wMonth = (UInt16)dateTime.Month;
            // DayOfWeek is stored as its enum number, from Sunday 0 through Saturday 6.
            wDayOfWeek = (UInt16)dateTime.DayOfWeek;
            wDay = (UInt16)dateTime.Day;
            wHour = (UInt16)dateTime.Hour;
            wMinute = (UInt16)dateTime.Minute;
            wSecond = (UInt16)dateTime.Second;
            wMilliseconds = (UInt16)dateTime.Millisecond;
        }

        /// <summary>
        /// Consumes 16 bytes in BinaryReader's little-endian order, with no range checks on the
        /// values.
        /// </summary>
        internal void Read( System.IO.BinaryReader br )
        {
            wYear = br.ReadUInt16();
            wMonth = br.ReadUInt16();
            wDayOfWeek = br.ReadUInt16();
            wDay = br.ReadUInt16();
            wHour = br.ReadUInt16();
            wMinute = br.ReadUInt16();
            wSecond = br.ReadUInt16();
            wMilliseconds = br.ReadUInt16();

        }

        /// <summary>
        /// Writes the same 16 bytes in the same order and byte order that Read expects.
        /// </summary>
        internal void Write( System.IO.BinaryWriter bw )
        {
            bw.Write( wYear);
            bw.Write( wMonth);
            bw.Write( wDayOfWeek);
            bw.Write( wDay);
            bw.Write( wHour);
            bw.Write( wMinute);
            bw.Write( wSecond);
            bw.Write( wMilliseconds);
        }
    }
}
