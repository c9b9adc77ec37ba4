// Stand-in for DevComponents.WPF.Controls.WeakEvent<TEventArgs> (class) of the DevComponents WPF controls: an event whose handlers do not keep their targets alive, written from its callers in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    public class WeakEvent<TEventArgs>
    {
        readonly global::System.Collections.Generic.List<(global::System.WeakReference Target, global::System.Reflection.MethodInfo Method)> _handlers = new();

        public void AddHandler(global::DevComponents.WPF.Controls.WeakEventHandler<TEventArgs> handler)
        {
            lock (_handlers) _handlers.Add((handler.Target == null ? null : new global::System.WeakReference(handler.Target), handler.Method));
        }
    }
}
