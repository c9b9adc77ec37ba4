using System.Text;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// The role is stored as a signed number, so the target compound is -1 and not the next number
    /// after the others.
    /// </summary>
    public enum QuantDatabaseCompoundRoles
    {
        QUANT_ROLE_TARGET_COMPOUND = -1,
        QUANT_ROLE_ISTD = 1,
        QUANT_ROLE_SEMIQUANT = 0
    }

    public class QDB
    {
        /// <summary>
        /// The format version codes are compared with the short read at offset 0x26 in Load to
        /// choose a reader. Any code not listed here falls through to the current format.
        /// </summary>
        internal static short QUANT_DB_3_7_VERSION_CODE = 3;
        internal static short QUANT_DB_3_75_VERSION_CODE = 4;
        internal static short QUANT_DB_4_VERSION_CODE = 5;
        internal static short QUANT_DB_2009_VERSION_CODE = 2009;
        internal static short QUANT_INT_PARAM_FILE_LENGTH = 12;
        internal static short QUANT_USER_STRING_MAX = 20;
        /// <summary>
        /// This number is written as the version word ahead of the class name on Save.
        /// </summary>
        internal static short QDB_CURRENT_VERSION_NUMBER = 2009;

        // Bytes taken by a fixed-length wide character field of the given number of characters.
        internal static int GetConstantSizeUnicodeUInt16(int characters) => characters * sizeof(UInt16);

        // Writes a string as a wide character string preceded by a byte order mark
        // and a length prefix.
        internal static void WriteCStringW(BinaryWriter bw, string stringToWrite)
        {
            int i;
            // The mark is written as a ushort, so it goes out in the writer's little-endian byte
            // order.
            ushort byteOrderMark = 0xFEFF;
            bw.Write(byteOrderMark);
            // A null string and an empty string both give a length of zero, so only the mark and a
            // zero length byte are written.
            int length = string.IsNullOrEmpty(stringToWrite) ? 0 : stringToWrite.Length;
            bw.Write((byte)0xFF);
            // Lengths under 255 fit in one byte after a single 0xFF. Longer ones get a second 0xFF
            // and then a 16-bit length, as a length byte of 0xFF would read as that second marker.
            if (255 > length)
            {
                bw.Write((byte)length);
            }
            else if (65536 > length)
            {
                bw.Write((byte)0xFF);
                bw.Write((ushort)length);
            }
            for (i = 0; i < length; i++)
            {
                // Each char goes through the writer's encoding, which Save sets to Unicode.
                bw.Write(stringToWrite[i]);
            }
        }

        // Reads a wide character string written by WriteCStringW.
        internal static string ReadCStringW(BinaryReader br)
        {
            // The byte order mark is skipped without checking it.
            br.ReadUInt16();
            int i;
            byte lengthByte = 0;
            int length = 0;
            StringBuilder sb = new StringBuilder();
            short markerCount = 0;
            // Up to two 0xFF bytes decide the length form. After a single 0xFF the next byte is the
            // short length; after two, the 16-bit length follows, whatever its bytes are.
            while (2 > markerCount && 0xFF == (lengthByte = br.ReadByte()))
            {
                markerCount++;
            }
            if (1 == markerCount)
            {
                length = lengthByte;
            }
            else if (2 == markerCount)
            {
                // The 16-bit length follows little-endian, as WriteCStringW writes it: bytes 0x2C
                // then 0x01 give 44 + 256 * 1 = 300.
                length = br.ReadUInt16();
            }
            // A first byte other than 0xFF leaves the length at zero, so an empty string is returned.
            for (i = 0; i < length; i++)
            {
                sb.Append(br.ReadChar());
            }
            return sb.ToString();
        }
    }
}
