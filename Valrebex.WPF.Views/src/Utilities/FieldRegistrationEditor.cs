/*
 * Turns the repository's field registrations into grid rows and records user edits as per-key
 * overrides in the application settings. Each row reads its values from the wrapped registration.
 * Each setter gets or creates the override for that key, stores the value (or null when blank) and
 * flags the settings as changed. ResetOverride drops one key's whole override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Configuration;
using Valrebex.Core.Interfaces;

namespace Valrebex.WPF.Views.Utilities
{
    /// <summary>
    /// Provides grid rows and overrides for the registered fields.
    /// </summary>
    internal static class FieldRegistrationEditor
    {
        /// <summary>
        /// Returns row objects for all registered fields, ready for the grid.
        /// </summary>
        public static List<FieldRegistrationRow> GetRegistrationRows()
        {
            // Initialize is called before GetAll, the same order OpenRegistrationEditor uses
            // before its callback.
            FieldRegistrationRepository.Initialize();
            return FieldRegistrationRepository.GetAll()
                .Select(r => new FieldRegistrationRow(r))
                .ToList();
        }

        /// <summary>
        /// Resets a field back to its code-defined defaults by removing its override.
        /// </summary>
        public static void ResetOverride(string key)
        {
            // Removes the entire override for the key at once, so every edited property of that
            // field goes back together; settings are then flagged as changed, as the row setters
            // also do.
            AppSettings.Settings.FieldRegistrationOverrides.Remove(key);
            AppSettings.Settings.SetSettingsChanged();
        }

        /// <param name="ownerResolver">Function returning the owner window.</param>
        /// <param name="onChanged">Optional callback invoked after the registrations are initialized.</param>
        public static void OpenRegistrationEditor(Func<System.Windows.Window> ownerResolver, Action onChanged = null)
        {
            FieldRegistrationRepository.Initialize();
            // The callback runs only after Initialize has returned, and a null callback is
            // skipped.
            onChanged?.Invoke();
        }

        // ── Grid row ──────────────────────────────────────────────────────────────

        public sealed class FieldRegistrationRow : IItemView
        {
            /// <summary>
            /// Getters read from this registration, while setters write only to the settings
            /// override, so the row never changes the registration itself.
            /// </summary>
            private readonly FieldRegistrationRepository.FieldRegistration _reg;

            public FieldRegistrationRow(FieldRegistrationRepository.FieldRegistration reg)
            {
                _reg = reg;
            }

            // ── IItemView ────────────────────────────────────────────────────────

            public void SetItem(object obj) { }

            public System.Drawing.Color GetColor(string key)
            {
                return System.Drawing.Color.Transparent;
            }

            public string Key => _reg.Key;
            public string Source => _reg.SourceObjectName;
            public string Property => _reg.PropertyName;

            public string LongHeader
            {
                get => _reg.LongHeader;
                set
                {
                    // Blank or whitespace-only input is stored as null, so "  " clears this one
                    // property in the override while the override entry itself stays in the
                    // settings.
                    EnsureOverride().LongHeader = string.IsNullOrWhiteSpace(value) ? null : value;
                    AppSettings.Settings.SetSettingsChanged();
                }
            }

            public string ShortHeader
            {
                get => _reg.ShortHeader;
                set
                {
                    EnsureOverride().ShortHeader = string.IsNullOrWhiteSpace(value) ? null : value;
                    AppSettings.Settings.SetSettingsChanged();
                }
            }

            public string Format
            {
                // The getter reads FormatReference but the setter writes FormatString, and a null
                // reference shows as an empty string in the grid.
                get => _reg.FormatReference ?? string.Empty;
                set
                {
                    EnsureOverride().FormatString = string.IsNullOrWhiteSpace(value) ? null : value;
                    AppSettings.Settings.SetSettingsChanged();
                }
            }

            public string Tooltip
            {
                get => _reg.Tooltip;
                set
                {
                    EnsureOverride().Tooltip = string.IsNullOrWhiteSpace(value) ? null : value;
                    AppSettings.Settings.SetSettingsChanged();
                }
            }

            public string Description
            {
                // Description is an alias for Tooltip, so it shares Tooltip's override property
                // and its blank-to-null handling.
                get => Tooltip;
                set => Tooltip = value;
            }

            // ── Helpers ──────────────────────────────────────────────────────────

            private Valrebex.Core.Configuration.Settings.FieldRegistrationOverride EnsureOverride()
            {
                var overrides = AppSettings.Settings.FieldRegistrationOverrides;
                // A key that is present but maps to null is treated like a missing key and gets a
                // fresh override, so the method never returns null, and later edits to the same
                // key reuse that one object.
                if (!overrides.TryGetValue(_reg.Key, out var ov) || ov == null)
                {
                    ov = new Valrebex.Core.Configuration.Settings.FieldRegistrationOverride();
                    overrides[_reg.Key] = ov;

                }
                return ov;
            }
        }
    }

}
