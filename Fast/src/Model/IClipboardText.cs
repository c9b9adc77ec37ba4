namespace Fast.Model;

/// <summary>Clipboard/export serialization contract for individual cells/ranges.
/// The existing grid paths
/// (<c>GridModel.ToClipboardText</c>/<c>GridModel.Copy</c>) carry the same contract
/// without referencing this interface.</summary>
public interface IClipboardText {
/// <summary>The text form of this value for clipboard/export purposes.</summary>
string ToClipboardText();
}
