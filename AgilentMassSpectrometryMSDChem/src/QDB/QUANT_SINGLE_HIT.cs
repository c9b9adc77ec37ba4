/*
 * Holds one candidate peak hit for a quantitated compound: retention times, response, determined
 * amount, three qualifier ion slots, integration limits, baselines and two ranking keys. Its
 * fields map onto fixed little-endian binary layouts. Serialize and Read2002Format share one
 * 194-byte layout. ReadPre_D_00_00_Format reads only the leading 122 bytes of it, and
 * ReadD_00_00_Format reads those 122 bytes and then steps over 72 more. Size, GetPre_D_00_00_Size
 * and Get2002Size report those byte counts, and CompareTo ranks hits so that an ascending sort
 * puts the preferred candidate first.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
  /// <summary>
  /// Implementing IComparable&lt;T&gt; lets a List of hits be sorted with the default comparer; the
  /// ordering rules are on CompareTo.
  /// </summary>
  public class QUANT_SINGLE_HIT : IComparable<QUANT_SINGLE_HIT>
  {
      /// <summary>
      /// Every qualifier array below is created with this length, and the hard-coded byte sizes 122
      /// and 194 count three elements per array, so changing it changes the file layout.
      /// </summary>
      private const int QUANT_NUM_QUALIFIER_IONS = 3;

      /// <summary>
      /// A ushort field is written as 2 bytes, because BinaryWriter.Write picks its overload from
      /// the field's static type.
      /// </summary>
      public ushort identified, qdel;
      /// <summary>
      /// A uint field takes 4 bytes on disk.
      /// </summary>
      public UInt32 group_rt, tgt_rt;
      /// <summary>
      /// A double field takes 8 bytes on disk.
      /// </summary>
      public Double response, determined_amt;
      public double[] qualifier_resp = new double[QUANT_NUM_QUALIFIER_IONS];
      public uint[] qualifier_rt = new uint[QUANT_NUM_QUALIFIER_IONS];


      // For all the stuff below, we want to store the actual int but display it as
      // a double.
      public uint starting_time;
      public uint ending_time;
      public uint[] qualifier_st_time = new uint[QUANT_NUM_QUALIFIER_IONS];
      public uint[] qualifier_end_time = new uint[QUANT_NUM_QUALIFIER_IONS];

      public double amtRatio, respRatio;
      public double starting_baseline, ending_baseline;
      public double[] qualifier_st_bl = new double[QUANT_NUM_QUALIFIER_IONS];
      public double[] qualifier_end_bl = new double[QUANT_NUM_QUALIFIER_IONS];

      /// <summary>
      /// Primary key in CompareTo: a larger value ranks the hit earlier.
      /// </summary>
      public ushort qValueKey;                // used for identification (see SetValueKey())
      /// <summary>
      /// Secondary key in CompareTo: when qValueKey ties, a smaller value ranks the hit earlier.
      /// </summary>
      public uint rtDiffKey;                  // used for identification (see SetValueKey())
      public Double areaCorrResp;
      /// <summary>
      /// Last tie-breaker in CompareTo: a larger value ranks the hit earlier.
      /// </summary>
      public ushort groupIndex;
      // indicates the q-matrix for this this. Can be looked up by ID, but
      // this way it is quicker
      public ushort qValueComputed;
      // indicates if Q-Value was computed from area or height


      /// <summary>
      /// Size of this Quant Single Hit byte array
      /// </summary>
      internal static int Size
      {
          // 194 is the 122-byte older layout plus 72 bytes: two arrays of 3 doubles (48) for
          // qualifier baselines and two arrays of 3 uints (24) for qualifier times. This matches
          // Get2002Size() and the bytes Serialize writes.
          get { return 194; }
      }

      public QUANT_SINGLE_HIT()
      {
          // The field initializers have already created the arrays before this body runs, so
          // MakeNull can index into them.
          MakeNull();
      }

      /// <summary>
      /// Zeroes the scalars it names and every element of the six qualifier arrays, without
      /// reallocating the arrays.
      /// </summary>
      internal void MakeNull()
      {
          this.identified = 0;
          this.qdel = 0;
          this.group_rt = 0;
          this.tgt_rt = 0;
          this.response = 0.0;
          this.determined_amt = 0.0;
          this.amtRatio = 0.0;
          this.starting_time = 0;
          this.ending_time = 0;
          this.starting_baseline = 0.0;
          this.ending_baseline = 0.0;
          this.qValueKey = 0;
          this.rtDiffKey = 0;
          this.areaCorrResp = 0.0;
          this.groupIndex = 0;
          this.qValueComputed = 0;

          int i;
          // All six loops use qualifier_resp.Length as their bound. That is correct only because
          // every qualifier array is created with the same QUANT_NUM_QUALIFIER_IONS length.
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              this.qualifier_resp[i] = 0.0;
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              this.qualifier_rt[i] = 0;
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              this.qualifier_st_bl[i] = 0.0;
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              this.qualifier_end_bl[i] = 0.0;
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              this.qualifier_st_time[i] = 0;
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              this.qualifier_end_time[i] = 0;
          }
      }


      /// <summary>
      /// Serilaze Quant SINGLE_HIT
      /// </summary>
      /// <param name="archive">binary reader or binary writer</param>
      /// <param name="nVersion">version</param>
      /// <returns>none</returns>
      internal void Serialize(object archive, Int32 nVersion)
      {
          Int32 j;
          // The archive's runtime type picks the direction. A BinaryWriter writes; anything else
          // is cast to BinaryReader and read.
          if (archive is BinaryWriter)
          {
              BinaryWriter fileOut = archive as BinaryWriter;

              // The write order is the file format. The read branch and Read2002Format consume
              // fields in this exact order, and any mismatch would shift every later field.
              fileOut.Write(identified);
              fileOut.Write(qdel);
              fileOut.Write(group_rt);
              fileOut.Write(tgt_rt);
              fileOut.Write(response);
              fileOut.Write(determined_amt);

              for (j = 0; j < this.qualifier_resp.Length; j++)
              {
                  fileOut.Write(this.qualifier_resp[j]);
              }
              for (j = 0; j < this.qualifier_rt.Length; j++)
              {
                  fileOut.Write(this.qualifier_rt[j]);
              }

              // This write lands at offset 64: 28 bytes of leading scalars, then 24 bytes of
              // qualifier responses, then 12 bytes of qualifier times.
              fileOut.Write(amtRatio);
              fileOut.Write(respRatio);
              fileOut.Write(starting_time);
              fileOut.Write(ending_time);
              fileOut.Write(starting_baseline);
              fileOut.Write(ending_baseline);
              fileOut.Write(qValueKey);
              fileOut.Write(rtDiffKey);
              fileOut.Write(areaCorrResp);
              fileOut.Write(groupIndex);
              fileOut.Write(qValueComputed);

              // This write lands at offset 122. Everything before it is the older record layout,
              // and the four arrays that follow form the 72-byte extension.
              for (j = 0; j < this.qualifier_st_bl.Length; j++)
              {
                  fileOut.Write(this.qualifier_st_bl[j]);
              }
              for (j = 0; j < this.qualifier_end_bl.Length; j++)
              {
                  fileOut.Write(this.qualifier_end_bl[j]);
              }
              for (j = 0; j < this.qualifier_st_time.Length; j++)
              {
                  fileOut.Write(this.qualifier_st_time[j]);
              }
              for (j = 0; j < this.qualifier_end_time.Length; j++)
              {
                  fileOut.Write(this.qualifier_end_time[j]);
              }
          }
          else
          {
              BinaryReader archiveIn = archive as BinaryReader;

              // If the stream ends early, the BinaryReader calls throw EndOfStreamException, and
              // the fields assigned before that point keep their new values.
              identified = archiveIn.ReadUInt16();
              qdel = archiveIn.ReadUInt16();
              group_rt = archiveIn.ReadUInt32();
              tgt_rt = archiveIn.ReadUInt32();
              response = archiveIn.ReadDouble();
              determined_amt = archiveIn.ReadDouble();
              for (j = 0; j < this.qualifier_resp.Length; j++)
              {
                  this.qualifier_resp[j] = archiveIn.ReadDouble();
              }
              for (j = 0; j < this.qualifier_resp.Length; j++)
              {
                  // The loop is bounded by qualifier_resp.Length; this still covers qualifier_rt
                  // because both arrays have the same length.
                  this.qualifier_rt[j] = archiveIn.ReadUInt32();
              }
              amtRatio = archiveIn.ReadDouble();
              respRatio = archiveIn.ReadDouble();
              starting_time = archiveIn.ReadUInt32();
              ending_time = archiveIn.ReadUInt32();
              starting_baseline = archiveIn.ReadDouble();
              ending_baseline = archiveIn.ReadDouble();
              qValueKey = archiveIn.ReadUInt16();
              rtDiffKey = archiveIn.ReadUInt32();
              areaCorrResp = archiveIn.ReadDouble();
              groupIndex = archiveIn.ReadUInt16();
              qValueComputed = archiveIn.ReadUInt16();
              for (j = 0; j < this.qualifier_st_bl.Length; j++)
              {
                  this.qualifier_st_bl[j] = archiveIn.ReadDouble();
              }
              for (j = 0; j < this.qualifier_end_bl.Length; j++)
              {
                  this.qualifier_end_bl[j] = archiveIn.ReadDouble();
              }
              for (j = 0; j < this.qualifier_st_time.Length; j++)
              {
                  this.qualifier_st_time[j] = archiveIn.ReadUInt32();
              }
              for (j = 0; j < this.qualifier_end_time.Length; j++)
              {
                  this.qualifier_end_time[j] = archiveIn.ReadUInt32();
              }
          }
      }


      /// <summary>
      /// Reads the same 194-byte layout as the read branch of Serialize, in the same field order,
      /// but takes a BinaryReader directly instead of checking the archive's type.
      /// </summary>
      internal void Read2002Format(BinaryReader file)
      {
          identified = file.ReadUInt16();
          qdel = file.ReadUInt16();
          group_rt = file.ReadUInt32();
          tgt_rt = file.ReadUInt32();
          response = file.ReadDouble();
          determined_amt = file.ReadDouble();

          int i;
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              qualifier_resp[i] = file.ReadDouble();
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              qualifier_rt[i] = file.ReadUInt32();
          }
          amtRatio = file.ReadDouble();
          respRatio = file.ReadDouble();
          starting_time = file.ReadUInt32();
          ending_time = file.ReadUInt32();
          starting_baseline = file.ReadDouble();
          ending_baseline = file.ReadDouble();
          qValueKey = file.ReadUInt16();
          rtDiffKey = file.ReadUInt32();
          areaCorrResp = file.ReadDouble();
          groupIndex = file.ReadUInt16();
          qValueComputed = file.ReadUInt16();

          for (i = 0; i < this.qualifier_st_bl.Length; i++)
          {
              qualifier_st_bl[i] = file.ReadDouble();
          }
          for (i = 0; i < this.qualifier_end_bl.Length; i++)
          {
              qualifier_end_bl[i] = file.ReadDouble();
          }
          for (i = 0; i < this.qualifier_st_time.Length; i++)
          {
              qualifier_st_time[i] = file.ReadUInt32();
          }
          for (i = 0; i < this.qualifier_end_time.Length; i++)
          {
              qualifier_end_time[i] = file.ReadUInt32();
          }

      }

      /// <summary>
      /// Fills the fields of the 122-byte prefix, then consumes 72 more bytes so the stream is
      /// positioned at the next record. The qualifier baseline and time arrays keep their previous
      /// values, which are zeros on a freshly constructed hit.
      /// </summary>
      internal void ReadD_00_00_Format(BinaryReader file)
      {
          ReadPre_D_00_00_Format(file);
          file.ReadBytes(72);
      }

      /// <summary>
      /// Stops after qValueComputed and leaves the four extension arrays untouched. It reads
      /// exactly GetPre_D_00_00_Size() bytes.
      /// </summary>
      internal void ReadPre_D_00_00_Format(BinaryReader file)
      {
          identified = file.ReadUInt16();
          qdel = file.ReadUInt16();
          group_rt = file.ReadUInt32();
          tgt_rt = file.ReadUInt32();
          response = file.ReadDouble();
          determined_amt = file.ReadDouble();

          int i;
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              qualifier_resp[i] = file.ReadDouble();
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              qualifier_rt[i] = file.ReadUInt32();
          }
          amtRatio = file.ReadDouble();
          respRatio = file.ReadDouble();
          starting_time = file.ReadUInt32();
          ending_time = file.ReadUInt32();
          starting_baseline = file.ReadDouble();
          ending_baseline = file.ReadDouble();
          qValueKey = file.ReadUInt16();
          rtDiffKey = file.ReadUInt32();
          areaCorrResp = file.ReadDouble();
          groupIndex = file.ReadUInt16();
          qValueComputed = file.ReadUInt16();

      }

      /// <summary>
      /// Get size of quant single hit, Application Relase QIP(Quantitation Integration Procedure) v3.7 and below
      /// </summary>
      /// <returns></returns>
      internal static Int32 GetPre_D_00_00_Size()
      {
          // Sum of the prefix fields: 2+2+4+4+8+8 = 28, then 3×8 responses and 3×4 times = 64,
          // then 8+8+4+4+8+8 = 104, then 2+4+8+2+2 = 122.
          return 122;
      }

      /// <summary>
      /// Get size of quant single hit, Application Relase QIP v5.0
      ///  122 quant_single_hit QIP v3.7
      ///  + 24 qualifier start baselines
      ///  + 24 qualifier end baselines
      ///  + 12 qualifier start times
      ///  + 12 qualifier end times
      ///  = 194 bytes
      /// </summary>
      /// <returns></returns>
      internal static Int32 Get2002Size()
      {
          // 122 + 72 = 194, the same value the Size property returns.
          return GetPre_D_00_00_Size()	// QIP v3.7
              + 24 + 24 + 12 + 12;
      }

      /// <summary>
      /// Copies values element by element into this hit's own arrays. Later changes to the source's
      /// arrays therefore do not show up in this hit.
      /// </summary>
      internal void Copy(QUANT_SINGLE_HIT source)
      {
          identified = source.identified;
          qdel = source.qdel;
          group_rt = source.group_rt;
          tgt_rt = source.tgt_rt;
          response = source.response;
          determined_amt = source.determined_amt;
          Int32 i = 0;

          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              qualifier_resp[i] = source.qualifier_resp[i];
          }
          for (i = 0; i < this.qualifier_resp.Length; i++)
          {
              qualifier_rt[i] = source.qualifier_rt[i];
          }
          amtRatio = source.amtRatio;
          respRatio = source.respRatio;
          starting_time = source.starting_time;
          ending_time = source.ending_time;
          starting_baseline = source.starting_baseline;
          ending_baseline = source.ending_baseline;
          qValueKey = source.qValueKey;
          rtDiffKey = source.rtDiffKey;
          areaCorrResp = source.areaCorrResp;
          groupIndex = source.groupIndex;
          qValueComputed = source.qValueComputed;

          for (i = 0; i < this.qualifier_st_bl.Length; i++)
          {
              qualifier_st_bl[i] = source.qualifier_st_bl[i];
          }
          for (i = 0; i < this.qualifier_end_bl.Length; i++)
          {
              qualifier_end_bl[i] = source.qualifier_end_bl[i];
          }
          for (i = 0; i < this.qualifier_st_time.Length; i++)
          {
              qualifier_st_time[i] = source.qualifier_st_time[i];
          }
          for (i = 0; i < this.qualifier_end_time.Length; i++)
          {
              qualifier_end_time[i] = source.qualifier_end_time[i];
          }
      }

      // Required by IComparable<T> for generic sorting of candidate hits
      public int CompareTo(QUANT_SINGLE_HIT other)
      {
          // Returns -1 when this hit should sort earlier. Keys are checked in this order:
          // qValueKey (larger first), rtDiffKey (smaller first), response (larger first),
          // groupIndex (larger first). Example: qValueKey 90 against 80 returns -1 without
          // checking further. With both at 90, rtDiffKey 5 against 12 also returns -1.
          QUANT_SINGLE_HIT pCand1 = this;
          QUANT_SINGLE_HIT pCand2 = other;

          if (pCand1.qValueKey > pCand2.qValueKey)
          {
              return -1; // pCand1 comes before pCand2
          }
          if (pCand1.qValueKey < pCand2.qValueKey)
          {
              return 1; // pCand1 comes after
          }

          if (pCand1.rtDiffKey < pCand2.rtDiffKey)
          {
              return -1; // pCand1 comes before pCand2
          }
          if (pCand1.rtDiffKey > pCand2.rtDiffKey) // worse RT match
          {
              return 1;             // pCand1 comes after
          }

          // Responses are compared as doubles with plain > and <, so two responses that differ
          // only slightly still decide the order here.
          if (pCand1.response > pCand2.response) // higher response than pCand1
          {
              return -1; // pCand1 comes before pCand2
          }

          if (pCand1.response < pCand2.response) // lower response than pCand1
          {
              return 1; // pCand1 comes after
          }

          if (pCand1.groupIndex > pCand2.groupIndex)
          {
              return -1;
          }

          if (pCand1.groupIndex < pCand2.groupIndex)
          {
              return 1;
          }

          // Reached only when all four keys are equal; no other field affects the ordering.
          return 0;

      }
  }

}
