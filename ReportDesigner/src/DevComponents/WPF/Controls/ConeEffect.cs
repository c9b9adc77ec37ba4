/*
 * Applies a pixel shader loaded from a Cone.ps resource to whatever element it is set on, and
 * exposes the shader's inputs as dependency properties. The static constructor loads the shader
 * once and every instance reuses it. Each property is bound to a shader register, so changing a
 * property sends the new value to the shader.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DevComponents.WPF.Controls
{
  /// <summary>
  /// Defines a cone shader effect
  /// </summary>
  public class ConeEffect : ShaderEffect
  {
    /// <summary>
    /// Shared by all instances. Its source is assigned once in the static constructor, before any
    /// instance exists.
    /// </summary>
    private static PixelShader _pixelShader = new PixelShader();

    /// <summary>
    /// Input maps to sampler register 0. Center, Angle and MaxSampleAngle map to constant registers
    /// 0, 1 and 2, which must match the registers the shader file reads.
    /// </summary>
    public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty( "Input", typeof( ConeEffect ), 0 );
    public static readonly DependencyProperty CenterProperty = DependencyProperty.Register( "Center", typeof( Point ), typeof( ConeEffect ), new UIPropertyMetadata( new Point( 0.5, 0.5 ), PixelShaderConstantCallback( 0 ) ) );
    public static readonly DependencyProperty AngleProperty = DependencyProperty.Register( "Angle", typeof( double ), typeof( ConeEffect ), new UIPropertyMetadata( 0.0, PixelShaderConstantCallback( 1 ) ) );
    public static readonly DependencyProperty MaxSampleAngleProperty = DependencyProperty.Register( "MaxSampleAngle", typeof( double ), typeof( ConeEffect ), new UIPropertyMetadata( 0.990, PixelShaderConstantCallback( 2 ) ) );

    /// <summary>
    /// Used for static constructor
    /// </summary>
    static ConeEffect()
    {
      var uri = "ShaderEffects\\Cone.ps";
      _pixelShader.UriSource = uri.MakePackUri();
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public ConeEffect()
    {
      PixelShader = _pixelShader;

      // Shader values are pushed so that the defaults reach the shader before any property is set.
      UpdateShaderValue( InputProperty );
      UpdateShaderValue( CenterProperty );
      UpdateShaderValue( AngleProperty );
      UpdateShaderValue( MaxSampleAngleProperty );
    }

    /// <summary>
    /// CLR wrappers over the dependency properties. Setting a value through them triggers the
    /// register callback that updates the shader.
    /// </summary>
    public System.Windows.Media.Brush Input
    {
      get
      {
        return ((System.Windows.Media.Brush)(this.GetValue( InputProperty )));
      }
      set
      {
        this.SetValue( InputProperty, value );
      }
    }

    public System.Windows.Point Center
    {
      get
      {
        return ((System.Windows.Point)(this.GetValue( CenterProperty )));
      }
      set
      {
        this.SetValue( CenterProperty, value );
      }
    }

    public double Angle
    {
      get
      {
        return ((double)(this.GetValue( AngleProperty )));
      }
      set
      {
        this.SetValue( AngleProperty, value );
      }
    }

    public double MaxSampleAngle
    {
      get
      {
        return ((double)(this.GetValue( MaxSampleAngleProperty )));
      }
      set
      {
        this.SetValue( MaxSampleAngleProperty, value );
      }
    }
  }
}
