using System;
using System.IO;
using System.Text;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    class QUANT_LEVEL_ID
    {
        public QUANT_LEVEL_ID()
        {
            token_form = 0;
        }
        public QUANT_LEVEL_ID(UInt32 u32)
        {
            token_form = u32;
        }
        public QUANT_LEVEL_ID(string str)
        {
            System.Text.Encoding encoding = new ASCIIEncoding();
            string_form = encoding.GetBytes(str);
        }
        public void GetID(out string rID)
        {
            System.Text.Encoding encoding = new ASCIIEncoding();
            string buf = encoding.GetString(string_form);
            StringBuilder sb = new StringBuilder(string_form.Length);
            for (int i = 0; i < buf.Length; i++)
            {
                if (0 == buf[i])
                    break;
                else
                    sb.Append(buf[i]);
            }
            rID = sb.ToString();
        }
        public bool IsEmpty()
        {
            return (0 == token_form);
        }

        public void Empty()
        {
            token_form = 0;
        }

        public static bool operator ==(QUANT_LEVEL_ID one, QUANT_LEVEL_ID two)
        {
            return one.token_form == two.token_form;
        }

        public static bool operator !=(QUANT_LEVEL_ID one, QUANT_LEVEL_ID two)
        {
            return !(one.token_form == two.token_form);
        }


        public static explicit operator QUANT_LEVEL_ID(UInt32 ul)
        {
            return new QUANT_LEVEL_ID(ul);
        }

        public static explicit operator QUANT_LEVEL_ID(string strLevelID)
        {
            return new QUANT_LEVEL_ID(strLevelID);
        }

        UInt32 token_form
        {
            get { return System.BitConverter.ToUInt32(string_form, 0); }
            set { string_form = System.BitConverter.GetBytes(value); }
        }
        byte[] string_form = new byte[4];
        static internal Int32 GetSize()
        {
            return 4;
        }
        public override int GetHashCode()
        {
            return (int)token_form;
        }
        public override bool Equals(Object obj)
        {
            if (null == obj || this.GetType() != obj.GetType()) 
                return false;
            QUANT_LEVEL_ID id = obj as QUANT_LEVEL_ID;
            return (id.token_form == token_form);
        }
        internal void ReadPre_D_00_00_File(BinaryReader br)
        {
            this.string_form = br.ReadBytes(this.string_form.Length);
        }

        internal void Read2002File(BinaryReader br)
        {
            ReadPre_D_00_00_File(br);
        }
    }
}
