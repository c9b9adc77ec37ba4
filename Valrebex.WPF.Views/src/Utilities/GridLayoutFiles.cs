using System;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// The grid layout files that a view keeps under its view user name in the active grid root.
/// </summary>
internal static class GridLayoutFiles
{
    /// <summary>
    /// Deletes the Fast layout and toolbar overlay files stored for a view user name and view
    /// class; files that are missing or cannot be deleted are left as they are.
    /// </summary>
    internal static void DeleteForViewUserPrefix(string viewUserPrefix, string viewClassName)
    {
        foreach (string path in new[]
                 {
                     FastLayoutStore.GetFilePath(viewUserPrefix, viewClassName),
                     FastToolbarOverlayStore.GetFilePath(viewUserPrefix, viewClassName)
                 })
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }
    }
}
