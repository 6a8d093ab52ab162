/*
 * Keeps two process-wide export settings objects, a set of defaults and an active set, and moves
 * them between memory and the current user's registry key. LoadSettings builds each set from
 * hard-coded values and then overlays whatever values the registry holds, reading the defaults
 * before the active set. The two sets share one key but use separate value names, such as
 * ExportExcludeMEP against SynchExcludeMEP. The writers store the same fields back in forms the
 * readers can parse again, including a one-based offset for the default collapse mode. The
 * remaining static helpers are thin casts over ExportSettings members and RegistryKey calls.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using JalreBex.BelneTo.Revit;
namespace RevitExportSettings
{
    class ExportSettingsRegistry
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER. Both readers create the key if it is absent, while both
        /// writers only open it, so a write before any read finds no key and stores nothing.
        /// </summary>
        private static readonly string RegistryPath = @"Software\Telriro\RevitExporterv2";

        /// <summary>
        /// Stays null until ReadActiveSettings assigns it. ResetActiveSettings and
        /// WriteSettingsToRegistry dereference it, so LoadSettings or
        /// LoadActiveSettingsFromRegistry must run before either of them.
        /// </summary>
        private static ExportSettings activeSettings;

        /// <summary>
        /// Stays null until ReadDefaultSettings assigns it, so InitializeDefaultSettings,
        /// ApplyDefaultExportSettings and SaveDefaultSettingsToRegistry depend on LoadSettings
        /// having run first.
        /// </summary>
        private static ExportSettings defaultSettings;

        /// <summary>
        /// Nothing in this class assigns it; GetInstance and IsInstanceNull only read it.
        /// </summary>
        internal static ExportSettingsRegistry SharedInstance;

        static internal ExportSettings GetActiveSettings()
        {
            return activeSettings;
        }

        static internal ExportSettings GetDefaultSettings()
        {
            return defaultSettings;
        }

        static internal void LoadSettings()
        {
            ReadDefaultSettings();
            LoadActiveSettingsFromRegistry();
        }

        static internal void ResetActiveSettings()
        {
            // These active baselines differ from the defaults in InitializeDefaultSettings. For
            // example, the size threshold is 0.05 here against 0.2 there, collapse mode is
            // Smallest against Standard, detail is Coarse against Medium, and textures are None
            // against Simplified.
            activeSettings.ExportTextures = ExportSettings.TextureExportMode.None;
            activeSettings.ExportContent = ExportSettings.ExportContentMode.Both;
            activeSettings.SetExportVegetation(true);
            activeSettings.CollapseMode = ExportSettings.CollapseModeOption.Smallest;
            activeSettings.SetSmallObjectThreshold(0.05f);
            activeSettings.UseFullUV = false;
            activeSettings.ExcludeSmallObjects = false;
            activeSettings.SetIncludeLinkedFiles(true);
            activeSettings.SetUseTelriroMaterials(true);
            activeSettings.SetUseTelriroObjects(true);
            activeSettings.SetExportBimInfo(false);
            activeSettings.SetExcludeMEP(true);
            activeSettings.SetSynchPort(-1);
            activeSettings.ExportDetail = ExportSettings.DetailLevel.Coarse;
        }

        static private bool ReadActiveSettings()
        {
            activeSettings = new ExportSettings();
            // Resetting first means any value missing from the registry keeps a known baseline. It
            // also means any field not yet read when the catch below runs keeps that baseline.
            ResetActiveSettings();
            // CreateSubKey opens the key if it exists or creates it, and returns it writable.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryPath);
            try
            {
                // Only a stored 0 maps to Coarse; every other stored number maps to Fine. A
                // missing value falls back to Medium's number, which becomes Fine unless that
                // number is 0.
                activeSettings.ExportDetail = ((int)registryKey.GetValue("SynchDetail", (object)ExportSettings.DetailLevel.Medium) == 0) ? ExportSettings.DetailLevel.Coarse : ExportSettings.DetailLevel.Fine;
                // These flags are true only when the stored number is exactly 1. For example, a
                // stored 2 reads as false.
                activeSettings.ExcludeSmallObjects = ((int)registryKey.GetValue("ExcludeSmallObjects", (object)0) == 1);
                activeSettings.SetUseTelriroMaterials((int)registryKey.GetValue("SynchTMMaterial", (object)1) == 1);
                activeSettings.SetUseTelriroObjects((int)registryKey.GetValue("SynchTMObject", (object)1) == 1);
                activeSettings.SetExportBimInfo((int)registryKey.GetValue("SynchBimInfo", (object)0) == 1);
                activeSettings.UseFullUV = ((int)registryKey.GetValue("UseFullUV", (object)0) == 1);
                // The stored number is used as the enum value directly, with no offset. This
                // differs from the default CollapseMode, which is stored one-based.
                activeSettings.CollapseMode = (ExportSettings.CollapseModeOption)registryKey.GetValue("SynchCollapseMode", (object)ExportSettings.CollapseModeOption.Full);
                activeSettings.SetExcludeMEP((int)registryKey.GetValue("SynchExcludeMEP", (object)1) == 1);
                int port = -1;
                // Reading with a "" fallback and ToString lets both a DWORD and a string value
                // parse. TryParse leaves port at 0 when parsing fails.
                int.TryParse(registryKey.GetValue("SynchPort", (object)"").ToString(), out port);
                // For example, a stored 8080 is kept as the port. A stored 0, a negative number or
                // a missing value all become -1.
                if (port > 0)
                {
                    activeSettings.SetSynchPort(port);
                }
                else
                {
                    activeSettings.SetSynchPort(-1);
                }
                object value = registryKey.GetValue("MinimalSize");
                if (value != null)
                {
                    // Commas are replaced so that both "0,25" and "0.25" parse as 0.25 under the
                    // invariant culture. WriteSettingsToRegistry stores the float as text, which
                    // may carry a comma decimal separator.
                    activeSettings.SetSmallObjectThreshold(Convert.ToSingle(value.ToString().Replace(",", "."), CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e2)
            {
                // A value of an unexpected type makes its cast throw, and the failure is logged
                // here. Fields read before the failure keep their new values, the rest keep the
                // reset values, and the method still reports true.
                Logging.Logger.LogException("LoadSettings", e2);
                return true;
            }
            finally
            {
                // The key is closed on both the success path and the exception path.
                registryKey.Close();
            }
            return true;
        }

        static internal bool WriteSettingsToRegistry()
        {
            // OpenSubKey returns null when the key does not exist. In that case nothing is
            // written, but the method still returns true.
            RegistryKey registryKey = ((RegistryKey)Registry.CurrentUser.OpenSubKey(RegistryPath, writable: true));
            if (registryKey != null)
            {
                registryKey.SetValue("SynchDetail", (int)activeSettings.ExportDetail);
                // The port is stored as an int here and read back through ToString and TryParse,
                // so either storage form parses.
                registryKey.SetValue("SynchPort", activeSettings.GetSynchPort());
                // A float passed to SetValue is stored as a string, which is why both readers
                // parse MinimalSize as text.
                registryKey.SetValue("MinimalSize", activeSettings.GetSmallObjectThreshold());
                registryKey.SetValue("ExcludeSmallObjects", Convert.ToInt32(activeSettings.ExcludeSmallObjects));
                registryKey.SetValue("UseFullUV", Convert.ToInt32(activeSettings.UseFullUV));
                registryKey.SetValue("SynchCollapseMode", (int)activeSettings.CollapseMode);
                registryKey.SetValue("SynchTMMaterial", Convert.ToInt32(activeSettings.GetUseTelriroMaterials()));
                registryKey.SetValue("SynchTMObject", Convert.ToInt32(activeSettings.GetUseTelriroObjects()));
                registryKey.SetValue("SynchBimInfo", Convert.ToInt32(activeSettings.GetExportBimInfo()));
                registryKey.SetValue("SynchExcludeMEP", Convert.ToInt32(activeSettings.GetExcludeMEP()));
                registryKey.Close();
            }
            return true;
        }

        /// <summary>
        /// Overwrites the existing defaultSettings object in place, so ReadDefaultSettings must
        /// have created it first.
        /// </summary>
        static internal void InitializeDefaultSettings()
        {
            defaultSettings.ExportTextures = ExportSettings.TextureExportMode.Simplified;
            defaultSettings.ExportContent = ExportSettings.ExportContentMode.Both;
            defaultSettings.SetExportVegetation(true);
            defaultSettings.CollapseMode = ExportSettings.CollapseModeOption.Standard;
            defaultSettings.SetSmallObjectThreshold(0.2f);
            defaultSettings.UseFullUV = false;
            defaultSettings.ExcludeSmallObjects = true;
            defaultSettings.SetIncludeLinkedFiles(true);
            defaultSettings.SetUseTelriroMaterials(true);
            defaultSettings.SetUseTelriroObjects(true);
            defaultSettings.SetExportBimInfo(false);
            defaultSettings.SetExcludeMEP(true);
            defaultSettings.SetSynchPort(-1);
            defaultSettings.ExportDetail = ExportSettings.DetailLevel.Medium;
        }

        static private bool ReadDefaultSettings()
        {
            defaultSettings = new ExportSettings();
            InitializeDefaultSettings();
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryPath);
            // The stored int is unboxed straight into the enum. A missing value falls back to
            // Both.
            defaultSettings.ExportContent = (ExportSettings.ExportContentMode)registryKey.GetValue("ExportContent", (object)ExportSettings.ExportContentMode.Both);
            defaultSettings.ExportTextures = (ExportSettings.TextureExportMode)registryKey.GetValue("ExportTextures", (object)ExportSettings.TextureExportMode.Simplified);
            // SaveDefaultSettingsToRegistry stores this bool as the string "True" or "False",
            // which Convert.ToBoolean reads back. A missing value keeps the hard-coded true.
            object value = registryKey.GetValue("exportVegetation");
            if (value != null)
            {
                defaultSettings.SetExportVegetation(Convert.ToBoolean(value));
            }
            // The value is stored one-based, because SaveDefaultSettingsToRegistry adds 1. For
            // example, a stored 3 becomes 2, and a stored 0 gives -1, which is clamped to 0.
            int num = (int)registryKey.GetValue("CollapseMode", (object)ExportSettings.CollapseModeOption.Smallest) - 1;
            if (num < 0)
            {
                num = 0;
            }
            defaultSettings.CollapseMode = (ExportSettings.CollapseModeOption)num;
            // Only the MinimalSize parse is guarded here. If it fails, the threshold stays at 0.2,
            // while an exception from any other cast in this method reaches the caller.
            try
            {
                value = registryKey.GetValue("MinimalSize");
                if (value != null)
                {
                    defaultSettings.SetSmallObjectThreshold(Convert.ToSingle(value.ToString().Replace(",", "."), CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
            }
            // Reads ExportExcludeMEP, which is separate from the active set's SynchExcludeMEP.
            // Only a stored 1 counts as true, and a missing value defaults to 1.
            defaultSettings.SetExcludeMEP((int)registryKey.GetValue("ExportExcludeMEP", (object)1) == 1);
            value = registryKey.GetValue("IncludeLinkedFiles");
            if (value != null)
            {
                defaultSettings.SetIncludeLinkedFiles(Convert.ToBoolean(value));
            }
            // A missing value falls back to Medium. Unlike the active read, the stored number is
            // used directly as the enum value.
            defaultSettings.ExportDetail = (ExportSettings.DetailLevel)registryKey.GetValue("ExportDetail", (object)ExportSettings.DetailLevel.Medium);
            registryKey.Close();
            return true;
        }

        static internal bool SaveDefaultSettingsToRegistry()
        {
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RegistryPath, writable: true);
            // If the key is absent, the method returns true without writing anything.
            if (registryKey == null)
            {
                return true;
            }
            registryKey.SetValue("ExportContent", (int)defaultSettings.ExportContent);
            registryKey.SetValue("ExportTextures", (int)defaultSettings.ExportTextures);
            registryKey.SetValue("exportVegetation", defaultSettings.GetExportVegetation());
            // The +1 pairs with the -1 and the clamp in ReadDefaultSettings, so a round trip keeps
            // the same mode.
            registryKey.SetValue("CollapseMode", (int)defaultSettings.CollapseMode + 1);
            registryKey.SetValue("MinimalSize", defaultSettings.GetSmallObjectThreshold());
            registryKey.SetValue("ExportExcludeMEP", Convert.ToInt32(defaultSettings.GetExcludeMEP()));
            // Like exportVegetation, this bool is stored as "True" or "False" text for
            // Convert.ToBoolean to read back.
            registryKey.SetValue("IncludeLinkedFiles", defaultSettings.GetIncludeLinkedFiles());
            registryKey.SetValue("ExportDetail", (int)defaultSettings.ExportDetail);
            registryKey.Close();
            return true;
        }

        /// <summary>
        /// This and the following helpers each form their own call, because NoInlining stops the
        /// JIT from merging them into callers. Helpers that take object arguments cast them, so an
        /// argument of the wrong type throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool LoadActiveSettingsFromRegistry()
        {
            return ReadActiveSettings();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsInstanceNull()
        {
            return SharedInstance == null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ExportSettingsRegistry GetInstance()
        {
            return SharedInstance;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetExportDetail(object settings, ExportSettings.DetailLevel value)
        {
            ((ExportSettings)settings).ExportDetail = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetExcludeSmallObjects(object settings, bool value)
        {
            ((ExportSettings)settings).ExcludeSmallObjects = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRegistryValue(object key, object name, object defaultValue)
        {
            // RegistryKey.GetValue returns defaultValue when the name is not present in the key.
            return ((RegistryKey)key).GetValue((string)name, defaultValue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetTmMaterialExport(object settings, bool value)
        {
            ((ExportSettings)settings).SetUseTelriroMaterials(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBimInfoExport(object settings, bool value)
        {
            ((ExportSettings)settings).SetExportBimInfo(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetExcludeMep(object settings, bool value)
        {
            ((ExportSettings)settings).SetExcludeMEP(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCollapseLevel(object settings, int value)
        {
            ((ExportSettings)settings).SetSynchPort(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReplaceString(object text, object oldValue, object newValue)
        {
            // Both casts require strings; a null text argument throws on the Replace call.
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMinimalSize(object settings, float value)
        {
            ((ExportSettings)settings).SetSmallObjectThreshold(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object OpenRegistrySubKey(object key, object name, bool writable)
        {
            // Returns null when the subkey does not exist, and a writable key only when writable
            // is true.
            return ((RegistryKey)key).OpenSubKey((string)name, writable);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int BoolToInt(bool value)
        {
            // Maps true to 1 and false to 0, the same form the writers use for flag values.
            return Convert.ToInt32(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetRegistryValue(object key, object name, object value)
        {
            ((RegistryKey)key).SetValue((string)name, value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool GetUseFullUV(object settings)
        {
            return ((ExportSettings)settings).UseFullUV;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ExportSettings.CollapseModeOption GetCollapseMode(object settings)
        {
            return ((ExportSettings)settings).CollapseMode;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetExportContent(object settings, ExportSettings.ExportContentMode value)
        {
            ((ExportSettings)settings).ExportContent = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyDefaultExportSettings()
        {
            // Puts the hard-coded defaults back into the shared defaults object without touching
            // the registry. The change persists only if SaveDefaultSettingsToRegistry runs
            // afterwards.
            InitializeDefaultSettings();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetExportTextures(object settings, ExportSettings.TextureExportMode value)
        {
            ((ExportSettings)settings).ExportTextures = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetInvariantCulture()
        {
            // Returned as object; callers cast it back to CultureInfo, for example to parse
            // MinimalSize text as in the readers.
            return CultureInfo.InvariantCulture;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool GetIncludeLinkedFiles(object settings)
        {
            // Reads the flag that ReadDefaultSettings fills from IncludeLinkedFiles when the
            // object passed in is the defaults set.
            return ((ExportSettings)settings).GetIncludeLinkedFiles();
        }
    }

}
