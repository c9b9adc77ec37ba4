/*
 * Abstract contract for turning an integer or an existing Color into a Color.
 */
using System.Windows.Media;

namespace DevComponents.WpfEditors
{
    internal abstract class ColorFactory
    {
        public abstract Color GetColor(int color);

        public abstract Color GetColor(Color color);
    }
}
