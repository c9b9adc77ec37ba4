using System;
using System.Collections.Generic;
using ReportDesign.Services;

namespace ReportDesign
{
    /// <summary>
    /// A value shared through the editing context; the context keeps one item for each ItemType.
    /// </summary>
    internal abstract class ContextItem
    {
        public abstract Type ItemType { get; }
    }

    /// <summary>
    /// The zoom factor of the designer, kept in the editing context.
    /// </summary>
    internal class ZoomFactorItem : ContextItem
    {
        public override Type ItemType
        {
            get { return typeof(ZoomFactorItem); }
        }
    }

    /// <summary>
    /// The items and services that the parts of one designer window share. MainWindow creates a new
    /// context for each window and clears it when the window closes.
    /// </summary>
    internal class EditingContext
    {
        public static EditingContext Instance { get; set; }

        public ContextItemManager Items { get; } = new ContextItemManager();

        public IServiceHost Services { get; } = new ServiceHost();

        /// <summary>
        /// Holds one item for each item type; setting an item replaces the one of the same type.
        /// </summary>
        internal class ContextItemManager
        {
            readonly Dictionary<Type, ContextItem> _items = new Dictionary<Type, ContextItem>();

            public void SetValue(ContextItem value)
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                _items[value.ItemType] = value;
            }

            public void SetValue<TItemType>(TItemType value) where TItemType : ContextItem
            {
                SetValue((ContextItem)value);
            }

            /// <summary>
            /// Returns the item of the type, or null when none has been set.
            /// </summary>
            public ContextItem GetValue(Type itemType)
            {
                _items.TryGetValue(itemType, out var item);
                return item;
            }

            /// <summary>
            /// Returns the item of the type; one is created with its parameterless constructor and
            /// kept when none has been set, so readers always get a usable item.
            /// </summary>
            public TItemType GetValue<TItemType>() where TItemType : ContextItem, new()
            {
                if (GetValue(typeof(TItemType)) is TItemType item)
                    return item;
                item = new TItemType();
                SetValue(item);
                return item;
            }
        }

        class ServiceHost : IServiceHost
        {
            readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

            public void Publish<TServiceType>(TServiceType serviceInstance) where TServiceType : class
            {
                if (serviceInstance == null)
                    throw new ArgumentNullException(nameof(serviceInstance));
                _services[typeof(TServiceType)] = serviceInstance;
            }

            public TServiceType GetRequiredService<TServiceType>() where TServiceType : class
            {
                if (_services.TryGetValue(typeof(TServiceType), out var service))
                    return (TServiceType)service;
                throw new InvalidOperationException("No service of type " + typeof(TServiceType).FullName + " has been published.");
            }
        }
    }
}

namespace ReportDesign.Services
{
    /// <summary>
    /// The services of the editing context: a part publishes itself under a service type and
    /// others look it up by that type.
    /// </summary>
    internal interface IServiceHost
    {
        void Publish<TServiceType>(TServiceType serviceInstance) where TServiceType : class;
        TServiceType GetRequiredService<TServiceType>() where TServiceType : class;
    }
}
