// Stand-in for DevComponents.WPF.Controls.WeakEvent<TEventArgs> (class) of the DevComponents WPF controls: an event whose handlers do not keep their targets alive, written from its callers in the report designer's (020) copy of the controls.
namespace DevComponents.WPF.Controls
{
    public class WeakEvent<TEventArgs>
    {
        readonly global::System.Collections.Generic.List<(global::System.WeakReference Target, global::System.Reflection.MethodInfo Method)> _handlers = new();

        public void AddHandler(global::DevComponents.WPF.Controls.WeakEventHandler<TEventArgs> handler)
        {
            lock (_handlers) _handlers.Add((handler.Target == null ? null : new global::System.WeakReference(handler.Target), handler.Method));
        }

        public void RemoveHandler(global::DevComponents.WPF.Controls.WeakEventHandler<TEventArgs> handler)
        {
            lock (_handlers) _handlers.RemoveAll(h => h.Method == handler.Method && (h.Target == null ? handler.Target == null : h.Target.Target == handler.Target));
        }

        /// <summary>Calls every handler whose target is still alive and forgets the others.</summary>
        public void Raise(object sender, TEventArgs args)
        {
            global::System.Collections.Generic.List<(object Target, global::System.Reflection.MethodInfo Method)> live = new();
            lock (_handlers)
            {
                _handlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                foreach (var h in _handlers) live.Add((h.Target?.Target, h.Method));
            }
            foreach (var h in live) h.Method.Invoke(h.Target, new object[] { sender, args });
        }
    }
}
