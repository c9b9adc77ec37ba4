using System;
using System.Diagnostics;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Windows.Text
{
	/// <summary>
	/// Represent the matched position.
	/// </summary>
	[DebuggerDisplay("SegmentIndex={SegmentIndex}, Offset={Offset}")]
	internal struct CharPosition
	{
		/// <summary>
		/// Both fields accept -1 as their lowest value: segment index -1 means plain text, and
		/// -1/-1 is Empty.
		/// </summary>
		private int _segmentIndex;
		private int _offset;

		public static CharPosition Empty = new CharPosition(-1,-1);

		/// <summary>
		/// Construcator.
		/// </summary>
		/// <param name="segmentIndex">The selection index.</param>
		/// <param name="offset">The selection offset.</param>
		public CharPosition(int segmentIndex, int offset)
		{
			if (segmentIndex < -1)
			{
				throw new ArgumentOutOfRangeException("segmentIndex", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "segmentIndex", segmentIndex, -1));
			}

			if (offset < -1)
			{
				throw new ArgumentOutOfRangeException("offset", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "offset", offset, -1));
			}

			this._segmentIndex = segmentIndex;
			this._offset = offset;
		}

		/// <summary>
		/// Gets or sets the index indicating fun segment to the selection location.
		/// </summary>
		/// <value>the index of segment</value>
		public int SegmentIndex
		{
			get
			{
				return this._segmentIndex;
			}
			set
			{
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("SegmentIndex", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "SegmentIndex", value.ToString(System.Globalization.CultureInfo.CurrentCulture), -1));
				}
				this._segmentIndex = value;
			}
		}

		/// <summary>
		/// Gets or sets the offset indicating the location of the segment.
		/// </summary>
		/// <value>the offset of selected </value>
		public int Offset
		{
			get
			{
				return this._offset;
			}
			set
			{
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("Offset", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "Offset", value.ToString(System.Globalization.CultureInfo.CurrentCulture), -1));
				}
				this._offset = value;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// Empty means both parts are -1 or below. (-1, 0) is not Empty; it is offset 0 in
				// plain text.
				return this._segmentIndex <= -1 && !(this._offset > -1);
			}
		}

		/// <summary>
		/// Converts an offset in the text to a CharPosition.
		/// </summary>
		/// <param name="offset">The offset.</param>
		/// <param name="segments">the segments</param>
		/// <param name="boundaryPolicy">the policy deciding which segment a boundary offset belongs to</param>
		/// <returns>the position</returns>
		public static CharPosition FromOffset(int offset, OperationTarget segments,
			ISegmentBoundaryPolicy boundaryPolicy)
		{
			if (segments == null)
			{
				throw new ArgumentNullException("segments");
			}

			if (boundaryPolicy == null)
			{
				boundaryPolicy = SegmentedText2.BoundaryPolicy;
			}


			// Offsets from 0 to Text.Length inclusive are valid; anything else gives Empty.
			if (offset <= -1 || offset > segments.Text.Length)
			{
				return CharPosition.Empty;
			}

			if (segments.IsPlainTextMode)
			{
				return new CharPosition(-1, offset);
			}

			int index = 0;
			int length = 0;
			for (int i = 0; i < segments.Segments.Count; i++)
			{
				int templen = segments.Segments[i].Length;
				// An offset strictly inside a segment belongs to that segment. Example: lengths
				// 3,1,4 and offset 5 gives (2, 1).
				if (offset < length + templen)
				{
					index = offset - length;
					return new CharPosition(i, index);
				}
				else if (offset == length + templen)
				{
					// Never true here, because a null policy was replaced by the default above;
					// kept only as a guard.
					if (boundaryPolicy == null)
					{
						//如果没有过滤器则直接返回当前段
						index = templen;
						return new CharPosition(i, index);
					}

					//如果存在则询问过滤器
					int toIndex = i;
					// At a boundary, the following segments are walked until one with content is
					// found. The position moves to the start of the last segment the policy would
					// not let the current one select past; zero-length segments are walked over
					// too.
					for (int j = i + 1; j < segments.Segments.Count; j++)
					{
						if (!boundaryPolicy.CanSelect(segments.Segments[toIndex], segments.Segments[j]))
						{
							toIndex = j;
						}
						if (segments.Segments[j].Length != 0)
						{
							break;
						}
					}
					if (toIndex == i)
					{
						index = templen;
					}
					else
					{
						index = 0;
					}
					return new CharPosition(toIndex, index);
				}

				length += templen;
			}
			return CharPosition.Empty;
		}

		/// <summary>
		/// Converts from CharPosition type.
		/// </summary>
		/// <param name="cp">the CharPosition instance</param>
		/// <param name="segments">the segments</param>
		/// <returns>the offset</returns>
		public static int ToOffset(CharPosition cp, OperationTarget segments)
		{
			if (segments == null)
			{
				return -1;
			}

			if (cp.IsEmpty)
			{
				return -1;
			}

			if (segments.IsPlainTextMode)
			{
				// A plain-text position is valid only with segment index -1 and an offset no
				// larger than the text length.
				if (cp.SegmentIndex == -1 && cp.Offset <= segments.Length)
				{
					return cp.Offset;
				}
				return -1;
			}

			if ((cp.SegmentIndex == -1) || (cp.SegmentIndex >= segments.Segments.Count) || (cp.Offset > segments.Segments[cp.SegmentIndex].Length))
			{
				return -1;
			}

			// Sums the lengths of the segments before cp, then adds its offset. Example: lengths
			// 3,1,4 and (2, 1) gives 5, the inverse of FromOffset.
			int retVal = 0;
			for (int i = 0; i < cp.SegmentIndex; i++)
			{
				retVal += segments.Segments[i].Length;
			}
			retVal += cp.Offset;

			return retVal;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>the hash vale</returns>
		public override int GetHashCode()
		{
			// XOR of the two fields; values that are equal under Equals always share a hash.
			return this.SegmentIndex ^ this.Offset;
		}

		public override bool Equals(object obj)
		{
			if (obj is CharPosition)
			{
				CharPosition cp = (CharPosition)obj;
				return (this.SegmentIndex == cp.SegmentIndex) && (this.Offset == cp.Offset);
			}
			return false;
		}

		#region 运算符重载
		/// <summary>
		/// Equality operator.
		/// </summary>
		/// <param name="cp1">The left operand.</param>
		/// <param name="cp2">The right operand.</param>
		/// <returns></returns>
		public static bool operator ==(CharPosition cp1, CharPosition cp2)
		{
			return (cp1.SegmentIndex == cp2.SegmentIndex) && (cp1.Offset == cp2.Offset);
		}

		/// <summary>
		/// Inequality operator.
		/// </summary>
		/// <param name="cp1">The left operand.</param>
		/// <param name="cp2">The right operand.</param>
		/// <returns></returns>
		public static bool operator !=(CharPosition cp1, CharPosition cp2)
		{
			return ((cp1.SegmentIndex != cp2.SegmentIndex) || !(cp1.Offset == cp2.Offset));
		}

		/// <summary>
		/// Greater operator.
		/// </summary>
		/// <param name="cp1">The left operand.</param>
		/// <param name="cp2">The right operand.</param>
		/// <returns></returns>
		public static bool operator >(CharPosition cp1, CharPosition cp2)
		{
			// Ordering compares the segment index first and then the offset; plain-text positions
			// with index -1 sort before every segment position.
			if (cp1.SegmentIndex > cp2.SegmentIndex)
			{
				return true;
			}
			else if ((cp1.SegmentIndex == cp2.SegmentIndex) && (cp1.Offset > cp2.Offset))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Less operator.
		/// </summary>
		/// <param name="cp1">The left operand.</param>
		/// <param name="cp2">The right operand.</param>
		/// <returns></returns>
		public static bool operator <(CharPosition cp1, CharPosition cp2)
		{
			if (cp1.SegmentIndex < cp2.SegmentIndex)
			{
				return true;
			}
			else if ((cp1.SegmentIndex == cp2.SegmentIndex) && (cp1.Offset < cp2.Offset))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Greater Eequal operator.
		/// </summary>
		/// <param name="cp1">The left operand.</param>
		/// <param name="cp2">The right operand.</param>
		/// <returns></returns>
		public static bool operator >=(CharPosition cp1, CharPosition cp2)
		{
			if (cp1.SegmentIndex > cp2.SegmentIndex)
			{
				return true;
			}
			else if ((cp1.SegmentIndex == cp2.SegmentIndex) && (cp1.Offset >= cp2.Offset))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Less Equal operator.
		/// </summary>
		/// <param name="cp1">The left operand.</param>
		/// <param name="cp2">The right operand.</param>
		/// <returns></returns>
		public static bool operator <=(CharPosition cp1, CharPosition cp2)
		{
			if (cp1.SegmentIndex < cp2.SegmentIndex)
			{
				return true;
			}
			else if ((cp1.SegmentIndex == cp2.SegmentIndex) && (cp1.Offset <= cp2.Offset))
			{
				return true;
			}
			return false;
		}

		#endregion
	}
}
