// Stand-in for the pieces of DevComponents.WpfEditors.InputNumericControl (a partial class of the DevComponents WPF controls) that the report designer's copy calls and does not hold.
namespace DevComponents.WpfEditors
{
    public partial class InputNumericControl
    {
        /// <summary>Where the up/down button goes in the input group: after the group's other parts.</summary>
        private int GetUpDownButtonInsertPosition()
        {
            var group = GetInputGroup();
            return group == null ? 0 : group.Items.Count;
        }

        /// <summary>Clears the entered value; the numeric inputs that hold a value override it.</summary>
        protected virtual void ResetValue()
        {
        }
    }
}
