/*
 * Circular progress indicator built on RangeBase that shows either a fraction of its range or an
 * endless rotation. The static constructor registers dependency properties, and their callbacks
 * hold most of the logic. Value, Minimum and Maximum feed NormalizedValue, unless Mode is Endless
 * and InternalValueOverride is set. InnerRadius is coerced against the outer Radius and against a
 * minimum taken from the measured value text. OnApplyTemplate and OnRenderSizeChanged keep Radius
 * and the inner ring in step with the control's size. IsRunning, Mode and Type together start or
 * stop a storyboard found on the template's AnimatingControl, and RotationSpeedMultiplier sets its
 * speed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
      /// <summary>
      /// Template parts are looked up by name: ValueTextBlock is measured and bound to Value,
      /// SquareGrid is sized to the circle, and AnimatingControl supplies the rotation storyboard;
      /// each lookup is skipped when the part is absent or of another type.
      /// </summary>
      [DesignTimeVisible(false)]
      [TemplatePart(Name = "ValueTextBlock", Type = typeof(TextBlock))]
      public class CircularProgressControl : System.Windows.Controls.Primitives.RangeBase
      {

            #region Fields 

            /// <summary>
            /// Resource keys pair this type with an id string, so a theme dictionary can supply one
            /// animating template per key.
            /// </summary>
            public static ComponentResourceKey BasicAnimatingControlTemplateKey;

            public static ComponentResourceKey ConeAnimatingControlTemplateKey;

            /// <summary>
            /// The remaining template keys, one per animation look, are built the same way in the
            /// static constructor.
            /// </summary>
            public static ComponentResourceKey

                  LineAnimatingControlTemplateKey,
                  Line3AnimatingControlTemplateKey,
                  DotAnimatingControlTemplateKey,
                  Dot3AnimatingControlTemplateKey,
                  PieAnimatingControlTemplateKey,
                  WedgeAnimatingControlTemplateKey,
                  ContentAnimatingControlTemplateKey,
                  PodAnimatingControlTemplateKey,
                  VanishingDotAnimatingControlTemplateKey;

            public static readonly DependencyProperty AnimatingControlTemplateProperty;

            public static readonly DependencyProperty ContentProperty;

            public static readonly DependencyProperty ContentTemplateProperty;

            public static readonly DependencyProperty DisplayValueProperty;

            public static readonly DependencyProperty InnerBorderBrushProperty;

            public static readonly DependencyProperty InnerBorderThicknessProperty;

            public static readonly DependencyProperty InnerRadiusProperty;

            public static readonly DependencyProperty InternalValueOverrideProperty;

            public static readonly DependencyProperty IsRunningProperty;

            public static readonly DependencyProperty ModeProperty;

            public static readonly DependencyProperty ProgressBrushProperty;

            public static readonly DependencyProperty PalleteColorProperty;

            public static readonly DependencyProperty TypeProperty;

            public static readonly DependencyProperty

                  ValueStringFormatProperty,
                  RotationSpeedMultiplierProperty;

            /// <summary>
            /// Read-only to outside code; only this class writes it, through
            /// NormalizedValuePropertyKey.
            /// </summary>
            internal static readonly DependencyProperty NormalizedValueProperty;

            /// <summary>
            /// Read-only view of the circle radius; only SetDimensions writes it, through
            /// RadiusPropertyKey.
            /// </summary>
            public static DependencyProperty RadiusProperty;

            private static readonly DependencyPropertyKey NormalizedValuePropertyKey;

            private static readonly DependencyPropertyKey RadiusPropertyKey;

            /// <summary>
            /// Half the measured width of the value text; it is set in OnApplyTemplate and stays 0
            /// until a template with ValueTextBlock is applied, so no floor applies before then.
            /// </summary>
            private double _MinInnerRadius;

            /// <summary>
            /// Fraction between 0 and 1 when InnerRadius was given relative to Radius; 0 means
            /// InnerRadius is an absolute length, and SetDimensions uses this to rescale the inner
            /// ring on resize.
            /// </summary>
            private double _RelativeInnerRadius;

            /// <summary>
            /// True while SetDimensions runs; it blocks nested calls and makes the InnerRadius
            /// coercion pass values through untouched.
            /// </summary>
            private bool _SettingDimensions;

            /// <summary>
            /// Storyboard that is currently rotating, or null when nothing runs; Stop and speed
            /// changes work only through this reference.
            /// </summary>
            private Storyboard _IsRunningStoryboard;

            #endregion Fields 



            #region Members 

            static CircularProgressControl()
            {
                  BasicAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "BasicAnimatingControlTemplateKey");

                  ConeAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "ConeAnimatingControlTemplateKey");

                  LineAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "LineAnimatingControlTemplateKey");

                  Line3AnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "Line3AnimatingControlTemplateKey");

                  DotAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "DotAnimatingControlTemplateKey");

                  Dot3AnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "Dot3AnimatingControlTemplateKey");

                  PieAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "PieAnimatingControlTemplateKey");

                  WedgeAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "WedgeAnimatingControlTemplateKey");

                  ContentAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "ContentAnimatingControlTemplateKey");

                  PodAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "PodAnimatingControlTemplateKey");

                  VanishingDotAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl),
                        "VanishingDotAnimatingControlTemplateKey");

                  AnimatingControlTemplateProperty = DependencyProperty.Register("AnimatingControlTemplate", typeof(ControlTemplate),
                        typeof(CircularProgressControl), new UIPropertyMetadata((PropertyChangedCallback)null));

                  PalleteColorProperty = DependencyProperty.Register("PalleteColor", typeof(Color), typeof(CircularProgressControl),
                        new UIPropertyMetadata((PropertyChangedCallback)null));

                  ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(CircularProgressControl),
                        new UIPropertyMetadata(
                              null, (s, e) =>
                              {
                                    var circularProgressControl = (CircularProgressControl)s;

                                    // Assigning Content switches Type to Content only when
                                    // IsUnsetValue reports Type as unset, so an explicitly chosen
                                    // Type is kept.
                                    if (TypeProperty.IsUnsetValue(circularProgressControl, true)) { circularProgressControl.Type = CircularProgressControlType.Content; }
                              }));

                  ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate),
                        typeof(CircularProgressControl), new UIPropertyMetadata((PropertyChangedCallback)null));

                  DisplayValueProperty = DependencyProperty.Register("DisplayValue", typeof(bool),
                        typeof(CircularProgressControl), new UIPropertyMetadata(true, (s, e) =>
                        {
                              var progressControl = (CircularProgressControl)s;

                              // Turning the value display on raises a nonzero InnerRadius to the
                              // text-width floor; a zero radius is left alone. Turning it off
                              // re-evaluates InnerRadius only when it sits exactly on the floor,
                              // so coercion runs again without the text-width minimum.
                              if ((bool)e.NewValue) { if (progressControl.InnerRadius < progressControl._MinInnerRadius && progressControl.InnerRadius > 0) { progressControl.InnerRadius = progressControl._MinInnerRadius; } }
                              else if (progressControl.InnerRadius == progressControl._MinInnerRadius) { progressControl.InvalidateProperty(InnerRadiusProperty); }

                              // The circle is resized again so SquareGrid and the inner ring
                              // reflect the new radius.
                              progressControl.SetDimensions(progressControl.RenderSize);
                        }));

                  IsRunningProperty = DependencyProperty.Register("IsRunning", typeof(bool),
                        typeof(CircularProgressControl), new UIPropertyMetadata(false, (s, e) =>
                              ((CircularProgressControl)s).HandleIsRunningChanged((bool)e.NewValue)));

                  InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(Double),
                        typeof(CircularProgressControl), new UIPropertyMetadata(0d, null,
                              (s, v) =>
                              {
                                    var ir = (double)v;
                                    var progressControl = (CircularProgressControl)s;

                                    // While SetDimensions writes a computed radius, the value must
                                    // not be reinterpreted. For example, 0.4 of a radius of 2
                                    // gives 0.8, which would otherwise be read as a fraction
                                    // again, and an absolute result would clear
                                    // _RelativeInnerRadius.
                                    if (progressControl._SettingDimensions) { return ir; }

                                    // Values strictly between 0 and 1 are fractions of Radius. For
                                    // example, 0.4 with Radius 50 gives 20. Values of 1 or more, 0
                                    // and negatives are absolute and clear the relative mode.
                                    if (ir < 1d && ir > 0d)
                                    {
                                          progressControl._RelativeInnerRadius = ir;
                                          ir = progressControl.Radius * ir;
                                    }
                                    else { progressControl._RelativeInnerRadius = 0d; }

                                    // With the value shown, a nonzero ring is held at least as
                                    // wide as the text. For example, a floor of 25 turns 20 into
                                    // 25.
                                    if (progressControl.DisplayValue && ir < progressControl._MinInnerRadius && ir > 0d) { ir = progressControl._MinInnerRadius; }

                                    // The inner ring never grows past the outer radius.
                                    if (ir > progressControl.Radius) { ir = progressControl.Radius; }

                                    return ir;
                              }));

                  InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush),
                        typeof(CircularProgressControl), new UIPropertyMetadata((PropertyChangedCallback)null));

                  InnerBorderThicknessProperty = DependencyProperty.Register("InnerBorderThickness", typeof(Thickness), typeof(CircularProgressControl));

                  InternalValueOverrideProperty = DependencyProperty.Register("InternalValueOverride", typeof(double), typeof(CircularProgressControl),
                        new UIPropertyMetadata(double.NaN,
                              (s, e) =>
                              {
                                    var circularProgressControl = (CircularProgressControl)s;
                                    var internalValeOverride = (Double)e.NewValue;

                                    // A real override number drives the angle directly in Endless
                                    // mode; NaN, the default, means no override.
                                    if (!double.IsNaN(internalValeOverride) && circularProgressControl.Mode == CircularProgressControlMode.Endless) { circularProgressControl.NormalizedValue = internalValeOverride; }
                              }));

                  ModeProperty = DependencyProperty.Register("Mode", typeof(CircularProgressControlMode), typeof(CircularProgressControl),
                        new UIPropertyMetadata(CircularProgressControlMode.Percent, (s, e) =>
                        {
                              var circularProgressControl = (CircularProgressControl)s;

                              // On entering Endless, an override within 0 to 1 replaces the
                              // normalized value; an override outside that range leaves it as it
                              // was.
                              if ((CircularProgressControlMode)e.NewValue == CircularProgressControlMode.Endless && circularProgressControl.InternalValueOverride >= 0d && circularProgressControl.InternalValueOverride <= 1d) { circularProgressControl.NormalizedValue = circularProgressControl.InternalValueOverride; }
                              // Leaving Endless mode makes NormalizedValue follow Value again.
                              else if ((CircularProgressControlMode)e.NewValue != CircularProgressControlMode.Endless) { circularProgressControl.NormalizedValue = (circularProgressControl.Value - circularProgressControl.Minimum) / (circularProgressControl.Maximum - circularProgressControl.Minimum); }

                              // The rotation is started or stopped to match the new mode.
                              circularProgressControl.HandleIsRunningChanged(circularProgressControl.IsRunning);
                        }));

                  NormalizedValuePropertyKey = DependencyProperty.RegisterReadOnly("NormalizedValue", typeof(Double), typeof(CircularProgressControl),
                        new UIPropertyMetadata(0d));

                  NormalizedValueProperty = NormalizedValuePropertyKey.DependencyProperty;

                  ProgressBrushProperty = DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(CircularProgressControl));

                  RadiusPropertyKey = DependencyProperty.RegisterReadOnly("Radius", typeof(Double), typeof(CircularProgressControl),
                        new UIPropertyMetadata(0d));

                  RadiusProperty = RadiusPropertyKey.DependencyProperty;

                  RotationSpeedMultiplierProperty = DependencyProperty.Register("RotationSpeedMultiplier", typeof(double), typeof(CircularProgressControl),
                        new UIPropertyMetadata(1d, (s, e) => ((CircularProgressControl)s).UpdateRotationRate((double)e.OldValue, (double)e.NewValue),
                              (s, v) =>
                              {
                                    var r = (double)v;
                                    if (r == 0) { r = 0.00001; }

                                    return r;
                              }));

                  TypeProperty = DependencyProperty.Register("Type", typeof(CircularProgressControlType), typeof(CircularProgressControl),
                        new UIPropertyMetadata(CircularProgressControlType.Dot,
                              (s, e) => ((CircularProgressControl)s).HandleTypeChanged((CircularProgressControlType)e.NewValue)));

                  ValueStringFormatProperty = DependencyProperty.Register("ValueStringFormat", typeof(string), typeof(CircularProgressControl),
                        new UIPropertyMetadata((PropertyChangedCallback)null));

                  // The default style is looked up by this type, so the theme style for
                  // CircularProgressControl applies without an explicit Style.
                  DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressControl),
                        new FrameworkPropertyMetadata(typeof(CircularProgressControl)));

                  // Clipping defaults to on, so rotating template parts do not paint outside the
                  // control's bounds.
                  ClipToBoundsProperty.OverrideMetadata(typeof(CircularProgressControl),
                        new FrameworkPropertyMetadata(true));
            }

            #region CircularProgressControl propety

            /// <summary>
            /// Gets or sets the animating control template used when rotating is enabled.
            /// </summary>
            /// <value>Control template which is used when rotating is enabled.</value>
            [Browsable(false)]
            [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "animating")]
            public ControlTemplate AnimatingControlTemplate
            {
                  get => (ControlTemplate)GetValue(AnimatingControlTemplateProperty);
                  set => SetValue(AnimatingControlTemplateProperty, value);
            }

            /// <summary>
            /// Gets or sets a Color that is used by certain circular progress control Types for generating default background or
            /// progress brush.
            /// </summary>
            /// <value>The pallete color.</value>
            [Browsable(true)]
            [Description("An optional Color that is used by certain circular progress control Types for generating default " +
                         "background or progress brush.")]
            [Category("Progress Control")]
            public Color PalleteColor
            {
                  get => (Color)GetValue(PalleteColorProperty);
                  set => SetValue(PalleteColorProperty, value);
            }

            /// <summary>
            /// Gets or sets the content which is rendered when Type is Content.
            /// </summary>
            /// <value>The content which is rendered when Type is Content.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Content which is displayed and rotated when Type equals Content.")]
            public object Content
            {
                  get => GetValue(ContentProperty);
                  // SetCurrentValue changes the value without replacing an existing binding or
                  // style setter; the properties set with SetValue instead, such as DisplayValue,
                  // replace them.
                  set => SetCurrentValue(ContentProperty, value);
            }

            /// <summary>
            /// Gets or sets the data template for content which is rendered when Type is Content.
            /// </summary>
            /// <value>The data template for content which is rendered when Type is Content.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("DataTemplate that shows how to render Content.")]
            public DataTemplate ContentTemplate
            {
                  get => (DataTemplate)GetValue(ContentTemplateProperty);
                  set => SetCurrentValue(ContentTemplateProperty, value);
            }

            /// <summary>
            /// Gets or sets a value indicating whether to [display value].
            /// </summary>
            /// <value><c>true</c> if [display value]; otherwise, <c>false</c>.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Determines whether Value is displayed by the progress control.")]
            public bool DisplayValue
            {
                  get => (bool)GetValue(DisplayValueProperty);
                  set => SetValue(DisplayValueProperty, value);
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is running.
            /// </summary>
            /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Determines whether the control is rotating when Mode is Endless.")]
            public bool IsRunning
            {
                  get => (bool)GetValue(IsRunningProperty);
                  // Setting IsRunning starts rotation only in Endless mode; in other modes the
                  // storyboard is stopped.
                  set => SetCurrentValue(IsRunningProperty, value);
            }

            /// <summary>
            /// Gets or sets the distance from center to to the inner border.
            /// </summary>
            /// <value>The inner radius.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Defines the distance from center to inner border of the control.")]
            public double InnerRadius
            {
                  get => (double)GetValue(InnerRadiusProperty);
                  // Values between 0 and 1 are read as a fraction of Radius, others as a length;
                  // see the coercion in the static constructor.
                  set => SetCurrentValue(InnerRadiusProperty, value);
            }

            /// <summary>
            /// Gets or sets the brush for rendering the inner border. The position the inner border is determined by the InnerRadius property.
            /// </summary>
            /// <value>The brush for the inner border.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Brush used for the inner border. Position of inner border is determined by InnerRadius.")]
            public Brush InnerBorderBrush
            {
                  get => (Brush)GetValue(InnerBorderBrushProperty);
                  set => SetValue(InnerBorderBrushProperty, value);
            }

            /// <summary>
            /// Gets or sets the the thickness of the inner border.
            /// </summary>
            /// <value>The thickness of the inner border.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Thickness of inner border.")]
            public Thickness InnerBorderThickness
            {
                  get => (Thickness)GetValue(InnerBorderThicknessProperty);
                  set => SetValue(InnerBorderThicknessProperty, value);
            }

            /// <summary>
            /// Gets or sets a value which allows an override of the value which is used internally to set the effective angle. Must
            /// be a double between 0 and 1.
            /// </summary>
            /// <value>The internal value override.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Allows an override of the value which is used internally to set the effective angle. Must be a double between 0 and 1.")]
            public double InternalValueOverride
            {
                  get => (double)GetValue(InternalValueOverrideProperty);
                  set => SetValue(InternalValueOverrideProperty, value);
            }

            /// <summary>
            /// Gets or sets a value which set whether the control operates as
            /// endlessly rotating or if the control angle is based on Value.
            /// </summary>
            /// <value>The mode.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Set whether the control operates as endlessly rotating or if the control angle is based on Value.")]
            public CircularProgressControlMode Mode
            {
                  get => (CircularProgressControlMode)GetValue(ModeProperty);
                  set => SetCurrentValue(ModeProperty, value);
            }

            /// <summary>
            /// Fraction of the range that the template draws, Value mapped from Minimum and Maximum
            /// into 0 to 1, or InternalValueOverride while Endless.
            /// </summary>
            internal double NormalizedValue
            {
                  get => (double)GetValue(NormalizedValueProperty);
                  set => SetValue(NormalizedValuePropertyKey, value);
            }

            /// <summary>
            /// Gets or sets a brush for rendering progress indicator.
            /// </summary>
            /// <value>Brush used for rendering progress indicator.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Sets the Brush used for rendering progress indicator.")]
            public Brush ProgressBrush
            {
                  get => (Brush)GetValue(ProgressBrushProperty);
                  set => SetCurrentValue(ProgressBrushProperty, value);
            }

            /// <summary>
            /// Gets the radius of the circle.
            /// </summary>
            /// <value>The radius of the circle.</value>
            [Browsable(false)]
            public double Radius
            {
                  get => (double)GetValue(RadiusProperty);
                  // The private setter writes through the read-only key, so only SetDimensions
                  // changes Radius.
                  private set => SetValue(RadiusPropertyKey, value);
            }

            /// <summary>
            /// Use to control the speed of rotation when Mode is Endless.
            /// </summary>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Use to control the speed of rotation when Mode is Endless. Values greater than 1 speed up, less than 1 slow down.")]
            public double RotationSpeedMultiplier
            {
                  get => (double)GetValue(RotationSpeedMultiplierProperty);
                  set => SetValue(RotationSpeedMultiplierProperty, value);
            }

            /// <summary>
            /// Gets or sets the type which determines the look and feel of the progress control.
            /// </summary>
            /// <value>The type of the circular progress control.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Determines the look and feel of the progress control.")]
            public CircularProgressControlType Type
            {
                  get => (CircularProgressControlType)GetValue(TypeProperty);
                  set => SetCurrentValue(TypeProperty, value);
            }

            /// <summary>
            /// Gets or sets an optional format for the Value property when DisplayValue is true.
            /// </summary>
            /// <value>String format to be used when Value is displayed.</value>
            [Browsable(true)]
            [Category("Progress Control")]
            [Description("Optional format for Value when DisplayValue is true.")]
            public string ValueStringFormat
            {
                  get => (string)GetValue(ValueStringFormatProperty);
                  set => SetCurrentValue(ValueStringFormatProperty, value);
            }

            #endregion CircularProgressControl propety 



            /// <summary>
            /// When overridden in a derived class, is invoked whenever application code
            /// or internal processes (such as a rebuilding layout pass) call
            /// System.Windows.Controls.Control.ApplyTemplate(). In simplest terms, this
            /// means the method is called just before a UI element displays in an application.
            /// For more information, see Remarks.
            /// </summary>
            public override void OnApplyTemplate()
            {
                  base.OnApplyTemplate();

                  // The value text is measured once, showing Maximum in the same format used for
                  // display, and half its width becomes the floor for InnerRadius. For example,
                  // text measuring 24 wide gives a floor of 12.
                  if (GetTemplateChild("ValueTextBlock") is TextBlock textBlock)
                  {
                        // With a ValueStringFormat, string.Format applies it with Maximum as
                        // argument zero, the same format the binding below uses.
                        var textForCalcualtion = ValueStringFormat == null ? Maximum.ToString() : string.Format(ValueStringFormat, Maximum);
                        textBlock.Text = textForCalcualtion;
                        // A collapsed element measures to zero size, so the block is made visible
                        // just for the measurement.
                        if (textBlock.Visibility == Visibility.Collapsed) { textBlock.Visibility = Visibility.Visible; }

                        textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        _MinInnerRadius = textBlock.DesiredSize.Width / 2d;
                        // Clearing the local value hands visibility back to the template or style.
                        textBlock.ClearValue(VisibilityProperty);

                        // The block then follows Value live, replacing the sample text used for
                        // measuring.
                        var binding = new System.Windows.Data.Binding("Value") { Source = this, StringFormat = ValueStringFormat };
                        textBlock.SetBinding(TextBlock.TextProperty, binding);
                  }

                  // Before the first layout RenderSize is zero, so sizing is left to
                  // OnRenderSizeChanged.
                  if (RenderSize.Height > 0d) { SetDimensions(RenderSize); }
                  if (!IsRunning) { return; }

                  // The storyboard start is queued at ContextIdle priority, after pending layout
                  // and render work, instead of running inside template application.
                  Dispatcher.BeginInvoke(new Action<bool>(HandleIsRunningChanged), DispatcherPriority.ContextIdle, true);
            }

            /// <summary>
            /// When implemented in a derived class, is invoked whenever the effective <see cref="P:System.Windows.Controls.Primitives.RangeBase.Value" />
            /// property value changes.
            /// </summary>
            /// <param name="oldValue">The old value of the changed property.</param>
            /// <param name="newValue"> The new value of the changed property.</param>
            protected override void OnValueChanged(double oldValue, double newValue)
            {
                  base.OnValueChanged(oldValue, newValue);

                  // While an override drives Endless mode, Value changes must not overwrite
                  // NormalizedValue.
                  if (Mode == CircularProgressControlMode.Endless && !double.IsNaN(InternalValueOverride)) { return; }

                  // For example, Minimum 10, Maximum 110 and Value 60 give 0.5.
                  NormalizedValue = (newValue - Minimum) / (Maximum - Minimum);
            }

            #region Width/Height set methods 

            protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
            {
                  base.OnRenderSizeChanged(sizeInfo);
                  // Every size change recomputes Radius, the inner ring and the square grid.
                  SetDimensions(sizeInfo.NewSize);
            }

            private void SetDimensions(Size size)
            {
                  // Guards against nested calls, since the property writes below can trigger
                  // further callbacks.
                  if (_SettingDimensions) { return; }
                  _SettingDimensions = true;

                  try
                  {
                        // The radius fits the smaller side, floored to a whole pixel first. For
                        // example, 101.7 by 150 gives floor(101.7) = 101 and a radius of 50.5.
                        var radius = Math.Floor(Math.Min(size.Width, size.Height)) / 2;

                        Radius = radius;
                        // A relative ring is rescaled to the new radius; the coercion passes this
                        // value through because the flag is set.
                        if (_RelativeInnerRadius > 0d && _RelativeInnerRadius < 1d) { InnerRadius = _RelativeInnerRadius * radius; }

                        // An absolute inner ring is re-coerced from its base value so it never
                        // grows past the outer radius.
                        if (_RelativeInnerRadius <= 0d) { _SettingDimensions = false; CoerceValue(InnerRadiusProperty); _SettingDimensions = true; }

                        // Without a SquareGrid part the method stops here; the finally block still
                        // clears the flag.
                        if (!(GetTemplateChild("SquareGrid") is Grid grid)) { return; }
                        // The grid becomes a square whose side is the circle's diameter.
                        grid.Width = grid.Height = 2 * radius;
                  }
                  finally { _SettingDimensions = false; }
            }

            #endregion Width/Height set methods 

            #region Event handlers 

            private void HandleTypeChanged(CircularProgressControlType newType)
            {
                  // A Type change restarts rotation only while it is running in Endless mode.
                  if (!IsRunning || Mode != CircularProgressControlMode.Endless) { return; }

                  // The restart is queued at ContextIdle priority, so it runs after pending layout
                  // and template work rather than inside the property callback.
                  Dispatcher.BeginInvoke(new Action(BeginIsRunningStoryboard), DispatcherPriority.ContextIdle);
            }

            private void HandleIsRunningChanged(bool isRunning)
            {
                  // Rotation needs both IsRunning and Endless mode; any other combination stops
                  // it, which is why Mode changes call this too.
                  if (isRunning && Mode == CircularProgressControlMode.Endless) { BeginIsRunningStoryboard(); }
                  else { StopIsRunningStoryboard(); }
            }

            private void BeginIsRunningStoryboard()
            {
                  // Any earlier storyboard is stopped first, so a restart never leaves two
                  // animations running.
                  if (_IsRunningStoryboard != null) { _IsRunningStoryboard.Stop(); }

                  if (!(GetTemplateChild("AnimatingControl") is Control control)) { return; }

                  // The storyboard is found from the AnimatingControl's resources, so each
                  // animating template can bring its own.
                  _IsRunningStoryboard = control.TryFindResource("IsRunningStoryboard") as Storyboard;
                  if (_IsRunningStoryboard == null) { return; }
                  // Starting it as controllable, with the template as name scope, is what lets
                  // Stop and SetSpeedRatio act on it later.
                  _IsRunningStoryboard.Begin(control, AnimatingControlTemplate, true);
                  // The current multiplier is applied right after the start, so a multiplier set
                  // while stopped still takes effect.
                  _IsRunningStoryboard.SetSpeedRatio(control, RotationSpeedMultiplier);
            }

            private void StopIsRunningStoryboard()
            {
                  if (_IsRunningStoryboard == null) { return; }

                  // Stop targets the same AnimatingControl the storyboard was begun on; clearing
                  // the field then marks rotation as stopped.
                  _IsRunningStoryboard.Stop(GetTemplateChild("AnimatingControl") as Control);
                  _IsRunningStoryboard = null;
            }

            /// <summary>
            /// Updates the speed ratio of running storyboard if template and Storyboard are not null.
            /// </summary>
            /// <param name="oldMultiplier">The old multiplier value.</param>
            /// <param name="newMultiplier">The new multiplier value.</param>
            private void UpdateRotationRate(double oldMultiplier, double newMultiplier)
            {
                  // With no running storyboard or no AnimatingControl there is nothing to speed
                  // up; the multiplier is applied at the next start instead.
                  if (!(GetTemplateChild("AnimatingControl") is Control control) || _IsRunningStoryboard == null) { return; }
                  _IsRunningStoryboard.SetSpeedRatio(control, newMultiplier);
            }

            #endregion Event handlers 

            #endregion Members 

      }
}
