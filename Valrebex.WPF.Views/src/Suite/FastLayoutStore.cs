/*
 * Stores each view's layout as indented camelCase JSON in the active grid root, one file per view
 * user and class, and keeps FastLayoutLive in step when a view's user name changes. Loading
 * reports false instead of throwing, and saving normalizes first. Renaming moves the file,
 * rewrites it under the new names and republishes it.
 */
using System;
using System.IO;
using System.Text.Json;

using Valrebex.Core.Configuration;

namespace Valrebex.WPF.Views.Suite
{
	/// <summary>
	/// JSON persistence for Fast field layouts: one file per view user name and view class
	/// under the active grid root.
	/// </summary>
	public static class FastLayoutStore
	{
		private static readonly JsonSerializerOptions JsonOptions = new()
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			WriteIndented = true
		};

		public static string GetFilePath(string viewUserName, string viewClassName)
		{
			// The directory is created on every path lookup, loads included, so writers need no
			// separate check.
			var directory = WorkspaceLayoutPaths.ActiveGridRoot;
			Directory.CreateDirectory(directory);
			var user = Sanitize(viewUserName);
			var view = Sanitize(viewClassName);
			return Path.Combine(directory, $"{user}-FastLayout-{view}.json");
		}

		public static bool TryLoad(string viewUserName, string viewClassName, out FastLayoutDocument document)
		{
			document = new FastLayoutDocument();
			var filePath = GetFilePath(viewUserName, viewClassName);
			if (!File.Exists(filePath))
				return false;

			try
			{
				var json = File.ReadAllText(filePath);
				var loaded = JsonSerializer.Deserialize<FastLayoutDocument>(json, JsonOptions);
				if (loaded == null)
					return false;

				// Normalized before any caller sees it; every false return hands back a new empty
				// document instead.
				loaded.Normalize();
				document = loaded;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static void Save(FastLayoutDocument document)
		{
			document.Normalize();
			// Appearance values are copied to the top-level fields so both are written with
			// matching values.
			document.ShowAlternateRowColors = document.Appearance.ShowAlternateRowColors;
			document.FixedColumnCount = document.Appearance.FixedColumns;
			var filePath = GetFilePath(document.ViewUserName, document.ViewClassName);
			var directory = Path.GetDirectoryName(filePath)!;
			Directory.CreateDirectory(directory);
			var json = JsonSerializer.Serialize(document, JsonOptions);
			File.WriteAllText(filePath, json);
		}

		/// <summary>Move layout files when a view is renamed and update the live cache key.</summary>
		public static void Rename(string? oldViewUserName, string? newViewUserName, string viewClassName)
		{
			// Blank names become the class name, as in FastLayoutLive.Key; a change only in letter
			// case returns early.
			var oldUser = string.IsNullOrWhiteSpace(oldViewUserName) ? viewClassName : oldViewUserName.Trim();
			var newUser = string.IsNullOrWhiteSpace(newViewUserName) ? viewClassName : newViewUserName.Trim();
			if (string.Equals(oldUser, newUser, StringComparison.OrdinalIgnoreCase))
				return;

			var oldFile = GetFilePath(oldUser, viewClassName);
			var newFile = GetFilePath(newUser, viewClassName);
			try
			{
				if (File.Exists(oldFile))
				{
					var newDir = Path.GetDirectoryName(newFile)!;
					Directory.CreateDirectory(newDir);
					// An existing file under the new name is replaced by the old one.
					if (File.Exists(newFile))
						File.Delete(newFile);
					File.Move(oldFile, newFile);
				}

				// Runs even when nothing moved, so a file already under the new name is rewritten
				// and published before the old key is dropped.
				if (TryLoad(newUser, viewClassName, out var doc))
				{
					doc.ViewUserName = newUser;
					doc.ViewClassName = viewClassName;
					Save(doc);
					FastLayoutLive.Publish(doc);
				}

				FastLayoutLive.Remove(oldUser, viewClassName);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Invalid file-name characters become underscores, then the value is trimmed, and a blank
		/// result becomes Default; for example "A/B " gives "A_B".
		/// </summary>
		private static string Sanitize(string value)
		{
			foreach (var c in Path.GetInvalidFileNameChars())
				value = value.Replace(c, '_');
			return string.IsNullOrWhiteSpace(value) ? "Default" : value.Trim();
		}
	}
}
