// Stand-in for GrapeCity.Windows.Text.ISnapable (interface): an object whose state can be taken and put back.
#nullable disable
namespace GrapeCity.Windows.Text
{
    internal interface ISnapable
    {
        object CreateSnapshot();
        void RestoreSnapshot(object snapshot);
        object SaveState() => CreateSnapshot();
        void RestoreState(object snapshot) => RestoreSnapshot(snapshot);
        object m_gzi() => default;
        void m_gzk(object snapshot) { }
    }
}
