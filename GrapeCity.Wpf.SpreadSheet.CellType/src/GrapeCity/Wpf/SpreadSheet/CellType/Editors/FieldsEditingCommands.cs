/*
 * Defines twenty-nine lazily created routed UI commands for field-based editors. They cover caret
 * movement and selection by character or field, spin up and down, clearing, deleting by character
 * or field, and moving between fields with or without continuing to the next control. TabForward
 * and TabBackward are internal; the other twenty-seven are public. While a getter's backing field
 * is null, it calls CommandBindingHelper.Command with that field by reference, SR text under
 * "FieldsEditingCommands." plus the property name plus "Text", the property name as command name,
 * and this class as owner. The class registers no bindings or handlers, so editors must bind to
 * the instances returned here.
 */
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Defines standard CommandBinding classes for editor.
    /// </summary>
    public static class FieldsEditingCommands
    {
        /// <summary>
        /// The fields are declared in a different order from their properties; each field is read
        /// and written only by its own getter.
        /// </summary>
        private static RoutedUICommand _moveLeftByField;

        private static RoutedUICommand _moveRightByField;

        private static RoutedUICommand _spinUp;

        private static RoutedUICommand _spinDown;

        private static RoutedUICommand _moveToFirst;

        private static RoutedUICommand _moveToLast;

        private static RoutedUICommand _moveToFirstFieldStart;

        private static RoutedUICommand _moveToLastFieldEnd;

        private static RoutedUICommand _moveLeftByCharacter;

        private static RoutedUICommand _moveRightByCharacter;

        /// <summary>
        /// Backs the internal TabForward property, which is reachable only from inside this
        /// assembly.
        /// </summary>
        private static RoutedUICommand _tabForward;

        private static RoutedUICommand _tabBackward;

        private static RoutedUICommand _nextField;

        /// <summary>
        /// Kept separate from _nextField, so a handler can tell moving within the fields apart from
        /// moving on to the next control after the last field.
        /// </summary>
        private static RoutedUICommand _nextFieldThenControl;

        private static RoutedUICommand _previousField;

        private static RoutedUICommand _previousFieldThenControl;

        /// <summary>
        /// The select fields mirror the move fields one for one, so each caret move has a matching
        /// selection-extending command.
        /// </summary>
        private static RoutedUICommand _selectLeftByCharacter;

        private static RoutedUICommand _selectRightByCharacter;

        private static RoutedUICommand _selectLeftByField;

        private static RoutedUICommand _selectRightByField;

        private static RoutedUICommand _selectToFirst;

        private static RoutedUICommand _selectToLast;

        private static RoutedUICommand _selectToFirstFieldStart;

        private static RoutedUICommand _selectToLastFieldEnd;

        /// <summary>
        /// A different field from the _clear in CalendarCommands; the two Clear commands share a
        /// name but have different owner types.
        /// </summary>
        private static RoutedUICommand _clear;

        /// <summary>
        /// The four delete fields come in pairs: next or previous, crossed with one character or a
        /// whole field.
        /// </summary>
        private static RoutedUICommand _deleteNextCharacter;

        private static RoutedUICommand _deleteNextCharactersByField;

        private static RoutedUICommand _deletePreviousCharacter;

        private static RoutedUICommand _deletePreviousCharactersByField;

        /// <summary>
        /// Move focus of spin up.
        /// </summary>
        public static RoutedUICommand SpinUp
        {
            get
            {
                // The check looks only at this field; if it were still null on a later read, the
                // helper would be called again.
                if (null == _spinUp)
                {
                    // Every resource key here ends in "Text", while the command name passed next
                    // to it does not.
                    return CommandBindingHelper.Command(ref _spinUp, SR.GetString("FieldsEditingCommands.SpinUpText"), "SpinUp", typeof(FieldsEditingCommands));
                }
                return _spinUp;
            }
        }

        /// <summary>
        /// Move focus of spin down.
        /// </summary>
        public static RoutedUICommand SpinDown
        {
            get
            {
                if (null == _spinDown)
                {
                    // SpinDown uses the same key pattern as SpinUp, differing only in the property
                    // name.
                    return CommandBindingHelper.Command(ref _spinDown, SR.GetString("FieldsEditingCommands.SpinDownText"), "SpinDown", typeof(FieldsEditingCommands));
                }
                return _spinDown;
            }
        }

        /// <summary>
        /// Move focus left by field element.
        /// </summary>
        public static RoutedUICommand MoveLeftByField
        {
            get
            {
                if (null == _moveLeftByField)
                {
                    // MoveLeftByField and MoveRightByField form a left-right pair;
                    // SelectLeftByField and SelectRightByField are their selection counterparts,
                    // with their own keys and names.
                    return CommandBindingHelper.Command(ref _moveLeftByField, SR.GetString("FieldsEditingCommands.MoveLeftByFieldText"), "MoveLeftByField", typeof(FieldsEditingCommands));
                }
                return _moveLeftByField;
            }
        }

        /// <summary>
        /// Move focus right by field element.
        /// </summary>
        public static RoutedUICommand MoveRightByField
        {
            get
            {
                if (null == _moveRightByField)
                {
                    return CommandBindingHelper.Command(ref _moveRightByField, SR.GetString("FieldsEditingCommands.MoveRightByFieldText"), "MoveRightByField", typeof(FieldsEditingCommands));
                }
                return _moveRightByField;
            }
        }

        /// <summary>
        /// Move focus to the first field element.
        /// </summary>
        public static RoutedUICommand MoveToFirst
        {
            get
            {
                if (null == _moveToFirst)
                {
                    // MoveToFirst and MoveToLast target a field element, while
                    // MoveToFirstFieldStart and MoveToLastFieldEnd target a caret position; each
                    // of the four is a separate command.
                    return CommandBindingHelper.Command(ref _moveToFirst, SR.GetString("FieldsEditingCommands.MoveToFirstText"), "MoveToFirst", typeof(FieldsEditingCommands));
                }
                return _moveToFirst;
            }
        }

        /// <summary>
        /// Move focus to the last field element.
        /// </summary>
        public static RoutedUICommand MoveToLast
        {
            get
            {
                if (null == _moveToLast)
                {
                    return CommandBindingHelper.Command(ref _moveToLast, SR.GetString("FieldsEditingCommands.MoveToLastText"), "MoveToLast", typeof(FieldsEditingCommands));
                }
                return _moveToLast;
            }
        }

        /// <summary>
        /// Move caret position to the first field start position.
        /// </summary>
        public static RoutedUICommand MoveToFirstFieldStart
        {
            get
            {
                if (null == _moveToFirstFieldStart)
                {
                    // The command name is the full property name, so it can be told apart from
                    // MoveToFirst by name as well as by instance.
                    return CommandBindingHelper.Command(ref _moveToFirstFieldStart, SR.GetString("FieldsEditingCommands.MoveToFirstFieldStartText"), "MoveToFirstFieldStart", typeof(FieldsEditingCommands));
                }
                return _moveToFirstFieldStart;
            }
        }

        /// <summary>
        /// Move caret position to the last field end position.
        /// </summary>
        public static RoutedUICommand MoveToLastFieldEnd
        {
            get
            {
                if (null == _moveToLastFieldEnd)
                {
                    return CommandBindingHelper.Command(ref _moveToLastFieldEnd, SR.GetString("FieldsEditingCommands.MoveToLastFieldEndText"), "MoveToLastFieldEnd", typeof(FieldsEditingCommands));
                }
                return _moveToLastFieldEnd;
            }
        }

        /// <summary>
        /// Move caret left by one character.
        /// </summary>
        public static RoutedUICommand MoveLeftByCharacter
        {
            get
            {
                if (null == _moveLeftByCharacter)
                {
                    // MoveLeftByCharacter and MoveRightByCharacter are the single-character
                    // counterparts of the by-field moves above.
                    return CommandBindingHelper.Command(ref _moveLeftByCharacter, SR.GetString("FieldsEditingCommands.MoveLeftByCharacterText"), "MoveLeftByCharacter", typeof(FieldsEditingCommands));
                }
                return _moveLeftByCharacter;
            }
        }

        /// <summary>
        /// Move caret right by one character.
        /// </summary>
        public static RoutedUICommand MoveRightByCharacter
        {
            get
            {
                if (null == _moveRightByCharacter)
                {
                    return CommandBindingHelper.Command(ref _moveRightByCharacter, SR.GetString("FieldsEditingCommands.MoveRightByCharacterText"), "MoveRightByCharacter", typeof(FieldsEditingCommands));
                }
                return _moveRightByCharacter;
            }
        }

        /// <summary>
        /// Tab forward.
        /// </summary>
        internal static RoutedUICommand TabForward
        {
            get
            {
                if (null == _tabForward)
                {
                    // The owner type is FieldsEditingCommands even though the property is
                    // internal; only member visibility differs from the public commands.
                    return CommandBindingHelper.Command(ref _tabForward, SR.GetString("FieldsEditingCommands.TabForwardText"), "TabForward", typeof(FieldsEditingCommands));
                }
                return _tabForward;
            }
        }

        /// <summary>
        /// Tab backward.
        /// </summary>
        internal static RoutedUICommand TabBackward
        {
            get
            {
                if (null == _tabBackward)
                {
                    // TabBackward mirrors TabForward with its own field, key and name.
                    return CommandBindingHelper.Command(ref _tabBackward, SR.GetString("FieldsEditingCommands.TabBackwardText"), "TabBackward", typeof(FieldsEditingCommands));
                }
                return _tabBackward;
            }
        }

        /// <summary>
        /// Move focus to the next field element.
        /// </summary>
        public static RoutedUICommand NextField
        {
            get
            {
                if (null == _nextField)
                {
                    // NextField stays within the editor's fields; NextFieldThenControl, defined
                    // next, is the variant that continues to the next control.
                    return CommandBindingHelper.Command(ref _nextField, SR.GetString("FieldsEditingCommands.NextFieldText"), "NextField", typeof(FieldsEditingCommands));
                }
                return _nextField;
            }
        }

        /// <summary>
        /// Move focus to the next field, when reach the last field, continue move focus to next control.
        /// </summary>
        public static RoutedUICommand NextFieldThenControl
        {
            get
            {
                if (null == _nextFieldThenControl)
                {
                    // The ThenControl variant has its own resource key, so its display text can
                    // differ from NextField's.
                    return CommandBindingHelper.Command(ref _nextFieldThenControl, SR.GetString("FieldsEditingCommands.NextFieldThenControlText"), "NextFieldThenControl", typeof(FieldsEditingCommands));
                }
                return _nextFieldThenControl;
            }
        }

        /// <summary>
        /// Move focus to the previous field element.
        /// </summary>
        public static RoutedUICommand PreviousField
        {
            get
            {
                if (null == _previousField)
                {
                    // PreviousField and PreviousFieldThenControl mirror the next pair in the
                    // backward direction.
                    return CommandBindingHelper.Command(ref _previousField, SR.GetString("FieldsEditingCommands.PreviousFieldText"), "PreviousField", typeof(FieldsEditingCommands));
                }
                return _previousField;
            }
        }

        /// <summary>
        /// Move focus to the previous field, when reach the first field, continue move focus to previous control.
        /// </summary>
        public static RoutedUICommand PreviousFieldThenControl
        {
            get
            {
                if (null == _previousFieldThenControl)
                {
                    return CommandBindingHelper.Command(ref _previousFieldThenControl, SR.GetString("FieldsEditingCommands.PreviousFieldThenControlText"), "PreviousFieldThenControl", typeof(FieldsEditingCommands));
                }
                return _previousFieldThenControl;
            }
        }

        /// <summary>
        /// Selects to the left by one character.
        /// </summary>
        public static RoutedUICommand SelectLeftByCharacter
        {
            get
            {
                if (null == _selectLeftByCharacter)
                {
                    // The selection commands below follow the same lazy pattern as the move
                    // commands and pair with them by name.
                    return CommandBindingHelper.Command(ref _selectLeftByCharacter, SR.GetString("FieldsEditingCommands.SelectLeftByCharacterText"), "SelectLeftByCharacter", typeof(FieldsEditingCommands));
                }
                return _selectLeftByCharacter;
            }
        }

        /// <summary>
        /// Selects to the Right by one character.
        /// </summary>
        public static RoutedUICommand SelectRightByCharacter
        {
            get
            {
                if (null == _selectRightByCharacter)
                {
                    return CommandBindingHelper.Command(ref _selectRightByCharacter, SR.GetString("FieldsEditingCommands.SelectRightByCharacterText"), "SelectRightByCharacter", typeof(FieldsEditingCommands));
                }
                return _selectRightByCharacter;
            }
        }

        /// <summary>
        /// Selects to left by field.
        /// </summary>
        public static RoutedUICommand SelectLeftByField
        {
            get
            {
                if (null == _selectLeftByField)
                {
                    // SelectLeftByField and SelectRightByField extend the selection by whole
                    // fields, as their summaries state.
                    return CommandBindingHelper.Command(ref _selectLeftByField, SR.GetString("FieldsEditingCommands.SelectLeftByFieldText"), "SelectLeftByField", typeof(FieldsEditingCommands));
                }
                return _selectLeftByField;
            }
        }

        /// <summary>
        /// Selects to the right by field.
        /// </summary>
        public static RoutedUICommand SelectRightByField
        {
            get
            {
                if (null == _selectRightByField)
                {
                    return CommandBindingHelper.Command(ref _selectRightByField, SR.GetString("FieldsEditingCommands.SelectRightByFieldText"), "SelectRightByField", typeof(FieldsEditingCommands));
                }
                return _selectRightByField;
            }
        }

        /// <summary>
        /// Select to the first field element.
        /// </summary>
        public static RoutedUICommand SelectToFirst
        {
            get
            {
                if (null == _selectToFirst)
                {
                    // SelectToFirst and SelectToLast pair with MoveToFirst and MoveToLast.
                    return CommandBindingHelper.Command(ref _selectToFirst, SR.GetString("FieldsEditingCommands.SelectToFirstText"), "SelectToFirst", typeof(FieldsEditingCommands));
                }
                return _selectToFirst;
            }
        }

        /// <summary>
        /// Selects to the last field element.
        /// </summary>
        public static RoutedUICommand SelectToLast
        {
            get
            {
                if (null == _selectToLast)
                {
                    return CommandBindingHelper.Command(ref _selectToLast, SR.GetString("FieldsEditingCommands.SelectToLastText"), "SelectToLast", typeof(FieldsEditingCommands));
                }
                return _selectToLast;
            }
        }

        /// <summary>
        /// Selects to the first field start position.
        /// </summary>
        public static RoutedUICommand SelectToFirstFieldStart
        {
            get
            {
                if (null == _selectToFirstFieldStart)
                {
                    // SelectToFirstFieldStart and SelectToLastFieldEnd pair with the
                    // caret-position moves MoveToFirstFieldStart and MoveToLastFieldEnd.
                    return CommandBindingHelper.Command(ref _selectToFirstFieldStart, SR.GetString("FieldsEditingCommands.SelectToFirstFieldStartText"), "SelectToFirstFieldStart", typeof(FieldsEditingCommands));
                }
                return _selectToFirstFieldStart;
            }
        }

        /// <summary>
        /// Select to the last field end position.
        /// </summary>
        public static RoutedUICommand SelectToLastFieldEnd
        {
            get
            {
                if (null == _selectToLastFieldEnd)
                {
                    return CommandBindingHelper.Command(ref _selectToLastFieldEnd, SR.GetString("FieldsEditingCommands.SelectToLastFieldEndText"), "SelectToLastFieldEnd", typeof(FieldsEditingCommands));
                }
                return _selectToLastFieldEnd;
            }
        }

        /// <summary>
        /// Clear all.
        /// </summary>
        public static RoutedUICommand Clear
        {
            get
            {
                if (null == _clear)
                {
                    // This Clear is keyed "FieldsEditingCommands.ClearText", separate from the
                    // calendar Clear key.
                    return CommandBindingHelper.Command(ref _clear, SR.GetString("FieldsEditingCommands.ClearText"), "Clear", typeof(FieldsEditingCommands));
                }
                return _clear;
            }
        }

        /// <summary>
        /// Delete next character.
        /// </summary>
        public static RoutedUICommand DeleteNextCharacter
        {
            get
            {
                if (null == _deleteNextCharacter)
                {
                    // DeleteNextCharacter and DeletePreviousCharacter work by single character;
                    // the ByField variants that follow each have their own command.
                    return CommandBindingHelper.Command(ref _deleteNextCharacter, SR.GetString("FieldsEditingCommands.DeleteNextCharacterText"), "DeleteNextCharacter", typeof(FieldsEditingCommands));
                }
                return _deleteNextCharacter;
            }
        }

        /// <summary>
        /// Delete next characters by field.
        /// </summary>
        public static RoutedUICommand DeleteNextCharactersByField
        {
            get
            {
                if (null == _deleteNextCharactersByField)
                {
                    // The property name uses the plural "Characters", and the key and command name
                    // follow that spelling exactly.
                    return CommandBindingHelper.Command(ref _deleteNextCharactersByField, SR.GetString("FieldsEditingCommands.DeleteNextCharactersByFieldText"), "DeleteNextCharactersByField", typeof(FieldsEditingCommands));
                }
                return _deleteNextCharactersByField;
            }
        }

        /// <summary>
        /// Delete previous character.
        /// </summary>
        public static RoutedUICommand DeletePreviousCharacter
        {
            get
            {
                if (null == _deletePreviousCharacter)
                {
                    // DeletePreviousCharacter mirrors DeleteNextCharacter in the backward
                    // direction.
                    return CommandBindingHelper.Command(ref _deletePreviousCharacter, SR.GetString("FieldsEditingCommands.DeletePreviousCharacterText"), "DeletePreviousCharacter", typeof(FieldsEditingCommands));
                }
                return _deletePreviousCharacter;
            }
        }

        /// <summary>
        /// Delete previous characters by field.
        /// </summary>
        public static RoutedUICommand DeletePreviousCharactersByField
        {
            get
            {
                if (null == _deletePreviousCharactersByField)
                {
                    // The last command in the class; like every getter here, it returns the
                    // helper's result on first creation and the stored field afterward.
                    return CommandBindingHelper.Command(ref _deletePreviousCharactersByField, SR.GetString("FieldsEditingCommands.DeletePreviousCharactersByFieldText"), "DeletePreviousCharactersByField", typeof(FieldsEditingCommands));
                }
                return _deletePreviousCharactersByField;
            }
        }
    }
}
