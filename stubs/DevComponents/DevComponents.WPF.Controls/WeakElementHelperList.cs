// Stand-in for DevComponents.WPF.Controls.WeakElementHelperList<T> (class) of the DevComponents WPF controls: the helpers of elements, held without keeping the elements alive, written from its callers in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    internal class WeakElementHelperList<T> where T : class
    {
        readonly global::System.Runtime.CompilerServices.ConditionalWeakTable<T, global::DevComponents.WPF.Controls.IWeakElementHelper<T>> _helpers = new();

        /// <summary>Keeps the helper for as long as its element lives.</summary>
        public void AddHelper(global::DevComponents.WPF.Controls.IWeakElementHelper<T> helper) => _helpers.AddOrUpdate(helper.Element, helper);

        public global::DevComponents.WPF.Controls.IWeakElementHelper<T> FindHelper(T element) => _helpers.TryGetValue(element, out var helper) ? helper : null;
    }
}
