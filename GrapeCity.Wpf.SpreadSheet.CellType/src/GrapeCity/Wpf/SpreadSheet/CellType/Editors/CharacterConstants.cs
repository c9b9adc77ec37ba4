/*
 * Holds shared character constants for the editor code: plain letters as fixed chars and, beside
 * them, the result of CharClassifier.m_bna for a set of letters, all computed once when the class
 * is first used.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	internal abstract class CharacterConstants
	{
		public static readonly char ClassUpperA = 'A';

		public static readonly char ClassLowerA = 'a';

		public static readonly char ClassUpperB = 'B';

		public static readonly char ClassUpperD = 'D';

		public static readonly char ClassUpperK = 'K';

		public static readonly char ClassUpperW = 'W';

		public static readonly char ClassUpperX = 'X';

		public static readonly char ClassUpperH = 'H';

		public static readonly char ClassUpperN = 'N';


		/// <summary>
		/// Each Mapped field is whatever CharClassifier.m_bna returns for the quoted letter; it is
		/// set once during static initialization and cannot be reassigned afterward.
		/// </summary>
		public static readonly char MappedUpperA = CharClassifier.m_bna('A');

		public static readonly char MappedLowerA = CharClassifier.m_bna('a');

		public static readonly char MappedUpperB = CharClassifier.m_bna('B');

		public static readonly char MappedUpperD = CharClassifier.m_bna('D');

		public static readonly char MappedUpperJ = CharClassifier.m_bna('J');

		public static readonly char MappedUpperK = CharClassifier.m_bna('K');

		public static readonly char MappedUpperW = CharClassifier.m_bna('W');

		public static readonly char MappedUpperX = CharClassifier.m_bna('X');

		public static readonly char MappedUpperZ = CharClassifier.m_bna('Z');

		public static readonly char MappedUpperN = CharClassifier.m_bna('N');

		public static readonly char MappedUpperG = CharClassifier.m_bna('G');
	}
}
