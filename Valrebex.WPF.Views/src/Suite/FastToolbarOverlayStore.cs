using System;
using System.IO;
using System.Text.Json;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite
{
	/// <summary>
	/// JSON persistence for a view's record-include options: one file per view user name and view
	/// class, next to the view's Fast layout file ("-FastToolbarOverlay-" in place of "-FastLayout-").
	/// </summary>
	public static class FastToolbarOverlayStore
	{
		private static readonly JsonSerializerOptions JsonOptions = new()
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			WriteIndented = true
		};

		public static string GetFilePath(string viewUserName, string viewClassName)
			=> FastLayoutStore.GetFilePath(viewUserName, viewClassName)
				.Replace("-FastLayout-", "-FastToolbarOverlay-", StringComparison.Ordinal);

		/// <summary>A missing, unreadable or empty file returns false with null settings.</summary>
		public static bool TryLoad(string viewUserName, string viewClassName, out GridToolBarOverlaySettings? settings)
		{
			settings = null;
			var filePath = GetFilePath(viewUserName, viewClassName);
			if (!File.Exists(filePath))
				return false;
			try
			{
				settings = JsonSerializer.Deserialize<GridToolBarOverlaySettings>(File.ReadAllText(filePath), JsonOptions);
				return settings != null;
			}
			catch
			{
				settings = null;
				return false;
			}
		}

		public static void Save(string viewUserName, string viewClassName, GridToolBarOverlaySettings settings)
		{
			try
			{
				var filePath = GetFilePath(viewUserName, viewClassName);
				Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
				File.WriteAllText(filePath, JsonSerializer.Serialize(settings, JsonOptions));
			}
			catch
			{
			}
		}

		/// <summary>Moves the overlay file when a view is renamed; blank names fall back to the view class.</summary>
		public static void Rename(string? oldViewUserName, string? newViewUserName, string viewClassName)
		{
			var oldUser = string.IsNullOrWhiteSpace(oldViewUserName) ? viewClassName : oldViewUserName.Trim();
			var newUser = string.IsNullOrWhiteSpace(newViewUserName) ? viewClassName : newViewUserName.Trim();
			if (string.Equals(oldUser, newUser, StringComparison.OrdinalIgnoreCase))
				return;
			try
			{
				var oldFile = GetFilePath(oldUser, viewClassName);
				if (!File.Exists(oldFile))
					return;
				var newFile = GetFilePath(newUser, viewClassName);
				if (File.Exists(newFile))
					File.Delete(newFile);
				File.Move(oldFile, newFile);
			}
			catch
			{
			}
		}
	}
}
