// Stand-in for the pieces of DevComponents.WPF.Controls.EditingContentControl (a partial class of the DevComponents WPF controls) that the report designer's copy calls and does not hold.
namespace DevComponents.WPF.Controls
{
    public partial class EditingContentControl
    {
        /// <summary>The edit mode changed: the change is announced.</summary>
        private void HandleIsEditingChanged(bool isEditing)
        {
            OnIsEditingChanged();
        }

        /// <summary>A dialog editor closed: the control leaves edit mode.</summary>
        private void HandleIsDialogWindowOpenChanged(bool isOpen)
        {
            if (!isOpen && IsEditing)
                IsEditing = false;
        }
    }
}
