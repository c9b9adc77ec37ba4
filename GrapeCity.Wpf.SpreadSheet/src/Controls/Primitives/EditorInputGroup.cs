/*
 * Combines several editor input items into one composite editor. Group-level IsReadOnly,
 * AutoOverwrite and AllowEmptyState values are pushed down to child items when they change, and
 * the first two are also copied onto each input item as it is added. InputComplete events from
 * children can move keyboard focus to the next visible, focusable item, or, when no next item
 * takes focus, call the OnGroupInputComplete hook. The group tracks whether all of its input
 * children are empty, reports changes to a parent group and clears its children when it becomes
 * empty. While empty, it draws watermark text in OnRender inside the area returned by
 * GetWatermarkBounds.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    [DesignTimeVisible(false)]
	internal class EditorInputGroup : EditorGroup
	{
        /// <summary>
        /// Defaults to false; read only when a child completes its input, so no change callback is
        /// needed.
        /// </summary>
        public static readonly DependencyProperty AutoAdvanceProperty;
        /// <summary>
        /// Defaults to false; copied onto EditorInputBase children when it changes and when a child
        /// is added.
        /// </summary>
        public static readonly DependencyProperty AutoOverwriteProperty;
        /// <summary>
        /// Defaults to an empty string; the coerce callback turns null into "" so
        /// OnPreviewTextInput can read Length without a null check.
        /// </summary>
        public static readonly DependencyProperty SelectNextInputCharactersProperty;
        /// <summary>
        /// Defaults to true; only EditorNumericInput children receive it, and only when the value
        /// changes, not when a child is added.
        /// </summary>
        public static readonly DependencyProperty AllowEmptyStateProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        /// <summary>
        /// These five watermark properties are registered with AffectsRender, so setting any of
        /// them triggers OnRender again.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty;
        public static readonly DependencyProperty WatermarkBrushProperty;
        public static readonly DependencyProperty WatermarkEnabledProperty;
        public static readonly DependencyProperty WatermarkAlignmentProperty;
        public static readonly DependencyProperty WatermarkBehaviorProperty;

		static EditorInputGroup()
		{
			AutoAdvanceProperty = DependencyProperty.Register(
                "AutoAdvance",
				typeof( bool ),
				typeof( EditorInputGroup ),
				new FrameworkPropertyMetadata( false)
				);

			AutoOverwriteProperty = DependencyProperty.Register(
                "AutoOverwrite",
				typeof( bool ),
				typeof( EditorInputGroup ),
				new UIPropertyMetadata( false, OnAutoOverwriteChanged )
				);

            // WPF runs the coerce callback before the changed callback, so
            // OnSelectNextInputCharactersChanged never receives null.
            SelectNextInputCharactersProperty = DependencyProperty.Register(
                "SelectNextInputCharacters",
                typeof(string),
                typeof(EditorInputGroup),
                new UIPropertyMetadata(
                    "",
                    OnSelectNextInputCharactersChanged,
                    OnCoerceSelectNextInputCharacters));

            AllowEmptyStateProperty = DependencyProperty.Register(
                "AllowEmptyState",
				typeof( bool ),
				typeof( EditorInputGroup ),
				new UIPropertyMetadata( true, OnAllowEmptyStateChanged )
				);

			IsReadOnlyProperty = DependencyProperty.Register(
                "IsReadOnly",
				typeof( bool ),
				typeof( EditorInputGroup ),
				new UIPropertyMetadata( false, OnIsReadOnlyChanged )
				);

			WatermarkTextProperty = DependencyProperty.Register(
				"WatermarkText",
				typeof( string ),
				typeof( EditorInputGroup ),
				new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender )
				);

			WatermarkBrushProperty = DependencyProperty.Register(
				"WatermarkBrush",
				typeof( Brush ),
				typeof( EditorInputGroup ),
				new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender )
				);

			WatermarkEnabledProperty = DependencyProperty.Register(
				"WatermarkEnabled",
				typeof( bool ),
				typeof( EditorInputGroup ),
				new FrameworkPropertyMetadata( true, FrameworkPropertyMetadataOptions.AffectsRender )
				);
			WatermarkAlignmentProperty = DependencyProperty.Register(
				"WatermarkAlignment",
				typeof( HorizontalAlignment ),
				typeof( EditorInputGroup ),
				new FrameworkPropertyMetadata( HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsRender )
				);
			WatermarkBehaviorProperty = DependencyProperty.Register(
				"WatermarkBehavior",
				typeof( eWatermarkBehavior ),
				typeof( EditorInputGroup ),
				new FrameworkPropertyMetadata( eWatermarkBehavior.HideOnFocus, FrameworkPropertyMetadataOptions.AffectsRender));

            // Class handlers are registered once for the type, so every instance reacts to
            // InputComplete and InputChanged as those events route through it from its children.
            EventManager.RegisterClassHandler(typeof(EditorInputGroup), EditorInputBase.InputCompleteEvent, new RoutedEventHandler(HandleInputComplete));
            EventManager.RegisterClassHandler(typeof(EditorInputGroup), EditorInputBase.InputChangedEvent, new RoutedEventHandler(HandleInputChanged));

        }

        /// <summary>Gets or sets the boolean value representing whether automatic input advance is enabled.</summary>		
        /// <seealso cref="AutoAdvanceProperty"/>
        public bool AutoAdvance
        {
            get { return (bool)this.GetValue( EditorInputGroup.AutoAdvanceProperty ); }
            set { this.SetValue( EditorInputGroup.AutoAdvanceProperty, value ); }
        }

        /// <summary>
        /// Static callbacks like this one forward to a virtual instance method so subclasses can
        /// override the reaction; the casts hold because the property is registered as bool.
        /// </summary>
        private static void OnAutoOverwriteChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            EditorInputGroup g = o as EditorInputGroup;
            if( g != null )
                g.OnAutoOverwriteChanged( (bool)e.OldValue, (bool)e.NewValue );
        }

        /// <summary>
        /// Writes only to EditorInputBase children whose value differs, which avoids setting a
        /// value that is already in place; other items are skipped.
        /// </summary>
        protected virtual void OnAutoOverwriteChanged( bool oldValue, bool newValue )
        {
            foreach( UIElement element in this.Items )
            {
                EditorInputBase input = element as EditorInputBase;
                if( input != null && input.AutoOverwrite != newValue )
                    input.AutoOverwrite = newValue;
            }
        }

        /// <summary>Gets or sets the boolean value representing whether text selection should occur automatically as text box gets focus.</summary>		
        public bool AutoOverwrite
        {
            get { return (bool)this.GetValue( EditorInputGroup.AutoOverwriteProperty ); }
            set { this.SetValue( EditorInputGroup.AutoOverwriteProperty, value ); }
        }

        private static object OnCoerceSelectNextInputCharacters( DependencyObject o, object value )
        {
            EditorInputGroup g = o as EditorInputGroup;
            if( g != null )
                 return g.OnCoerceSelectNextInputCharacters( (string)value );

            return value;
        }

        private static void OnSelectNextInputCharactersChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            EditorInputGroup g = o as EditorInputGroup;
            if( g != null )
                g.OnSelectNextInputCharactersChanged( (string)e.OldValue, (string)e.NewValue );
        }

        /// <summary>
        /// A null value becomes "", and any other string passes through unchanged.
        /// </summary>
        protected virtual string OnCoerceSelectNextInputCharacters( string value )
        {
            if( value == null )
                value = "";

            return value;
        }

        /// <summary>
        /// Does nothing here; a hook for subclasses.
        /// </summary>
        protected virtual void OnSelectNextInputCharactersChanged( string oldValue, string newValue )
        {
        }

        /// <summary>Gets or sets the string representing the characters that will automatically advance input to the next input item.</summary>		
        public string SelectNextInputCharacters
        {
            get { return (string)this.GetValue( EditorInputGroup.SelectNextInputCharactersProperty ); }
            set { this.SetValue( EditorInputGroup.SelectNextInputCharactersProperty, value ); }
        }

        private static void OnAllowEmptyStateChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            EditorInputGroup g = o as EditorInputGroup;
            if( g != null )
                g.OnAllowEmptyStateChanged( (bool)e.OldValue, (bool)e.NewValue );
        }

        /// <summary>
        /// Sets AllowEmptyState on each EditorNumericInput child, even when the child already has
        /// that value; other item types are left as they are.
        /// </summary>
        protected virtual void OnAllowEmptyStateChanged( bool oldValue, bool newValue )
        {
            foreach( UIElement element in this.Items )
            {
                if( element is EditorNumericInput )
                    ((EditorNumericInput)element).AllowEmptyState = newValue;
            }
        }

        /// <summary>Gets or sets the boolean value representing whether the input group allows an Empty State.</summary>		
        public bool AllowEmptyState
        {
            get { return (bool)this.GetValue( EditorInputGroup.AllowEmptyStateProperty ); }
            set { this.SetValue( EditorInputGroup.AllowEmptyStateProperty, value ); }
        }


        private static void OnIsReadOnlyChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            EditorInputGroup g = o as EditorInputGroup;
            if( g != null )
                g.OnIsReadOnlyChanged( (bool)e.OldValue, (bool)e.NewValue );
        }

        /// <summary>
        /// Sets IsReadOnly on every EditorInputBase child, so the group value overrides any value
        /// set on the child earlier.
        /// </summary>
        protected virtual void OnIsReadOnlyChanged( bool oldValue, bool newValue )
        {
            foreach( UIElement element in this.Items )
            {
                if( element is EditorInputBase )
                    ((EditorInputBase)element).IsReadOnly = newValue;
            }
        }

        /// <summary>Gets or sets the boolean representing whether this input allows editing.</summary>
        /// <seealso cref="IsReadOnlyProperty"/>
        public bool IsReadOnly
        {
            get { return (bool)this.GetValue( EditorInputGroup.IsReadOnlyProperty ); }
            set { this.SetValue( EditorInputGroup.IsReadOnlyProperty, value ); }
        }

		/// <summary>Gets/sets watermark text.</summary>		
		[DefaultValue( null )]
		[Description( "Indicates watermark text displayed on the input control when control is empty." )]
		[Category( "Watermark" )]
		public string WatermarkText
		{
			set
			{
				this.SetValue( EditorInputGroup.WatermarkTextProperty, value );
			}
			get
			{
				return (string)this.GetValue( EditorInputGroup.WatermarkTextProperty );
			}
		}

		/// <summary>Gets/sets watermark text brsuh.</summary>		
		[Browsable( true )]
		[Description( "Indicates watermark text brush." )]
		[Category( "Watermark" )]
		public System.Windows.Media.Brush WatermarkBrush
		{
			set
			{
				this.SetValue( EditorInputGroup.WatermarkBrushProperty, value );
			}
			get
			{
				return (System.Windows.Media.Brush)this.GetValue( EditorInputGroup.WatermarkBrushProperty );
			}
		}

		/// <summary>Gets/sets whether watermark input is enabled.</summary>
		[DefaultValue(true)]
		[Description("Indicates whether watermark text is displayed if set for the input items.")]
		[Category("Watermark")]
		public bool WatermarkEnabled
		{
			set
			{
				this.SetValue(EditorInputGroup.WatermarkEnabledProperty, value);
			}
			get
			{
				return (bool)this.GetValue(EditorInputGroup.WatermarkEnabledProperty);
			}
		}

		/// <summary>Gets/sets watermark text alignment.</summary>
		[DefaultValue(HorizontalAlignment.Left)]
		[Description("Indicates watermark text alignment.")]
		[Category("Watermark")]
		public HorizontalAlignment WatermarkAlignment
		{
			set
			{
				this.SetValue(EditorInputGroup.WatermarkAlignmentProperty, value);
			}
			get
			{
				return (HorizontalAlignment)this.GetValue(EditorInputGroup.WatermarkAlignmentProperty);
			}
		}

		/// <summary>Gets/sets the watermark behavior.</summary>
		[Category( "Watermark" )]
		[Description( "Indicates watermark hiding behaviour." )]
		public eWatermarkBehavior WatermarkBehavior
		{
			set
			{
				this.SetValue( EditorInputGroup.WatermarkBehaviorProperty, value );
			}
			get
			{
				return (eWatermarkBehavior)this.GetValue( EditorInputGroup.WatermarkBehaviorProperty );
			}
		}

        /// <summary>
        /// A newly added input inherits the group's IsReadOnly and AutoOverwrite; emptiness is
        /// recomputed on every add or remove because the set of inputs has changed.
        /// </summary>
        protected override void OnVisualChildrenChanged( DependencyObject visualAdded, DependencyObject visualRemoved )
        {
            if( visualAdded is EditorInputBase )
            {
                EditorInputBase input = visualAdded as EditorInputBase;
                input.IsReadOnly = this.IsReadOnly;
                input.AutoOverwrite = this.AutoOverwrite;
            }

            UpdateIsEmpty();

            base.OnVisualChildrenChanged( visualAdded, visualRemoved );
        }

        /// <summary>
        /// Validates the item that is losing focus before the base class handles the change; the
        /// result of ValidateInput is not used here.
        /// </summary>
        protected override void OnFocusedItemChanged( EditorElement previousFocus )
        {
            this.ValidateInput( previousFocus );

            base.OnFocusedItemChanged( previousFocus );
        }

        /// <summary>
        /// Accepts every item by default; subclasses override it to reject input, which also stops
        /// auto-advance in HandleInputComplete.
        /// </summary>
        protected virtual bool ValidateInput( EditorElement inputItem )
        {
            return true;
        }

        private static void HandleInputComplete( object sender, RoutedEventArgs e )
        {
            ((EditorInputGroup)sender).HandleInputComplete( e );
        }

        /// <summary>
        /// With AutoAdvance on and focus in item 0 of three visible, focusable items, the next item
        /// takes focus and nothing else happens. In the last item no next index exists, so
        /// OnGroupInputComplete runs. If validation fails or AutoAdvance is false, the condition
        /// short-circuits and neither step runs. When FocusedItem is null, the event's original
        /// source is validated instead.
        /// </summary>
        protected virtual void HandleInputComplete( RoutedEventArgs e )
        {
            if( this.ValidateInput( this.FocusedItem ?? e.OriginalSource as EditorElement) && AutoAdvance && !SelectNextInput() )
                this.OnGroupInputComplete();
        }

        protected virtual void OnGroupInputComplete()
        {
        }

        private static void HandleInputChanged( object sender, RoutedEventArgs e )
        {
            ((EditorInputGroup)sender).OnChildInputChanged( e );
        }

        protected virtual void OnChildInputChanged( RoutedEventArgs e )
        {
        }

        private bool SelectNextInput()
        {
            return this.SelectInputItem( true );
        }

        private bool SelectPreviousInput()
        {
            return this.SelectInputItem( false );
        }

        /// <summary>
        /// If keyboard focus is not on a direct item, for example on an element nested inside one,
        /// the search starts from the group itself, which picks the first or last visible item.
        /// Returns true only when the target is one of the items and Focus() succeeds.
        /// </summary>
        internal bool SelectInputItem( bool moveForward )
        {
            UIElement e = Keyboard.FocusedElement as UIElement;
            if( e == null || !Items.Contains(e))
                e = this;

            EditorElement nextTabItem = GetNextTabElement( e, !moveForward ) as EditorElement;
            return nextTabItem != null && Items.Contains(nextTabItem) && nextTabItem.Focus();
        }

        /// <summary>
        /// When starting from the group, returns the first visible item (or the last, when going
        /// backwards) without checking Focusable. When starting from an item, GetItemIndex scans
        /// onward from that item's index.
        /// </summary>
        private DependencyObject GetNextTabElement( UIElement elementWithFocus, bool goBackwards )
        {
            if( this == elementWithFocus || !Items.Contains(elementWithFocus))
            {
                if( goBackwards )
                {
                    if( Items.Count > 0 )
                    {
                        for( int i = Items.Count - 1; i >= 0; i-- )
                        {
                            UIElement item = Items[ i ];
                            if( item != null && item.Visibility == Visibility.Visible )
                                return item;
                        }
                    }
                }
                else
                {
                    if( Items.Count > 0 )
                    {
                        for( int i = 0; i < Items.Count; i++ )
                        {
                            UIElement item = Items[ i ];
                            if( item != null && item.Visibility == Visibility.Visible )
                                return item;
                        }
                    }
                }
            }
            else if( Items.Contains( elementWithFocus ) )
            {
                int nextIndex = GetItemIndex( Items.IndexOf( elementWithFocus ), goBackwards ? -1 : 1 );
                if( nextIndex >= 0 )
                    return Items[ nextIndex ];
            }

            return null;
        }

        /// <summary>
        /// Scans from start toward one end and returns the first visible, focusable index, or -1.
        /// Example: with 4 items and start 1 going forward, end is 3, so indexes 2 and then 3 are
        /// checked. With start 3, the method returns -1 at once. Going backward from 2, it checks 1
        /// and then 0.
        /// </summary>
        private int GetItemIndex( int start, int direction )
        {
            // The early returns above guarantee that start lies strictly between the ends, so i
            // never steps past end.
            int i = start, end, inc;
            if( direction >= 0 )
            {
                end = Items.Count - 1;
                inc = 1;

                if( start >= end )
                    return -1;
            }
            else
            {
                end = 0;
                inc = -1;

                if( start <= end )
                    return -1;
            }

            do
            {
                i += inc;
                UIElement item = Items[ i ];
                if( item != null && item.Visibility == Visibility.Visible && item.Focusable )
                    return i;
            }
            while( end != i );

            return -1;
        }

        /// <summary>
        /// The group is empty unless a direct EditorInputBase or nested EditorInputGroup child
        /// reports that it is not; other elements are ignored, and a group with no items counts as
        /// empty.
        /// </summary>
        public virtual void UpdateIsEmpty()
        {
            bool isEmpty = true;
            foreach( UIElement element in this.Items )
            {
                if( element is EditorInputBase && !((EditorInputBase)element).IsEmpty )
                {
                    isEmpty = false;
                    break;
                }
                else if( element is EditorInputGroup && !((EditorInputGroup)element).IsEmpty )
                {
                    isEmpty = false;
                    break;
                }
            }
            this.IsEmpty = isEmpty;
        }

        /// <summary>
        /// Starts as true, so a new group shows its watermark until a child reports content.
        /// </summary>
        private bool _IsEmpty = true;

        [Browsable(false)]
        public bool IsEmpty
        {
            get { 
                return _IsEmpty; 
            }
            // Acts only when the value actually changes. Becoming empty clears every child through
            // ResetValue. The parent group then recomputes its own state, so a change passes up
            // through nested groups before the hook runs and the watermark is redrawn.
            set
            {
                if( this._IsEmpty != value )
                {
                    _IsEmpty = value;
                    if( _IsEmpty )
                        this.ResetValue();

                    if( this.Parent is EditorInputGroup )
                        ((EditorInputGroup)this.Parent).UpdateIsEmpty();

                    this.OnIsEmptyChanged();
                    this.InvalidateVisual();
                }
            }
        }

        protected virtual void OnIsEmptyChanged()
        {
        }

        /// <summary>
        /// The HideOnFocus watermark depends on keyboard focus, so a redraw is needed whenever
        /// focus enters or leaves the group.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged( DependencyPropertyChangedEventArgs e )
        {
            if( WatermarkEnabled )
                InvalidateVisual();
            
            base.OnIsKeyboardFocusWithinChanged( e );
        }

        /// <summary>
        /// Under HideOnFocus, the watermark is hidden while focus is anywhere inside the group. Any
        /// other behavior only requires the group to be enabled and empty and to have non-empty
        /// watermark text.
        /// </summary>
        protected virtual bool RenderWatermark
        {
            get
            {
                if( !WatermarkEnabled )
                    return false;

				switch( this.WatermarkBehavior )
				{
					case eWatermarkBehavior.HideOnFocus:
						return !IsKeyboardFocusWithin && IsEnabled && IsEmpty && !string.IsNullOrEmpty( WatermarkText );
					default:
						return IsEnabled && IsEmpty && !string.IsNullOrEmpty( WatermarkText );
				}
            }
        }

        /// <summary>
        /// Marks each nested group and input item as empty; items of any other type are skipped.
        /// </summary>
        protected virtual void ResetValue()
        {
            foreach( object element in this.Items )
            {
                if( element is EditorInputGroup )
                    ((EditorInputGroup)element).IsEmpty = true;
                else if( element is EditorInputBase )
                    ((EditorInputBase)element).IsEmpty = true;
            }
        }

        /// <summary>
        /// Plain backing field with no change notification; nothing in this class reads it.
        /// </summary>
        private bool _IsUserInput;
        public bool IsUserInput
        {
            get { return _IsUserInput; }
            set { _IsUserInput = value; }
        }

		/// <summary>
		/// Example: with SelectNextInputCharacters set to "/-", typing "/" moves focus to the next
		/// item and marks the character handled so it is not inserted. If no next item takes focus,
		/// the character passes through. The base method runs in either case.
		/// </summary>
		protected override void OnPreviewTextInput( TextCompositionEventArgs e )
		{
            if( SelectNextInputCharacters.Length > 0 && SelectNextInputCharacters.Contains( e.Text ) && SelectNextInput() )
                e.Handled = true;
            
            base.OnPreviewTextInput( e );
		}

		/// <summary>
		/// The watermark is drawn before base.OnRender, and child items render as their own visuals
		/// on top of the group.
		/// </summary>
		protected override void OnRender( DrawingContext drawingContext )
		{
            if( RenderWatermark )
            {
                // With no brush set, the watermark falls back to the system ControlDarkBrush.
                Brush watermarkBrush = WatermarkBrush;
                if( watermarkBrush == null )
                    watermarkBrush = SystemColors.ControlDarkBrush;

                FormattedText formattedText = new FormattedText( WatermarkText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface( this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch ),
                    this.FontSize, watermarkBrush );

                MatrixTransform mt = null;

                // WPF mirrors right-to-left elements, so this transform flips the text back around
                // its own width, mapping x to Width - x. For 80-wide text, x 0 maps to 80.
                if(this.FlowDirection == FlowDirection.RightToLeft)
                {
                    mt = new MatrixTransform( -1, 0,
                                                0, 1,
                                                formattedText.Width, 0 );
                }

                if( mt != null )
                    drawingContext.PushTransform( mt );

                var bounds = GetWatermarkBounds();
                // Centers the text vertically: bounds 24 high and text 16 high give y = 4. Only
                // the bounds height is used, not bounds.Y.
                var origin = new Point( bounds.X, (bounds.Height - formattedText.Height) / 2 );

				// With bounds 100 wide and text 60 wide, Center adds 20 and Right adds 40; text
				// wider than the bounds gives a negative offset.
				if( WatermarkAlignment == HorizontalAlignment.Center )
					origin.X += (bounds.Width - formattedText.Width) / 2;
				else if( WatermarkAlignment == HorizontalAlignment.Right )
					origin.X += bounds.Width - formattedText.Width;

                drawingContext.DrawText( formattedText, origin);

                if( mt != null )
                    drawingContext.Pop();
            }

            base.OnRender( drawingContext );
        }

        /// <summary>
        /// Uses the full render size, shifted right past the first visible LockUpdateCheckBox plus
        /// a 4-pixel gap. For example, a 120-wide group with a 16-wide checkbox gives X = 20 and
        /// Width = 100. Later checkboxes are not counted.
        /// </summary>
        protected virtual Rect GetWatermarkBounds()
        {
            var bounds = new Rect( RenderSize );

            foreach( UIElement item in Items )
            {
                if( item is LockUpdateCheckBox && item.Visibility == Visibility.Visible ) 
                {
                    var width = item.RenderSize.Width + 4;
                    bounds.X += width;
                    bounds.Width -= width;
                    break;
                }
            }

            return bounds;
        }
	}
}
