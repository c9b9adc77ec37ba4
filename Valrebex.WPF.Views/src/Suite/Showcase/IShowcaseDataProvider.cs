/*
 * Builds a showcase dataset from the given options.
 */
using Valrebex.WPF.Views.Utilities.Configuration;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    public interface IShowcaseDataProvider
    {
        ShowcaseDataset Build( ShowcaseOptions options );
    }
}
