/*
 * Reaches into internal Spread types by reflection to get a sheet's panes and viewports, to
 * convert model references to view references and to measure range bounds inside a viewport. It
 * also attaches adorner overlays to a viewport. Types and members are looked up once, in static
 * field initializers, and wrapped in delegates so that later calls skip the lookup. Callers
 * usually fetch a pane or viewport first, which forces layout until pane (0, 0) has a viewport,
 * and then pass that viewport object to the bounds methods. An overlay attach that waits for a
 * Loaded event is tracked per adorner, so a later attach or detach can cancel it.
 */
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace Spreado.Viewport;

/// <summary>
/// Reflection seam over Spread Report internals: pane/viewport retrieval, the
/// LayoutData coordinate conversion, and viewport range bounds.
/// </summary>
internal static class ViewportInternals
{
    /// <summary>
    /// Every internal type below is resolved from the assembly that defines BelnoRex. They
    /// therefore follow whichever Spread build is loaded.
    /// </summary>
    private static readonly Assembly SpreadAssembly = typeof(BelnoRex).Assembly;

    /// <summary>
    /// The Spreadsheet namespace name is tried first and the Report name second; ResolveSpreadType
    /// throws if neither exists.
    /// </summary>
    private static readonly Type PaneType =
        ResolveSpreadType(
            "GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.SpreadsheetPane",
            "GrapeCity.Wpf.SpreadSheet.Views.Report.ReportPane");

    /// <summary>
    /// Uses the same two-name fallback as PaneType.
    /// </summary>
    private static readonly Type ViewportType =
        ResolveSpreadType(
            "GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport",
            "GrapeCity.Wpf.SpreadSheet.Views.Report.Viewport");

    /// <summary>
    /// Only one name is tried here, and GetType with throwOnError true throws if it is absent.
    /// </summary>
    private static readonly Type LayoutDataType =
        SpreadAssembly.GetType("GrapeCity.Wpf.SpreadSheet.Views.LayoutData", throwOnError: true)!;

    /// <summary>
    /// Viewport may be a field or a property on the pane, and the field is looked up first; if
    /// neither exists this is null and GetViewportFromPaneImpl throws when used.
    /// </summary>
    private static readonly MemberInfo ViewportAccessor =
        PaneType.GetField("Viewport", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        ?? (MemberInfo)PaneType.GetProperty("Viewport", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;

    /// <summary>
    /// Matches the non-public instance GetPane overload by its exact (int, int) parameter types.
    /// </summary>
    private static readonly MethodInfo GetPaneMethod =
        typeof(BelnoRex).GetMethod("GetPane", BindingFlags.NonPublic | BindingFlags.Instance, null, [typeof(int), typeof(int)], null)!;

    private static readonly MethodInfo GetRangeBoundsMethod =
        ViewportType.GetMethod("GetRangeBounds", BindingFlags.NonPublic | BindingFlags.Instance, null, [typeof(Reference), typeof(bool)], null)!;

    private static readonly PropertyInfo LayoutDataProperty =
        typeof(BelnoRex).GetProperty("LayoutData", BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static readonly MethodInfo ConvertModelReferenceMethod =
        LayoutDataType.GetMethod(
            "ConvertModelReferenceToViewReference",
            BindingFlags.Public | BindingFlags.Instance,
            null,
            [typeof(Reference), typeof(Reference).MakeByRefType()],
            null)!;

    /// <summary>
    /// An open-instance delegate: the BelnoRex instance becomes the first argument, so each call
    /// avoids MethodInfo.Invoke.
    /// </summary>
    private static readonly Func<BelnoRex, int, int, object?> GetPaneImpl =
        (Func<BelnoRex, int, int, object?>)GetPaneMethod.CreateDelegate(
            typeof(Func<BelnoRex, int, int, object?>));

    /// <summary>
    /// Dispatches on the member kind ViewportAccessor resolved to; the default arm is reached only
    /// when no field or property named Viewport was found.
    /// </summary>
    private static readonly Func<object, object?> GetViewportFromPaneImpl = pane =>
    {
        var accessor = ViewportAccessor;
        return accessor switch
        {
            FieldInfo field => field.GetValue(pane),
            PropertyInfo property => property.GetValue(pane),
            _ => throw new InvalidOperationException("Spread pane viewport accessor was not resolved.")
        };
    };

    /// <summary>
    /// Closed over the real viewport type as Func&lt;Viewport, Reference, bool, Rect&gt;, because
    /// the internal type cannot be named in source here.
    /// </summary>
    private static readonly Delegate GetRangeBoundsTypedDelegate =
        GetRangeBoundsMethod.CreateDelegate(
            typeof(Func<,,,>).MakeGenericType(ViewportType, typeof(Reference), typeof(bool), typeof(System.Windows.Rect)));

    /// <summary>
    /// Must stay below GetRangeBoundsTypedDelegate: static initializers run in textual order and
    /// CreateGetRangeBoundsImpl reads that field.
    /// </summary>
    private static readonly Func<object, Reference, bool, System.Windows.Rect> GetRangeBoundsImpl =
        CreateGetRangeBoundsImpl();

    private static readonly Func<BelnoRex, object?> GetLayoutDataImpl = spread =>
        LayoutDataProperty.GetValue(spread);

    private static readonly Func<object, Reference, (bool Succeeded, Reference ViewReference)> ConvertModelReferenceImpl =
        (layoutData, modelReference) =>
        {
            // The null second slot stands for the out parameter; Invoke writes the converted
            // reference back into the array, where it is read after the call.
            object?[] args = [modelReference, null];
            var succeeded = (bool)ConvertModelReferenceMethod.Invoke(layoutData, args)!;
            return (succeeded, (Reference)args[1]!);
        };

    // Overlay adorners whose host has not loaded yet and whose attach must wait
    // until it does. The entry is removed when the attach runs, so it is empty in
    // the steady state.
    private static readonly ConditionalWeakTable<Adorner, RoutedEventHandler> PendingAttachHandlers = new();

    /// <summary>
    /// A public property on the internal viewport type, read through GetLimitedBorderAreaImpl.
    /// </summary>
    private static readonly PropertyInfo LimitedBorderAreaProperty =
        ViewportType.GetProperty("LimitedBorderArea", BindingFlags.Instance | BindingFlags.Public)!;

    private static readonly Func<object, Reference> GetLimitedBorderAreaImpl = viewport =>
        (Reference)LimitedBorderAreaProperty.GetValue(viewport)!;

    /// <summary>
    /// Returns the first candidate, in argument order, that the Spread assembly defines; for
    /// example, if only the Report name exists, that type is returned.
    /// </summary>
    private static Type ResolveSpreadType(params string[] candidates)
    {
        foreach (var candidate in candidates)
        {
            var type = SpreadAssembly.GetType(candidate, throwOnError: false);
            if (type != null)
            {
                return type;
            }
        }

        throw new TypeLoadException(
            "Could not resolve a Spread internal type. Tried: " + string.Join(", ", candidates) + ".");
    }

    /// <summary>
    /// Compiles a lambda that casts the object argument to the viewport type and invokes the typed
    /// delegate, so callers get an object-typed signature without a reflection invoke on each call.
    /// </summary>
    private static Func<object, Reference, bool, System.Windows.Rect> CreateGetRangeBoundsImpl()
    {
        Delegate typedDelegate = GetRangeBoundsTypedDelegate;
        ParameterExpression viewportExpression = Expression.Parameter(typeof(object), "viewport");
        ParameterExpression referenceExpression = Expression.Parameter(typeof(Reference), "range");
        ParameterExpression truncatableExpression = Expression.Parameter(typeof(bool), "truncatable");
        // The cast throws InvalidCastException at call time for a non-viewport object, which is
        // why the public callers check the type first.
        Expression typedViewport = Expression.Convert(viewportExpression, ViewportType);

        return Expression.Lambda<Func<object, Reference, bool, System.Windows.Rect>>(
            Expression.Call(
                Expression.Constant(typedDelegate),
                typedDelegate.GetType().GetMethod("Invoke")!,
                typedViewport,
                referenceExpression,
                truncatableExpression),
            viewportExpression,
            referenceExpression,
            truncatableExpression).Compile();
    }

    /// <summary>
    /// Applies a synthetic layout to the sheet if it has not been measured yet.
    /// </summary>
    /// <param name="spread">The sheet to layout if needed.</param>
    private static void ApplyLayoutIfNeeded(BelnoRex spread)
    {
        // First layout pass; if it already yields a positive size, no synthetic layout is forced.
        spread.UpdateLayout();

        if (spread.ActualWidth > 0 && spread.ActualHeight > 0)
        {
            return;
        }

        // RenderSize is the second source of a size, tried before the parent.
        double width = spread.RenderSize.Width;
        double height = spread.RenderSize.Height;
        if (width <= 0 || height <= 0)
        {
            // Only a FrameworkElement visual parent is used, and its actual size stands in for the
            // sheet's size.
            if (VisualTreeHelper.GetParent(spread) is FrameworkElement layoutParent)
            {
                layoutParent.UpdateLayout();
                width = layoutParent.ActualWidth;
                height = layoutParent.ActualHeight;
            }
        }

        if (width <= 0 || height <= 0)
        {
            // Fixed fallback: for example, an unloaded sheet with no sized parent is laid out at
            // 800 by 600.
            width = 800;
            height = 600;
        }

        // Measure must come before Arrange in WPF, and the closing UpdateLayout flushes any layout
        // work these calls queued.
        spread.Measure(new System.Windows.Size(width, height));
        spread.Arrange(new System.Windows.Rect(0, 0, width, height));
        spread.UpdateLayout();
    }

    /// <summary>
    /// Lays out the sheet until its first pane has a viewport.
    /// </summary>
    /// <exception cref="InvalidOperationException">The panes did not become ready.</exception>
    internal static void EnsurePanesReady(BelnoRex spread)
    {
        ApplyLayoutIfNeeded(spread);

        // Up to 30 passes. Each pass that finds no pane (0, 0), or a pane without a viewport,
        // invalidates measure and arrange and runs layout again before retrying. After 30 failures
        // the method throws.
        for (var attempt = 0; attempt < 30; attempt++)
        {
            ApplyLayoutIfNeeded(spread);
            var pane = GetPaneImpl(spread, 0, 0);
            // Only the top-left pane is checked; any other pane that is still missing is reported
            // later by GetPane.
            if (pane != null && GetViewportFromPaneImpl(pane) != null)
            {
                return;
            }

            spread.InvalidateMeasure();
            spread.InvalidateArrange();
            spread.UpdateLayout();
        }

        throw new InvalidOperationException(
            "BelnoRex panes are not ready. Ensure the control is loaded, visible, and has a non-zero size before accessing a pane.");
    }

    /// <summary>
    /// Performs the same pane-readiness step without throwing, for safe refresh paths.
    /// </summary>
    internal static bool TryEnsurePanesReady(BelnoRex spread)
    {
        // Only InvalidOperationException becomes false, including the one thrown when no viewport
        // accessor was resolved; other exceptions still propagate.
        try
        {
            EnsurePanesReady(spread);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Layout is forced first, so each call can run up to 30 layout passes; a pane that is still
    /// null afterwards throws.
    /// </summary>
    internal static object GetPane(BelnoRex spread, int paneRow, int paneColumn)
    {
        EnsurePanesReady(spread);
        return GetPaneImpl(spread, paneRow, paneColumn)
            ?? throw new InvalidOperationException($"Spread pane ({paneRow}, {paneColumn}) was not found.");
    }

    internal static object GetViewport(BelnoRex spread, int paneRow, int paneColumn)
    {
        return GetViewport(GetPane(spread, paneRow, paneColumn));
    }

    /// <summary>
    /// Takes an already fetched pane and checks that its viewport really is an instance of the
    /// resolved viewport type.
    /// </summary>
    internal static object GetViewport(object ReportPane)
    {
        ArgumentNullException.ThrowIfNull(ReportPane);

        var viewport = GetViewportFromPaneImpl(ReportPane)
            ?? throw new InvalidOperationException("The Report pane does not have a viewport yet.");

        if (!ViewportType.IsInstanceOfType(viewport))
        {
            throw new InvalidOperationException(
                "Expected a Spread viewport but found " + viewport.GetType().FullName + ".");
        }

        return viewport;
    }

    /// <summary>
    /// A plain cast, so an argument that is not a UIElement throws InvalidCastException.
    /// </summary>
    internal static UIElement GetViewportVisual(object viewport)
    {
        // The Report Viewport is a UIElement; overlays (ViewportRenderOverlay) adorn it directly.
        return (UIElement)viewport;
    }

    /// <summary>
    /// Attaches an adorner to the viewport's adorner layer, deferring the attach
    /// until the host is loaded.
    /// </summary>
    internal static void AttachRenderOverlay(FrameworkElement viewportVisual, Adorner overlay)
    {
        ArgumentNullException.ThrowIfNull(viewportVisual);
        ArgumentNullException.ThrowIfNull(overlay);

        // A pending attach for the same overlay must never fire afterwards.
        CancelPendingAttach(viewportVisual, overlay);

        // A loaded host gets the overlay at once; otherwise one Loaded handler is recorded for
        // this overlay.
        if (viewportVisual.IsLoaded)
        {
            AddOverlayToAdornerLayer();
            return;
        }

        // The host is not loaded yet: wait for its Loaded event and attach then.
        RoutedEventHandler? handler = null;
        // The handler unsubscribes and removes its table entry before attaching, so it runs at
        // most once.
        handler = (_, _) =>
        {
            viewportVisual.Loaded -= handler;
            PendingAttachHandlers.Remove(overlay);
            AddOverlayToAdornerLayer();
        };

        // ConditionalWeakTable.Add throws if the key is already present; the CancelPendingAttach
        // call above removes any earlier entry, so this Add does not collide.
        PendingAttachHandlers.Add(overlay, handler);
        viewportVisual.Loaded += handler;

        void AddOverlayToAdornerLayer()
        {
            // Throws when no adorner layer exists above the host; in the deferred path this throw
            // happens inside the Loaded event.
            var adornerLayer = AdornerLayer.GetAdornerLayer(viewportVisual)
                ?? throw new InvalidOperationException("No adorner layer was found. Wrap the BelnoRex in an AdornerDecorator.");

            var existingAdorners = adornerLayer.GetAdorners(viewportVisual);
            // Checking the existing adorners means that attaching the same overlay twice still
            // leaves one instance in the layer.
            if (existingAdorners == null || Array.IndexOf(existingAdorners, overlay) < 0)
            {
                adornerLayer.Add(overlay);
            }
        }
    }

    internal static void DetachRenderOverlay(FrameworkElement viewportVisual, Adorner overlay)
    {
        ArgumentNullException.ThrowIfNull(viewportVisual);
        ArgumentNullException.ThrowIfNull(overlay);

        // Cancelling first stops a deferred attach from adding the overlay back after it has been
        // detached.
        CancelPendingAttach(viewportVisual, overlay);

        // Unlike the attach path, a missing adorner layer is simply ignored here.
        AdornerLayer.GetAdornerLayer(viewportVisual)?.Remove(overlay);
    }

    private static void CancelPendingAttach(FrameworkElement viewportVisual, Adorner overlay)
    {
        // Does nothing when no attach is waiting for this overlay.
        if (PendingAttachHandlers.TryGetValue(overlay, out var handler))
        {
            viewportVisual.Loaded -= handler;
            PendingAttachHandlers.Remove(overlay);
        }
    }

    /// <summary>
    /// Maps a model reference to a view reference through the sheet's internal LayoutData; a
    /// missing LayoutData and a failed conversion both throw instead of returning a default.
    /// </summary>
    internal static Reference ToViewReference(BelnoRex spread, Reference modelReference)
    {
        var layoutData = GetLayoutDataImpl(spread)
            ?? throw new InvalidOperationException("Spread layout data is not available.");
        var conversion = ConvertModelReferenceImpl(layoutData, modelReference);
        if (!conversion.Succeeded)
        {
            throw new InvalidOperationException("Could not convert the model reference to a view reference.");
        }

        return conversion.ViewReference;
    }

    internal static System.Windows.Rect GetViewportCellClipBounds(object viewport)
    {
        ArgumentNullException.ThrowIfNull(viewport);
        if (!ViewportType.IsInstanceOfType(viewport))
        {
            throw new ArgumentException(
                "Expected an internal Spread viewport but got " + viewport.GetType().FullName + ".",
                nameof(viewport));
        }

        // The viewport's LimitedBorderArea reference is measured with truncatable false, and that
        // rectangle is returned as the clip bounds.
        var limitedBorderArea = GetLimitedBorderAreaImpl(viewport);
        return GetRangeBounds(viewport, limitedBorderArea, truncatable: false);
    }

    internal static System.Windows.Rect ClipToViewportCellArea(System.Windows.Rect bounds, System.Windows.Rect cellClipBounds)
    {
        if (bounds.IsEmpty)
        {
            return bounds;
        }

        // Intersect changes only the local copy and gives Rect.Empty when the rectangles do not
        // overlap; for example, (0,0,100,50) clipped to (20,10,200,200) gives (20,10,80,40).
        bounds.Intersect(cellClipBounds);
        return bounds;
    }

    /// <summary>
    /// Calls the internal <c>Viewport.GetRangeBounds(Reference, bool)</c> method
    /// without recreating a MethodInfo invocation for every range/inset update.
    /// </summary>
    internal static System.Windows.Rect GetRangeBounds(
        object viewport, Reference viewRange, bool truncatable)
    {
        ArgumentNullException.ThrowIfNull(viewport);
        if (!ViewportType.IsInstanceOfType(viewport))
        {
            throw new ArgumentException(
                "Expected an internal Spread viewport but got " + viewport.GetType().FullName + ".",
                nameof(viewport));
        }

        return GetRangeBoundsImpl(viewport, viewRange, truncatable);
    }
}
