/*
 * Base classes for the fields of a date editor. DateDisplayField connects a display field to a
 * DateTimeFieldsEditor and its spin model, and decides where assigned text is stored.
 * DateInputDisplayField adds a prompt character and reruns its editor-attachment logic when the
 * editor text, the prompt character or a display format changes. DateField offers the date editor
 * lookup and a check for line breaks in field text. Each class registers its own type as its
 * default style key in a static constructor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using GrapeCity.Windows.Views;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    ///日付編集の表示フィールドの基本クラスです。
    /// <see cref="DisplayField" /> クラスから派生します。
    /// </summary>
    public abstract class DateDisplayField : DisplayField
    {
        /// <summary>
        /// <see cref="DateDisplayField" /> クラスの静的メンバーを初期化します。
        /// </summary>
        static DateDisplayField()
        {
            // Registering its own type as the default style key lets the theme look up a style
            // keyed to DateDisplayField rather than to the base DisplayField.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DateDisplayField),
                new FrameworkPropertyMetadata(typeof(DateDisplayField)));
        }

        #region Internal Methods

        /// <summary>
        /// Empty in this base class, so a field that does not override it writes no XML content of
        /// its own.
        /// </summary>
        internal virtual void WriteXmlContent(System.Xml.XmlWriter w)
        {

        }

        internal virtual void ReadXmlContent(System.Xml.XmlReader r)
        {

        }

        #endregion

        #region Private Members

        /// <summary>
        /// Off by default, which sends text assignments through the base TextContent setter
        /// whenever an editor is attached.
        /// </summary>
        private bool _isTextSyncEnabled = false;

        internal DateTimeFieldsEditor DateEditor
        {
            get { return this.Editor as DateTimeFieldsEditor; }
        }

        /// <summary>
        /// Returns null when no editor is attached; otherwise it returns the spin model held by the
        /// DateTimeFieldsEditor.
        /// </summary>
        internal DateTimeSpinModel EditorModel
        {
            get
            {
                if (this.Editor != null)
                {
                    return this.DateEditor.ValueHolder;
                }
                else
                {
                    return null;
                }
            }
        }

        internal bool IsTextSyncEnabled
        {
            get { return this._isTextSyncEnabled; }
            set { this._isTextSyncEnabled = value; }
        }

        internal override string TextContent
        {
            get
            {
                return base.TextContent;
            }
            set
            {
                // Assigning text equal to the stored text does nothing.
                if (this.TextStore != value)
                {
                    // Without an editor, or with sync enabled, the text goes straight into
                    // TextStore; otherwise the base setter handles it.
                    if (this.Editor == null || this.IsTextSyncEnabled)
                    {
                        this.TextStore = value;
                    }
                    else
                    {
                        base.TextContent = value;
                    }
                }
            }
        }

        #endregion
    }
    /// <summary>
    ///日付の入力フィールドの基本クラスです。
    /// <see cref="DateDisplayField" /> クラスから派生します。
    /// </summary>
    public abstract class DateInputDisplayField : DateDisplayField
    {
        #region Constructors

        /// <summary>
        /// <see cref="DateInputDisplayField" /> クラスの静的メンバーを初期化します。
        /// </summary>
        static DateInputDisplayField()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DateInputDisplayField),
                new FrameworkPropertyMetadata(typeof(DateInputDisplayField)));
        }

        #endregion

        #region Public Bindable Properties

        /// <summary>
        /// インカーソルのプロンプト文字を取得または設定します。
        /// </summary>
        /// <value>インカーソルのプロンプト文字。</value>
        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        /// <summary>
        /// <see cref="PromptChar" /> 依存関係プロパティを表します。
        /// </summary>
        public static readonly DependencyProperty PromptCharProperty =
            FieldsEditor.PromptCharProperty.AddOwner(
            typeof(DateInputDisplayField),
            new FrameworkPropertyMetadata(OnPromptCharChanged));

        #endregion

        #region Private Static Methods

        private static void OnPromptCharChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            DateInputDisplayField _this = element as DateInputDisplayField;
            if (_this != null)
            {
                // A new prompt character reruns the attachment logic, so the field picks up the
                // new character.
                _this.OnEditorAttached();
            }
        }

        #endregion

        #region Private Methods

        internal override void OnEditorAttaching()
        {
            if (this.Editor != null)
            {
                // Subscribing here and unsubscribing in OnEditorDetaching keeps the handler from
                // staying attached to an editor the field has left.
                this.Editor.TextChanged += this.Editor_TextChanged;
            }
        }

        internal override void OnEditorDetaching()
        {
            if (this.Editor != null)
            {
                this.Editor.TextChanged -= this.Editor_TextChanged;
            }
        }

        private void Editor_TextChanged(object sender, EventArgs e)
        {
            // Every editor text change reruns the attachment logic for this field.
            this.OnEditorAttached();
        }

        /// <summary>
        /// Shared property-changed callback for display-format properties; it ignores objects that
        /// are not a DateInputDisplayField.
        /// </summary>
        internal static void OnDisplayFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var field = d as DateInputDisplayField;
            if (field != null)
            {
                field.OnEditorAttached();
                if (field.Editor != null)
                {
                    // The editor refresh runs only when the field is attached, after the field has
                    // redone its own attachment.
                    field.Editor.Refresh();
                }
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Default digit limits for an input field are a maximum of 2 and a minimum of 1; they are
        /// virtual, so a derived field can override them.
        /// </summary>
        internal virtual int MaxDigits
        {
            get { return 2; }
        }

        internal virtual int MinDigits
        {
            get { return 1; }
        }

        internal override bool IsInteractive
        {
            get { return true; }
        }

        #endregion
    }


    /// <summary>
    ///日付の編集に使用されるフィールドの基本クラスです。
    /// <see cref="Field" /> クラスから派生します。
    /// </summary>
    public abstract class DateField : Field
    {
        #region Internal Methods

        internal virtual void WriteFieldXml(System.Xml.XmlWriter w)
        {

        }

        internal virtual void ReadFieldXml(System.Xml.XmlReader r)
        {

        }

        #endregion

        internal DateTimeFieldsEditor DateEditor
        {
            get { return this.Editor as DateTimeFieldsEditor; }
        }

        #region Private Methods

        /// <summary>
        /// Null or empty text is allowed, and any character from NewLineFilter.NewLineChars makes
        /// the text disallowed; for example, text with a line break returns true.
        /// </summary>
        internal static bool ContainsDisallowedChars(string _this)
        {

            if (string.IsNullOrEmpty(_this))
            {
                return false;
            }
            if (_this.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1)
            {
                return true;
            }
            return false;
        }

        #endregion


        static DateField()
        {
            // Registers DateField as its own default style key, so a style keyed to this type
            // applies instead of the one for Field.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DateField),
                new FrameworkPropertyMetadata(typeof(DateField)));
        }

        public string Text { get; set; }
        public static void InitializeDateFieldType() { }
        internal virtual int SelectionDisplayLength { get; set; }
        internal virtual int ClampCaretIndex(int index) => default!;
        internal virtual double GetLeadingWidth() => default!;
        internal virtual string ComposeDisplayText(string composition) => default!;
        internal virtual void OnDetach() { }
        internal virtual void UpdateTextSnapshot() { }
        internal virtual void OnPropertyChangedCore(global::System.Windows.DependencyPropertyChangedEventArgs e) { }
        internal virtual global::System.Windows.Rect GetCaretBounds() => default!;
        internal virtual bool HasActiveEditor { get; set; }
        internal virtual bool HasLocalValue { get; set; }
        internal virtual void UpdateCompositionRanges() { }
        internal virtual void SynchronizeValueProperty() { }
        internal virtual void RegisterValueField() { }
        internal virtual global::AdornedTarget CreateAutomationPeer() => default!;
    }
}
