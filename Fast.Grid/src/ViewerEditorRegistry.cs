/*
 * Keeps ordered lists of cell viewers and editor factories and answers lookups by scanning each
 * list from the newest entry back to the oldest, so the last registration whose check accepts a
 * value wins. ResolveViewer never returns null because it falls back to a private TextViewer when
 * nothing matches. CanEdit and ResolveEditor run the same backward scan over the factories, but
 * only ResolveEditor calls Create on the factory that matches. CreateDefault fills both lists in a
 * fixed order, and that order sets their precedence.
 */
using System;
using System.Collections.Generic;
using Fast.Grid.Editors;
using Fast.Grid.Viewers;

namespace Fast.Grid;

// Maps values to the viewer that paints them and the editor that edits them.
// Later registrations take precedence over earlier ones.
public sealed class ViewerEditorRegistry
{
    private readonly List<ICellViewer> _viewers = new();
    private readonly List<ICellEditorFactory> _editors = new();
    private readonly TextViewer _fallbackViewer = new();

    public void RegisterViewer(ICellViewer viewer) => _viewers.Add(viewer);

    public void RegisterEditor(ICellEditorFactory factory) => _editors.Add(factory);

    public ICellViewer ResolveViewer(Type? valueType, object? value)
    {
        // Walking backwards is what makes a later registration override an earlier one for the
        // same value.
        for (int i = _viewers.Count - 1; i >= 0; i--)
        {
            if (_viewers[i].CanRender(valueType, value)) return _viewers[i];
        }
        // Reached only when no registered viewer accepts the value, including when none are
        // registered.
        return _fallbackViewer;
    }

    public bool CanEdit(Type? valueType, object? value, IReadOnlyList<object>? sourceList)
    {
        for (int i = _editors.Count - 1; i >= 0; i--)
        {
            // Same match as ResolveEditor, but it asks without creating an editor.
            if (_editors[i].CanEdit(valueType, value, sourceList)) return true;
        }
        return false;
    }

    public ICellEditor? ResolveEditor(Type? valueType, object? value, IReadOnlyList<object>? sourceList)
    {
        for (int i = _editors.Count - 1; i >= 0; i--)
        {
            if (_editors[i].CanEdit(valueType, value, sourceList)) return _editors[i].Create();
        }
        // Null tells the caller that the cell has no editor.
        return null;
    }

    public static ViewerEditorRegistry CreateDefault()
    {
        var registry = new ViewerEditorRegistry();
        // TextViewer goes first, so it is tried last. For a bool value, ActionViewer and
        // RatingViewer are asked before BoolViewer.
        registry.RegisterViewer(new TextViewer());
        registry.RegisterViewer(new RowNumberViewer());
        registry.RegisterViewer(new DateTimeViewer());
        registry.RegisterViewer(new EnumViewer());
        registry.RegisterViewer(new UrlViewer());
        registry.RegisterViewer(new FileNameViewer());
        registry.RegisterViewer(new HtmlViewer());
        registry.RegisterViewer(new ChartViewer());
        registry.RegisterViewer(new ColorViewer());
        registry.RegisterViewer(new BoolViewer());
        registry.RegisterViewer(new RatingViewer());
        registry.RegisterViewer(new ActionViewer());
        // The same reverse precedence applies here: CsvCheckListEditorFactory is tried first and
        // TextBoxEditorFactory last.
        registry.RegisterEditor(new TextBoxEditorFactory());
        registry.RegisterEditor(new ColorEditorFactory());
        registry.RegisterEditor(new AutoCompleteEditorFactory());
        registry.RegisterEditor(new CheckBoxEditorFactory());
        registry.RegisterEditor(new RatingEditorFactory());
        registry.RegisterEditor(new CsvCheckListEditorFactory());
        return registry;
    }
}
