/*
 * Object-valued observable collection whose static Empty is one shared read-only view over an
 * ObservableObjectSource.
 */
using System.Collections.ObjectModel;

internal class ObservableObjectList : ObservableCollection<object>
{
    public static readonly ReadOnlyObservableCollection<object> Empty = new ReadOnlyObservableCollection<object>((ObservableCollection<object>)new ObservableObjectSource());
}
