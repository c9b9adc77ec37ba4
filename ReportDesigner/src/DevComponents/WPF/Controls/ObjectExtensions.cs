namespace DevComponents.WPF.Controls
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns null for a null object. The format is treated as composite when it holds "{0}"
        /// or "0:". Otherwise ToString(format) is tried through dynamic dispatch, falling back to
        /// plain ToString when that throws.
        /// </summary>
        public static string ToString(this object obj, string format) {
            if(obj == null)
                return null;

            // if the format includes the place holder ({0}), use String.Format
            if(format.Contains("{0}") || format.Contains("0:")) {
                // return result of string.format
                return string.Format(format, obj);
            }
            // otherwise, invoke the Format method on the object(e.g. DateTime) with the format
            try {
                return (string)((dynamic)obj).ToString(format);
            }
            catch {
            }
            // all else fails, return the object's ToString implementation
            return obj.ToString();
        }
    }
}
