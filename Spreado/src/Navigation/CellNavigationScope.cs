/*
 * Two navigation scopes; View is zero, so default(CellNavigationScope) is View.
 */
namespace Spreado.Navigation;

public enum CellNavigationScope
{
    View,
    Designer,
}
