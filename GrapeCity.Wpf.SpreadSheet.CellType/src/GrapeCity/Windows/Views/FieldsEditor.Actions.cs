/*
 * Turns keyboard, mouse and clipboard input for a fields editor into edits and selection changes,
 * with one nested action class per command whose Run method checks guards and then applies a named
 * ActionRegistry action through the owner's SegmentsActionExecutor. Each Run here begins by
 * returning when IgnoreActionWhenDropDownOpen is set, then reads the modifier keys and the
 * selection held in Owner.Segments to choose the action. Edits are wrapped by setting the owner's
 * NeedCheckModified flag just before the change and clearing it just after. Text, character and
 * paste input can then raise OnKeyExit with ExitKey.CharInput. Tab and the field actions share the
 * static MoveToNextField and MoveToPreviousField helpers, which put a collapsed caret at a field's
 * DefaultSelection.
 */
namespace GrapeCity.Windows.Views
{
	using System.Security;
	using System.Runtime.InteropServices;


	using System.Windows;
	using System.Windows.Input;

	using GrapeCity.Windows.Text;

	using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
	using GrapeCity.Wpf.SpreadSheet.CellType.Fields;

	internal abstract partial class FieldsEditor
	{
		protected partial class DownKeyAction : AbstractFieldsEditorKeyAction
		{
			/// <summary>
			/// With no modifiers, Down spins the value down; Shift applies ShiftCaretRight and
			/// Shift+Ctrl applies ShiftCaretDown. Ctrl alone and every other combination fall to
			/// the default case and do nothing.
			/// </summary>
			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				// Any combination that includes Alt returns here. The switch below matches exact
				// values, so a combination with any other extra flag reaches no named case.
				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				switch (ModifierKeys)
				{
					case ModifierKeys.None:
						{
							// Spinning needs both FlickEnabled and SpinOnKeys; if either is off, a
							// plain Down is ignored.
							if (this.Owner.Spin.FlickEnabled == false || this.Owner.Spin.SpinOnKeys == false)
							{
								return;
							}

							// The flag is raised only for the duration of the spin call. Every
							// editing path in these actions uses the same set, act, clear order.
							this.Owner.NeedCheckModified = true;
							this.Owner.DoSpinDown(false);
							this.Owner.NeedCheckModified = false;
							return;
						}
					case ModifierKeys.Shift:
						{
							// Caret and selection moves pass false, false as the last two
							// arguments, while edits such as deletes and inserts pass true, true.
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.ShiftCaretRightActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Shift | ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.ShiftCaretDownActionKey, new object[0], false, false);
							return;
						}
					default:
						{
							return;
						}
				}
			}
		}

		/// <summary>
		/// Home picks its action by exact modifiers: none gives MoveToStart, Ctrl gives
		/// MoveToFirst, Shift gives SelectToStart and Shift+Ctrl gives SelectToFirst. The two Shift
		/// forms extend the selection instead of collapsing it.
		/// </summary>
		protected class HomeKeyAction : AbstractFieldsEditorKeyAction
		{
			public HomeKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				// While IsMouseKeyDown is true, Home leaves the caret and selection as they are.
				if (this.IsMouseKeyDown)
				{
					return;
				}

				switch (ModifierKeys)
				{
					case ModifierKeys.None:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.MoveToStartActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.MoveToFirstActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Shift:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToStartActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Shift | ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToFirstActionKey, new object[0], false, false);
							return;
						}
					default:
						{
							return;
						}
				}
			}
		}

		/// <summary>
		/// End mirrors Home with the End and Last counterparts: none gives MoveToEnd, Ctrl gives
		/// MoveToLast, Shift gives SelectToEnd and Shift+Ctrl gives SelectToLast.
		/// </summary>
		protected class EndKeyAction : AbstractFieldsEditorKeyAction
		{
			public EndKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				if (this.IsMouseKeyDown)
				{
					return;
				}

				switch (ModifierKeys)
				{
					case ModifierKeys.None:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.MoveToEndActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.MoveToLastActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Shift:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToEndActionKey, new object[0], false, false);
							return;
						}
					case ModifierKeys.Shift | ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToLastActionKey, new object[0], false, false);
							return;
						}
					default:
						{
							return;
						}
				}
			}
		}

		protected class PageUpKeyAction : AbstractFieldsEditorKeyAction
		{
			public PageUpKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				if (IsMouseKeyDown == true)
				{
					return;
				}
			}
		}

		protected class PageDownKeyAction : AbstractFieldsEditorKeyAction
		{
			public PageDownKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				if (this.IsMouseKeyDown == true)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Backspace deletes leftward. Ctrl deletes a word, and every other modifier state that
		/// passes the guards deletes one character, just as a plain Backspace does.
		/// </summary>
		protected class BackspaceKeyAction : AbstractFieldsEditorKeyAction
		{
			public BackspaceKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				// Shift+Ctrl is rejected before the flag is raised, so the default case below only
				// sees states such as Shift alone.
				if (ModifierKeys == (ModifierKeys.Shift | ModifierKeys.Control))
				{
					return;
				}

				// The flag is raised only after all rejections. Each switch branch applies exactly
				// one delete and breaks, so the clear at the end is always reached afterwards.
				this.Owner.NeedCheckModified = true;

				switch (ModifierKeys)
				{
					case ModifierKeys.None:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.DeleteLeftActionKey, new object[0], true, true);
							break;
						}
					case ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.DeleteLeftWordActionKey, new object[0], true, true);
							break;
						}
					default:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.DeleteLeftActionKey, new object[0], true, true);
							break;
						}
				}

				this.Owner.NeedCheckModified = false;
			}
		}

		protected class EnterKeyAction : AbstractFieldsEditorKeyAction
		{
			public EnterKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}
			}
		}

		protected class EscapeKeyAction : AbstractFieldsEditorKeyAction
		{
			public EscapeKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Insert toggles between insert and overwrite by passing the inverse of OverWrite to
		/// ChangeEditStatus.
		/// </summary>
		protected class InsertKeyAction : AbstractFieldsEditorKeyAction
		{
			public InsertKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				// FixedInsert and FixedOverwrite lock the edit mode, so Insert has no effect under
				// either of them.
				if ((this.Owner.EditMode == EditMode.FixedInsert) || (this.Owner.EditMode == EditMode.FixedOverwrite))
				{
					return;
				}

				// Any modifier at all, Shift included, cancels the toggle. For this reason Alt
				// needs no separate check here.
				if (ModifierKeys != ModifierKeys.None)
				{
					return;
				}

				this.Owner.ChangeEditStatus(!this.Owner.OverWrite);
			}
		}

		/// <summary>
		/// Ctrl+Delete removes the word to the right and a plain Delete removes one character to
		/// the right. Shift+Delete with a non-empty selection copies that selection to the
		/// clipboard and then removes it.
		/// </summary>
		protected class DeleteKeyAction : AbstractFieldsEditorKeyAction
		{
			public DeleteKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			[System.Security.SecuritySafeCritical]
			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				// Shift+Ctrl is refused before the flag is set. Any other state not named in the
				// switch, once past the guards, applies nothing but still sets and clears the
				// flag.
				if (ModifierKeys == (ModifierKeys.Shift | ModifierKeys.Control))
				{
					return;
				}

				this.Owner.NeedCheckModified = true;

				switch (ModifierKeys)
				{
					case ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.DeleteRightWordActionKey, new object[0], true, true);
							break;
						}
					case ModifierKeys.Shift:
						{
							// A selection counts as non-empty when its start and end positions
							// differ. A collapsed caret takes the else branch.
							if (this.Owner.Segments.SelectionStart != this.Owner.Segments.SelectionEnd)
							{
								// The argument is true only when ClipContent is ExcludeLiterals,
								// so the copied text can differ from the displayed selection.
								string selectionText = this.Owner.Segments.GetClipText((this.Owner.ClipContent == ClipContent.ExcludeLiterals));

								// When GetClipText returns null or an empty string, nothing is
								// copied, but the selection is still removed below.
								if (selectionText != null && selectionText.Length > 0)
								{
									try
									{
										ClipboardHelper.SetText(selectionText, true, 10u, 100);
									}
									catch (ExternalException)
									{
										// A clipboard failure returns before RemoveActionKey runs,
										// so the selected text is never removed without first
										// having been copied.
										return;
									}
								}

								this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.RemoveActionKey, new object[0], true, true);
							}
							else
							{
								this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.DeleteLeftActionKey, new object[0], true, true);
							}
							break;
						}
					case ModifierKeys.None:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.DeleteRightActionKey, new object[0], true, true);
							break;
						}
				}

				this.Owner.NeedCheckModified = false;
			}
		}

		/// <summary>
		/// Tab moves forward and Shift+Tab moves back. When TabAction is Control, the key leaves
		/// the editor at once through OnKeyExit. Otherwise it moves between fields and only leaves
		/// when no further field exists in that direction.
		/// </summary>
		protected class TabKeyAction : AbstractFieldsEditorKeyAction
		{
			public TabKeyAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				if (ModifierKeys == (ModifierKeys.Shift | ModifierKeys.Control))
				{
					return;
				}

				// Ctrl+Tab, Shift+Ctrl+Tab and any Alt form return before the switch, so only None
				// and Shift reach it.
				if (ModifierKeys == ModifierKeys.Control)
				{
					return;
				}

				switch (ModifierKeys)
				{
					case ModifierKeys.None:
						{
							if (this.Owner.TabAction == TabAction.Control)
							{
								this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.Tab));
								break;
							}

							// MoveToNextField returns false and leaves the selection unchanged
							// when there is no later field to select. Tab at the last field
							// therefore hands focus on with ExitKey.Tab.
							if (FieldsEditor.NextFieldAction.MoveToNextField(this.Owner) == false)
							{
								this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.Tab));
								break;
							}
							break;
						}
					case ModifierKeys.Shift:
						{
							if (this.Owner.TabAction == TabAction.Control)
							{
								this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.ShiftTab));
								break;
							}

							// This mirrors the forward case. Shift+Tab at the first field exits
							// with ExitKey.ShiftTab.
							if (FieldsEditor.PreviousFieldAction.MoveToPreviousField(this.Owner) == false)
							{
								this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.ShiftTab));
								break;
							}
							break;
						}
				}
			}
		}

		/// <summary>
		/// Types a string at the caret. The string is inserted when the selection is collapsed and
		/// replaces the selection otherwise. After a successful edit, the editor may exit when the
		/// owner reports CanExitOnLastChar.
		/// </summary>
		protected class TextInputAction : AbstractFieldsEditorKeyAction
		{
			private string _inputText = string.Empty;

			public TextInputAction(FieldsEditor owner, string input) : base(owner)
			{
				this._inputText = input;
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				// ReadOnly blocks typed input before the flag is raised, so nothing is changed or
				// marked.
				if (this.Owner.ReadOnly)
				{
					return;
				}

				this.Owner.NeedCheckModified = true;

				OperationContext context;

				if (this.Owner.Segments.SelectionStart == this.Owner.Segments.SelectionEnd)
				{
					context = this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.InsertActionKey, new object[] { this._inputText }, true, true);
				}
				else
				{
					context = this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.ReplaceActionKey, new object[] { this._inputText }, true, true);
				}

				this.Owner.NeedCheckModified = false;

				// OperationResult is tested as a bit flag. The edit counts as successful unless
				// the Fail bit is set, whatever other bits accompany it.
				bool operatable = !((context.OperationResult & OperationResult.Fail) == OperationResult.Fail);

				// CanExitOnLastChar is read after the edit, so it reflects the state the insertion
				// has just produced. A failed edit never triggers the exit.
				if ((operatable == true) && (this.Owner.CanExitOnLastChar == true))
				{
					this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
				}
			}
		}

		/// <summary>
		/// Applies a string given to the constructor instead of reading the clipboard. It always
		/// uses the Replace action, even when the selection is collapsed.
		/// </summary>
		protected class PasteInputAction : AbstractFieldsEditorAction
		{
			private string _inputText = string.Empty;

			public PasteInputAction(FieldsEditor owner, string input) : base(owner)
			{
				this._inputText = input;
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this.Owner.ReadOnly)
				{
					return;
				}

				// A null or empty string returns before the flag is raised, so an empty paste
				// changes nothing.
				if ((this._inputText == null) || (this._inputText.Length <= 0))
				{
					return;
				}

				this.Owner.NeedCheckModified = true;

				OperationContext context = this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.ReplaceActionKey, new object[] { this._inputText }, true, true);

				this.Owner.NeedCheckModified = false;

				bool operatable = !((context.OperationResult & OperationResult.Fail) == OperationResult.Fail);

				if ((operatable == true) && (this.Owner.CanExitOnLastChar == true))
				{
					this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
				}
			}
		}

		/// <summary>
		/// Wraps a single character as a one-character string, so a typed key goes through the full
		/// TextInputAction path, including the ReadOnly check and the exit test.
		/// </summary>
		protected class CharKeyAction : FieldsEditor.TextInputAction
		{
			public CharKeyAction(FieldsEditor owner, char character) : base(owner, character.ToString())
			{
			}
		}

		/// <summary>
		/// Copies the clip text of the selection. A clipboard ExternalException is swallowed, so a
		/// failed copy ends quietly and leaves the editor unchanged.
		/// </summary>
		protected class CopyAction : AbstractFieldsEditorAction
		{
			public CopyAction(FieldsEditor owner) : base(owner)
			{
			}

			[System.Security.SecuritySafeCritical]
			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				string selectionText = this.Owner.Segments.GetClipText((this.Owner.ClipContent == ClipContent.ExcludeLiterals));

				if (selectionText != null && selectionText.Length > 0)
				{
					try
					{
						ClipboardHelper.SetText(selectionText, true, 10u, 100);
					}
					catch (ExternalException)
					{
					}
				}
			}
		}

		/// <summary>
		/// A cut copies first and removes second. When GetClipText is null or empty, the copy is
		/// skipped but the removal still runs.
		/// </summary>
		protected class CutAction : AbstractFieldsEditorAction
		{
			public CutAction(FieldsEditor owner) : base(owner)
			{
			}

			[System.Security.SecuritySafeCritical]
			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				string selectionText = this.Owner.Segments.GetClipText((this.Owner.ClipContent == ClipContent.ExcludeLiterals));

				if (selectionText != null && selectionText.Length > 0)
				{
					try
					{
						ClipboardHelper.SetText(selectionText, true, 10u, 100);
					}
					catch (ExternalException)
					{
						// A clipboard failure returns before the removal, so the selection stays
						// in place.
						return;
					}
				}

				this.Owner.NeedCheckModified = true;
				this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.RemoveActionKey, new object[0], true, true);
				this.Owner.NeedCheckModified = false;
			}
		}

		/// <summary>
		/// Reads Unicode text from the system clipboard and replaces the selection with it. It then
		/// follows the same success and exit test as typed input.
		/// </summary>
		protected class PasteAction : AbstractFieldsEditorAction
		{
			public PasteAction(FieldsEditor owner) : base(owner)
			{
			}

			[System.Security.SecuritySafeCritical]
			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				IDataObject data = null;

				try
				{
					// An ExternalException from the clipboard is treated the same as an empty
					// clipboard, and the method returns just below.
					data = Clipboard.GetDataObject();
				}
				catch (ExternalException)
				{
					data = null;
				}

				if (data == null)
				{
					return;
				}

				string text = string.Empty;
				// The second argument, true, asks for auto-conversion, so data held in another
				// convertible text format can also be read as Unicode text. The as-cast yields
				// null for non-string data, and IsNullOrEmpty then catches both null and an empty
				// string.
				if (data.GetDataPresent(DataFormats.UnicodeText, true))
				{
					text = data.GetData(DataFormats.UnicodeText, true) as string;
				}

				if (string.IsNullOrEmpty(text))
				{
					return;
				}

				this.Owner.NeedCheckModified = true;
				OperationContext context = this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.ReplaceActionKey, new object[] { text }, true, true);
				this.Owner.NeedCheckModified = false;

				bool operatable = !((context.OperationResult & OperationResult.Fail) == OperationResult.Fail);

				if ((operatable == true) && (this.Owner.CanExitOnLastChar == true))
				{
					this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
				}
			}
		}

		/// <summary>
		/// Removes the selection only when it is non-empty and the editor is not ReadOnly. With a
		/// collapsed caret, nothing happens and the flag is never raised.
		/// </summary>
		protected class DeleteAction : AbstractFieldsEditorAction
		{
			public DeleteAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this.Owner.ReadOnly == true)
				{
					return;
				}

				if (this.Owner.Segments.SelectionStart != this.Owner.Segments.SelectionEnd)
				{
					this.Owner.NeedCheckModified = true;
					this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.RemoveActionKey, new object[0], true, true);
					this.Owner.NeedCheckModified = false;
				}
			}
		}

		protected class SelectAllAction : AbstractFieldsEditorAction
		{
			public SelectAllAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				// Skips the action when the whole text is already selected. For example, text
				// "abc" with a selection length of 3 does nothing, and empty text with an empty
				// selection also gives 0 equal to 0 and does nothing.
				if (this.Owner.SelectionLength != this.Owner.Text.Length)
				{
					this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectAllActionKey, new object[0], false, false);
				}
			}
		}

		/// <summary>
		/// Run calls only ApplyUndo, and only when CanUndo is true. That undo step is wrapped in
		/// the modified-check flag like the other edits.
		/// </summary>
		protected class UndoRedoAction : AbstractFieldsEditorAction
		{
			public UndoRedoAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this.Owner.CanUndo)
				{
					this.Owner.NeedCheckModified = true;
					this.Owner.SegmentsActionExecutor.ApplyUndo();
					this.Owner.NeedCheckModified = false;
				}
			}
		}

		/// <summary>
		/// Applies an explicit start and end pair exactly as passed in. Unlike the mouse actions,
		/// it does not snap the positions through TextPositionHelper.
		/// </summary>
		protected class SelectionAction : AbstractFieldsEditorAction
		{
			private CharPosition _selectionStart = CharPosition.Empty;
			private CharPosition _selectionEnd = CharPosition.Empty;

			public SelectionAction(FieldsEditor owner, CharPosition selectionStart, CharPosition selectionEnd) : base(owner)
			{
				this._selectionStart = selectionStart;
				this._selectionEnd = selectionEnd;
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { this._selectionStart, this._selectionEnd }, false, false);
			}
		}

		/// <summary>
		/// Clears the editor through Owner.Clear, wrapped in the same NeedCheckModified bracket as
		/// the other edits.
		/// </summary>
		protected class EditorClearAction : AbstractFieldsEditorAction
		{
			public EditorClearAction(FieldsEditor owner) : base(owner)
			{
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				this.Owner.NeedCheckModified = true;
				this.Owner.Clear();
				this.Owner.NeedCheckModified = false;
			}
		}

		/// <summary>
		/// The constructor snaps the raw click position with GetSelectionPoint, but only when there
		/// are fields or segments. Otherwise the position stays CharPosition.Empty and Run returns
		/// early.
		/// </summary>
		protected class MouseClickAction : AbstractFieldsEditorAction
		{
			private CharPosition _mousePosition = CharPosition.Empty;

			public MouseClickAction(FieldsEditor owner, CharPosition mousePosition) : base(owner)
			{
				if ((owner.HasFields == true) || (owner.Segments.HasSegments == true))
				{
					this._mousePosition = TextPositionHelper.GetSelectionPoint(this.Owner.Segments, mousePosition);
				}
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this._mousePosition.IsEmpty)
				{
					return;
				}

				// Alt is ignored here because each case with Alt repeats its case without Alt.
				// With no modifiers the caret collapses at the click, Ctrl selects all, and Shift
				// extends the selection from the current SelectionStart to the click.
				switch (Keyboard.Modifiers)
				{
					case ModifierKeys.None:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { this._mousePosition, this._mousePosition }, false, false);
							break;
						}
					case ModifierKeys.Alt:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { this._mousePosition, this._mousePosition }, false, false);
							break;
						}
					case ModifierKeys.Control:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectAllActionKey, new object[0], false, false);
							// UiScope gives up mouse capture right after the whole-range
							// selection. The plain and Shift cases keep the capture.
							this.Owner.UiScope.ReleaseMouseCapture();
							break;
						}
					case ModifierKeys.Control | ModifierKeys.Alt:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectAllActionKey, new object[0], false, false);
							this.Owner.UiScope.ReleaseMouseCapture();
							break;
						}
					case ModifierKeys.Shift:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { this.Owner.Segments.SelectionStart, this._mousePosition }, false, false);
							break;
						}
					case ModifierKeys.Shift | ModifierKeys.Alt:
						{
							this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { this.Owner.Segments.SelectionStart, this._mousePosition }, false, false);
							break;
						}
					case ModifierKeys.Shift | ModifierKeys.Control:
						{
							// CharPosition is compared with >. If the current SelectionStart lies
							// after the click, the selection runs to the first position.
							// Otherwise, including when the two are equal, it runs to the last
							// position.
							if (this.Owner.Segments.SelectionStart > this._mousePosition)
							{
								this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToFirstActionKey, new object[0], false, false);
								this.Owner.UiScope.ReleaseMouseCapture();
							}
							else
							{
								this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToLastActionKey, new object[0], false, false);
								this.Owner.UiScope.ReleaseMouseCapture();
							}
							break;
						}
					case ModifierKeys.Shift | ModifierKeys.Control | ModifierKeys.Alt:
						{
							if (this.Owner.Segments.SelectionStart > this._mousePosition)
							{
								this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToFirstActionKey, new object[0], false, false);
								this.Owner.UiScope.ReleaseMouseCapture();
							}
							else
							{
								this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectToLastActionKey, new object[0], false, false);
								this.Owner.UiScope.ReleaseMouseCapture();
							}
							break;
						}
				}
			}
		}

		protected class MouseDoubleClickAction : AbstractFieldsEditorAction
		{
			private CharPosition _mousePosition = CharPosition.Empty;

			public MouseDoubleClickAction(FieldsEditor owner, CharPosition mousePosition) : base(owner)
			{
				if ((owner.HasFields == true) || (owner.Segments.HasSegments == true))
				{
					this._mousePosition = TextPositionHelper.GetSelectionPoint(this.Owner.Segments, mousePosition);
				}
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this._mousePosition.IsEmpty)
				{
					return;
				}

				// This is a bit test, unlike the exact match used for a single click. Any
				// combination that contains Ctrl selects everything.
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectAllActionKey, new object[0], false, false);
					return;
				}
				{
					// Only the SegmentIndex of the click is passed, so the word chosen is decided
					// per segment rather than by the character offset.
					this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectWordActionKey, new object[] { this._mousePosition.SegmentIndex }, false, false);
				}
			}
		}

		protected class MouseTripleClickAction : AbstractFieldsEditorAction
		{
			private CharPosition _mousePosition = CharPosition.Empty;

			public MouseTripleClickAction(FieldsEditor owner, CharPosition mousePosition) : base(owner)
			{
				// Here the position is resolved only when HasFields is true, not for segments
				// alone. Without fields, the position stays empty and Run does nothing.
				if (owner.HasFields == true)
				{
					this._mousePosition = TextPositionHelper.GetSelectionPoint(this.Owner.Segments, mousePosition);
				}
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this._mousePosition.IsEmpty)
				{
					return;
				}

				// The resolved position serves only as a gate. A triple click selects everything
				// wherever it lands and then releases the mouse capture.
				this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectAllActionKey, new object[0], false, false);
				this.Owner.UiScope.ReleaseMouseCapture();
			}
		}

		protected class MouseMoveAction : AbstractFieldsEditorAction
		{
			private CharPosition _mousePosition = CharPosition.Empty;

			public MouseMoveAction(FieldsEditor owner, CharPosition mousePosition) : base(owner)
			{
				// The position is resolved only when there is at least one field, meaning
				// HasFields with a non-zero Fields.Count, or when segments exist.
				if (((owner.HasFields == true) && (owner.Fields.Count != 0)) || (owner.Segments.HasSegments == true))
				{
					this._mousePosition = TextPositionHelper.GetSelectionPoint(this.Owner.Segments, mousePosition);
				}
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (this._mousePosition.IsEmpty)
				{
					return;
				}

				// The anchor stays at the existing SelectionStart, which is usually set by the
				// preceding click, and only the end follows the pointer.
				this.Owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { this.Owner.Segments.SelectionStart, this._mousePosition }, false, false);
			}
		}

		protected class MouseWheelUpAction : AbstractFieldsEditorAction
		{
			private CharPosition _mousePosition = CharPosition.Empty;

			public MouseWheelUpAction(FieldsEditor owner, CharPosition mousePosition) : base(owner)
			{
				// The pointer position is resolved only when fields exist. It is never used for
				// the spin itself.
				if (owner.HasFields)
				{
					this._mousePosition = TextPositionHelper.GetSelectionPoint(this.Owner.Segments, mousePosition);
				}
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}
				// The empty-position check applies only when fields exist. An editor without
				// fields spins wherever the pointer is.
				if (this.Owner.HasFields && this._mousePosition.IsEmpty)
				{
					return;
				}

				// The wheel checks FlickEnabled and ReadOnly but not SpinOnKeys, which only the
				// key path consults.
				if (this.Owner.Spin.FlickEnabled == false)
				{
					return;
				}

				if (this.Owner.ReadOnly)
				{
					return;
				}

				this.Owner.NeedCheckModified = true;
				this.Owner.DoSpinUp(false);
				this.Owner.NeedCheckModified = false;
			}
		}

		protected class MouseWheelDownAction : AbstractFieldsEditorAction
		{
			private CharPosition _mousePosition = CharPosition.Empty;

			public MouseWheelDownAction(FieldsEditor owner, CharPosition mousePosition) : base(owner)
			{
				// This mirrors the wheel-up constructor: the position is resolved only when fields
				// exist.
				if (owner.HasFields)
				{
					this._mousePosition = TextPositionHelper.GetSelectionPoint(this.Owner.Segments, mousePosition);
				}
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				// The guards below match the wheel-up action, and DoSpinDown is called instead of
				// DoSpinUp.
				if (this.Owner.HasFields && this._mousePosition.IsEmpty)
				{
					return;
				}

				if (this.Owner.Spin.FlickEnabled == false)
				{
					return;
				}

				if (this.Owner.ReadOnly)
				{
					return;
				}

				this.Owner.NeedCheckModified = true;
				this.Owner.DoSpinDown(false);
				this.Owner.NeedCheckModified = false;
			}
		}

		/// <summary>
		/// Moves the caret to the previous field. When no such field exists and previousControl was
		/// set, it exits through OnKeyExit with ExitKey.PreviousControl. With the one-argument
		/// constructor, that flag is false and a failed move does nothing.
		/// </summary>
		protected class PreviousFieldAction : AbstractFieldsEditorAction
		{
			private bool _previousControl = false;

			public PreviousFieldAction(FieldsEditor owner) : this(owner, false)
			{
			}

			public PreviousFieldAction(FieldsEditor owner, bool previousControl) : base(owner)
			{
				this._previousControl = previousControl;
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (FieldsEditor.PreviousFieldAction.MoveToPreviousField(this.Owner) == false)
				{
					if (this._previousControl == true)
					{
						this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.PreviousControl));
					}
				}
			}

			internal static bool MoveToPreviousField(FieldsEditor owner)
			{
				// The earlier of the two selection ends is taken as the current position, so a
				// selection made in either direction searches from its left edge.
				CharPosition current = (owner.Segments.SelectionStart < owner.Segments.SelectionEnd) ? owner.Segments.SelectionStart : owner.Segments.SelectionEnd;

				int pos = -1;
				// A SegmentIndex of -1 skips the search entirely. pos then stays -1 and the method
				// returns false.
				if (current.SegmentIndex != -1)
				{
					pos = TextPositionHelper.FindPreviousFieldIndex(owner.Segments, current.SegmentIndex, true, true);
					// The second search happens only when the found field is the segment directly
					// before the current one and the caret already sits at that field's default
					// offset. For example, suppose field 2 ends at offset 6 and its
					// DefaultSelection maps to offset 6, while the caret is at (3,0), which is
					// also offset 6. Selecting field 2 would not move the caret, so the search
					// goes on.
					if ((pos != -1) && (pos == (current.SegmentIndex - 1)))
					{
						var fieldSeg = owner.Segments.Items[pos] as AbstractSegment;
						// An item that is not an AbstractSegment falls back to offset 0 within its
						// segment.
						var fieldCharPos = new CharPosition(pos, fieldSeg?.DefaultSelection ?? 0);

						if (CharPosition.ToOffset(current, owner.Segments) == CharPosition.ToOffset(fieldCharPos, owner.Segments))
						{
							// The search restarts from the found field, not the current segment,
							// so it returns the field before it.
							pos = TextPositionHelper.FindPreviousFieldIndex(owner.Segments, pos, true, true);
						}
					}
				}

				// The caret moves only when a field was found in a segment other than the current
				// one. The selection collapses to that field's default offset, and the method
				// returns true.
				if ((pos != -1) && (current.SegmentIndex != pos))
				{
					var fieldSeg = owner.Segments.Items[pos] as AbstractSegment;
					CharPosition selection = new CharPosition(pos, fieldSeg?.DefaultSelection ?? 0);
					owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { selection, selection }, false, false);
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Moves the caret to the next field. When no such field exists and nextControl was set, it
		/// exits with ExitKey.NextControl.
		/// </summary>
		protected class NextFieldAction : AbstractFieldsEditorAction
		{
			private bool _nextControl = false;

			public NextFieldAction(FieldsEditor owner) : this(owner, false)
			{
			}

			public NextFieldAction(FieldsEditor owner, bool nextControl) : base(owner)
			{
				this._nextControl = nextControl;
			}

			public override void Run()
			{
				if (this.IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if (FieldsEditor.NextFieldAction.MoveToNextField(this.Owner) == false)
				{
					if (this._nextControl == true)
					{
						this.Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.NextControl));
					}
				}
			}

			internal static bool MoveToNextField(FieldsEditor owner)
			{
				// The later of the two selection ends is used, so forward movement starts past the
				// whole selection.
				CharPosition current = (owner.Segments.SelectionStart < owner.Segments.SelectionEnd) ? owner.Segments.SelectionEnd : owner.Segments.SelectionStart;

				int pos = -1;
				if (current.SegmentIndex != -1)
				{
					pos = TextPositionHelper.FindNextFieldIndex(owner.Segments, current.SegmentIndex, true, true);
					// The extra search covers the case where the caret's absolute offset already
					// equals the default caret of the adjacent field. For example, if the caret is
					// at (1,1), offset 3, and field 2 begins at offset 3 with DefaultSelection 0,
					// selecting field 2 would leave the caret where it is. The search therefore
					// continues from field 2 to the field after it.
					if ((pos != -1) && (pos == (current.SegmentIndex + 1)))
					{
						var fieldSeg = owner.Segments.Items[pos] as AbstractSegment;
						var fieldCharPos = new CharPosition(pos, fieldSeg?.DefaultSelection ?? 0);

						if (CharPosition.ToOffset(current, owner.Segments) == CharPosition.ToOffset(fieldCharPos, owner.Segments))
						{
							pos = TextPositionHelper.FindNextFieldIndex(owner.Segments, pos, true, true);
						}
					}
				}

				// As with the backward helper, it returns false without touching the selection
				// when nothing was found or the result is the current segment.
				if ((pos != -1) && (current.SegmentIndex != pos))
				{
					var fieldSeg = owner.Segments.Items[pos] as AbstractSegment;
					CharPosition selection = new CharPosition(pos, fieldSeg?.DefaultSelection ?? 0);
					owner.SegmentsActionExecutor.ApplyAction(ActionRegistry.SelectActionKey, new object[] { selection, selection }, false, false);
					return true;
				}

				return false;
			}
		}

		protected partial class HighlightTextAction : AbstractFieldsEditorAction
		{
			public HighlightTextAction(FieldsEditor owner) : base(owner)
			{
			}
		}
	}
}
