using System;

namespace DevComponents.WPF.Controls
{
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Offsets this rectangle.
        /// </summary>
        /// <param name="dx">The horizontal offset amount.</param>
        /// <param name="dy">The vertical offset amount.</param>
        public void Offset(Int32 dx, Int32 dy)
        {
            // Width and height stay the same; for example {0,0,10,5} offset by (3,2) becomes
            // {3,2,13,7}. In an unchecked context, sums past Int32 bounds wrap.
            this.Left += dx;
            this.Top += dy;
            this.Right += dx;
            this.Bottom += dy;
        }
    }
}
