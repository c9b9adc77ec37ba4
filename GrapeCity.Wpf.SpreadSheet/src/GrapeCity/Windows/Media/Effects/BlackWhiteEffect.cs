/*
 * Wraps the compiled BlackWhite.ps pixel shader from this assembly's resources as a WPF effect.
 * Its only input is the sampler brush registered at sampler register 0, so any element the effect
 * is applied to is drawn through that shader.
 */
namespace GrapeCity.Windows.Media.Effects
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    internal sealed class BlackWhiteEffect : ShaderEffect
    {
        private static PixelShader _pixelShader;
        private static readonly DependencyProperty InputProperty;

        static BlackWhiteEffect()
        {
            _pixelShader = new PixelShader() { UriSource = new System.Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Windows/Media/Effects/BlackWhite.ps") };
            InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BlackWhiteEffect), 0);
        }

        public BlackWhiteEffect()
        {
            // The PixelShader is static, so every instance shares the one loaded in the type
            // initializer. UpdateShaderValue sends the current Input value to the shader.
            this.PixelShader = _pixelShader;
            this.UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }
    }
}
