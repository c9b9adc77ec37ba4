/*
 * Exposes the BrightnessContrast.ps pixel shader, loaded once from this assembly's resources, as a
 * WPF effect with a sampler input and two double settings. Brightness and Contrast are dependency
 * properties whose change callbacks copy the value into shader constant registers 0 and 1, so
 * setting either property updates what the shader draws.
 */
namespace GrapeCity.Windows.Media.Effects
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    internal sealed class BrightnessContrastEffect : ShaderEffect
    {
        private static PixelShader _pixelShader;
        private static readonly DependencyProperty InputProperty;
        private static readonly DependencyProperty BrightnessProperty;
        private static readonly DependencyProperty ContrastProperty;

        static BrightnessContrastEffect()
        {
            _pixelShader = new PixelShader() { UriSource = new System.Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Windows/Media/Effects/BrightnessContrast.ps") };
            InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BrightnessContrastEffect), 0);
            // Both properties default to 0.0. PixelShaderConstantCallback(0) binds Brightness to
            // constant register c0, and Contrast on the next line uses c1.
            BrightnessProperty = DependencyProperty.Register("Brightness", typeof(double), typeof(BrightnessContrastEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));
            ContrastProperty = DependencyProperty.Register("Contrast", typeof(double), typeof(BrightnessContrastEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(1)));
        }

        public BrightnessContrastEffect(double brightness, double contrast)
        {
            this.PixelShader = _pixelShader;

            // If brightness or contrast equals the 0.0 default, the assignments below raise no
            // change callback, so these calls are what first put values into the sampler and the
            // constant registers.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(BrightnessProperty);
            this.UpdateShaderValue(ContrastProperty);

            this.Brightness = brightness;
            this.Contrast = contrast;
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }

        public double Brightness
        {
            get { return (double)GetValue(BrightnessProperty); }
            set { SetValue(BrightnessProperty, value); }
        }

        public double Contrast
        {
            get { return (double)GetValue(ContrastProperty); }
            set { SetValue(ContrastProperty, value); }
        }
    }
}
