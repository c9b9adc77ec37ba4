/*
 * Base type for the display-only parts of a number editor. It reaches its hosting editor and the
 * current thread's culture number format. It also registers itself as its own default style key.
 * Its content visual is a brush state that swaps the foreground to the number control's negative
 * brush while the value is negative.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public abstract class NumberDisplayField : DisplayField
    {
        internal NumberFieldsEditor HostEditor
        {
            get
            {
                return Editor as NumberFieldsEditor;
            }
        }

        /// <summary>
        /// Read from the calling thread's culture on every access and never cached, so a change to
        /// the thread's culture shows up on the next read.
        /// </summary>
        internal static NumberFormatInfo CurrentNumberFormat
        {
            get
            {
                return Thread.CurrentThread.CurrentCulture.NumberFormat;
            }
        }

        static NumberDisplayField()
        {
            DisplayField.DoNothing();
            Type typeFromHandle = typeof(NumberDisplayField);
            // The empty DisplayField.DoNothing call touches the base type first, so its type
            // initialization has run before this override makes the type its own default style
            // key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
        }

        /// <summary>
        /// Every number display field draws through a NegativeBrushState, so negative-value
        /// colouring applies to all subclasses without further code.
        /// </summary>
        internal override DisplayFieldBrushState CreateContentVisual()
        {
            return new NegativeBrushState(this);
        }

        internal static void DoNothing()
        {
        }

        internal virtual void WriteXmlContent(XmlWriter writer)
        {
        }

        internal virtual void ReadXmlContent(XmlReader reader)
        {
        }

        protected NumberDisplayField()
        {
        }

        private class NegativeBrushState : DisplayFieldBrushState
        {
            internal NegativeBrushState(NumberDisplayField field)
                : base(field)
            {
            }

            /// <summary>
            /// Returns the control's NegativeForeground only when the owner field has an editor,
            /// that editor's UiScope is a GcNumber, the control is enabled and its SignState is
            /// Negative. In every other case, including a null OwnerField, it falls back to the
            /// base brush.
            /// </summary>
            internal override Brush ForegroundBrush
            {
                get
                {
                    if (OwnerField != null && OwnerField.Editor != null)
                    {
                        GcNumber number = OwnerField.Editor.UiScope as GcNumber;
                        if (number != null && number.IsEnabled && number.SignState == SignState.Negative)
                        {
                            return number.NegativeForeground;
                        }
                    }

                    return base.ForegroundBrush;
                }
            }

            internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.OwnerField OwnerField { get; set; }
        }
    }
}
