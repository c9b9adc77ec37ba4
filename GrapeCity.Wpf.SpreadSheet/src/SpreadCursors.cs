/*
 * Loads mouse cursors stored as .cur resources under Res/Cursors in this assembly, naming each
 * file after its SpreadCursorType member. Each cursor is cached after its first load, and later
 * calls for the same type return the cached instance.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal static class SpreadCursors
    {
        internal static Cursor GetCursor(SpreadCursorType cursorType)
        {
            var c = _cache[(int)cursorType];
            if (c != null)
                return c;

            var fileName = cursorType.ToString() + ".cur";
            var path = "pack://application:,,,/" + typeof(SpreadCursors).Assembly.FullName + ";component/Res/Cursors/";
            var uri = new Uri(path + fileName);
            var info = Application.GetResourceStream(uri);
            c = new Cursor(info.Stream, true);
            _cache[(int)cursorType] = c;

            return c;
        }

        /// <summary>
        /// Indexed by the enum value cast to int, so every SpreadCursorType value must lie between
        /// 0 and the member count minus one.
        /// </summary>
        private static Cursor[] _cache = new Cursor[Enum.GetValues(typeof(SpreadCursorType)).Length];
    }
}
