/*
 * Collects small contracts across several ReportDesign namespaces: a border layout interface, a
 * command gallery parent, service publish and subscribe callback delegates, designer dialog and
 * validation interfaces, a recent-file handler, a ribbon service, and colour-scale and named-style
 * enums.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ReportDesign
{
    internal interface IBorderProvider
    {
        void UpdateLayout(Size availableSize);
    }

    internal interface ICommandGalleryItemParent
    {
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
    }

    /// <summary>
    /// Publish callbacks produce a service instance: the non-generic form receives the requested
    /// Type and returns object, while the generic form returns the typed instance directly.
    /// </summary>
    internal delegate object PublishServiceCallback(Type serviceType);

    internal delegate TServiceType PublishServiceCallback<TServiceType>();

    internal delegate void SubscribeContextCallback(ContextItem item);

    /// <summary>
    /// The constraint limits the item type to ContextItem or a subclass, so the callback receives
    /// the item already typed.
    /// </summary>
    internal delegate void SubscribeContextCallback<TContextItemType>(TContextItemType item) where TContextItemType : ContextItem;

    internal delegate void SubscribeServiceCallback(Type serviceType, object serviceInstance);

    internal delegate void SubscribeServiceCallback<TServiceType>(TServiceType serviceInstance);
}

namespace ReportDesign.Controls
{
    internal enum NamedStyleCreateAction
    {
        Create,
        Modify,
        Duplcate
    }
}

namespace ReportDesign.Dialogs
{
    using System.Windows.Input;

    internal interface IDesignerDialog
    {
        IDesignerDialogControl DialogControl { get; set; }
    }

    /// <summary>
    /// Inherits Value and ValidateValue from IValidateSupportControl, so every dialog control must
    /// also support validation.
    /// </summary>
    internal interface IDesignerDialogControl : IValidateSupportControl
    {
        ICommand Command { get; set; }
    }

    internal interface IValidateSupportControl
    {
        object Value { get; }
        bool ValidateValue();
    }
}

namespace ReportDesign.Models
{
    internal delegate void RecentFileEventHandler(object sender, RecentFileEventArgs e);
}

namespace ReportDesign.Services
{
    internal interface IRibbonService
    {
        bool IsDesignTime { get; set; }
        void ActivateHomeRibbon();
    }
}

namespace ReportDesign.Views
{
    internal enum BuiltInThreeColorType
    {
        GYR,
        RYG,
        GWR,
        RWG,
        BWR,
        RWB
    }

    internal enum BuiltInTwoColorType
    {
        WR,
        RW,
        GW,
        WG,
        GY,
        YG
    }

    internal interface IButtonCommandParameter
    {
        bool IsChecked { get; set; }
        object InternalParameter { get; set; }
    }

    internal enum NameStyleMenuType
    {
        Default,
        Table,
        PivotTable
    }

    internal enum NamedStyleModifyAction
    {
        ApplyModify,
        Apply,
        Modify,
        Duplicate,
        Delete,
        SetAsDefault,
        /// <summary>
        /// None is last (6), not zero; default(NamedStyleModifyAction) is ApplyModify.
        /// </summary>
        None
    }
}
