/*
 * Each call overwrites the cache file and then reloads the browser from that file, so repeated
 * calls with the same path replace the shown page.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>HTML をキャッシュファイルに書き出し、WebBrowser で表示する。</summary>
internal static class SpreadDesignerReferenceBrowserDisplay
{
    /// <summary>
    /// The byte-order mark lets the browser detect UTF-8 from the file itself.
    /// </summary>
    private static readonly UTF8Encoding _utf8WithBom = new(encoderShouldEmitUTF8Identifier: true);

    internal static void Show(WebBrowser browser, string cachePath, string wrappedDocumentHtml)
    {
        var directory = Path.GetDirectoryName(cachePath);
        // A bare file name gives no directory, so folder creation is skipped.
        if (string.IsNullOrWhiteSpace(directory) == false)
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(cachePath, wrappedDocumentHtml, _utf8WithBom);
        // new Uri needs an absolute path here. A relative path would throw UriFormatException.
        browser.Navigate(new Uri(cachePath));
    }
}
