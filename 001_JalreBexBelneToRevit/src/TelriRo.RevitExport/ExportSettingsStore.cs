/*
 * Keeps two static ExportSettings objects, one in revitSettings and one in exportSettings, and
 * persists selected fields of each under a single HKEY_CURRENT_USER registry key. LoadSettings
 * builds each object fresh, fills it with hard-coded defaults, then overwrites fields from
 * registry values. It must run before any getter, Apply*Defaults or Save* call touches the fields.
 * The Save methods write the same value names the loads read; revitSettings names carry a "Synch"
 * prefix, except UseFullUV and ExcludeSmallObjects. The object-typed helpers cast their arguments
 * to ExportSettings or RegistryKey before reading or writing.
 */
using System;
using System.Globalization;

namespace TelriRo.RevitExport
{
    internal class ExportSettingsStore
    {
        /// <summary>
        /// Null until LoadRevitSettings runs, and replaced by a new object on every load, so
        /// references taken earlier keep the old values.
        /// </summary>
        private static JalreBex.BelneTo.Revit.ExportSettings revitSettings;
        /// <summary>
        /// Null until LoadExportSettings runs; also replaced by a new object on every load.
        /// </summary>
        private static JalreBex.BelneTo.Revit.ExportSettings exportSettings;
        internal static ExportSettingsStore Instance;

        public ExportSettingsStore()
        {
        }

        /// <summary>
        /// Relative to HKEY_CURRENT_USER; both settings objects share this one key, so their value
        /// names must not collide.
        /// </summary>
        private static readonly string RegistryKeyPath = "Software\\Telriro\\RevitExporterv2";

        internal static bool IsInstanceNull()
        {
            return Instance == null;
        }

        internal static ExportSettingsStore GetInstance()
        {
            return Instance;
        }

        internal static JalreBex.BelneTo.Revit.ExportSettings GetRevitSettings()
        {
            return revitSettings;
        }

        internal static JalreBex.BelneTo.Revit.ExportSettings GetExportSettings()
        {
            return exportSettings;
        }

        /// <summary>
        /// The object-typed helpers cast their argument to ExportSettings or RegistryKey; passing
        /// any other type throws InvalidCastException.
        /// </summary>
        internal static void SetExcludeSmallObjects(object settings, bool value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).ExcludeSmallObjects = value;
        }

        /// <summary>
        /// Returns defaultValue when name is absent from the key, whereas GetRegistryValueOrNull
        /// returns null in that case.
        /// </summary>
        internal static object GetRegistryValue(object key, object name, object defaultValue)
        {
            return ((Microsoft.Win32.RegistryKey) key).GetValue((string) name, defaultValue);
        }

        internal static void SetMaterialSync(object settings, bool value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).SetUseTelriroMaterials(value);
        }

        internal static void SetObjectSync(object settings, bool value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).SetUseTelriroObjects(value);
        }

        internal static object GetInvariantCulture()
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }

        internal static void SetMinimalSize(object settings, float value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).SetSmallObjectThreshold(value);
        }

        internal static bool GetObjectSyncFlag(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).GetUseTelriroObjects();
        }

        internal static bool GetBimInfoFlag(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).GetExportBimInfo();
        }

        internal static void SetRegistryValue(object key, object name, object value)
        {
            ((Microsoft.Win32.RegistryKey) key).SetValue((string) name, value);
        }

        internal static bool GetExcludeSmallObjects(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).ExcludeSmallObjects;
        }

        internal static JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind GetCollapseMode(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).CollapseMode;
        }

        /// <summary>
        /// Maps true to 1 and false to 0, the encoding the load methods test with == 1.
        /// </summary>
        internal static int BoolToInt(bool value)
        {
            return System.Convert.ToInt32(value);
        }

        internal static void SetExportTextures(object settings, JalreBex.BelneTo.Revit.ExportSettings.TextureExportMode value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).ExportTextures = value;
        }

        internal static void SetExportVegetation(object settings, bool value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).SetExportVegetation(value);
        }

        internal static void SetCollapseMode(object settings, JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).CollapseMode = value;
        }

        internal static void SetExportContent(object settings, JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).ExportContent = value;
        }

        internal static void SetIncludeLinkedFiles(object settings, bool value)
        {
            ((JalreBex.BelneTo.Revit.ExportSettings) settings).SetIncludeLinkedFiles(value);
        }

        internal static object GetRegistryValueOrNull(object key, object name)
        {
            return ((Microsoft.Win32.RegistryKey) key).GetValue((string) name);
        }

        internal static JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel GetExportDetail(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).ExportDetail;
        }

        internal static bool GetIncludeLinkedFiles(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).GetIncludeLinkedFiles();
        }

        internal static float GetMinimalSize(object settings)
        {
            return ((JalreBex.BelneTo.Revit.ExportSettings) settings).GetSmallObjectThreshold();
        }

        internal static void CloseRegistryKey(object key)
        {
            ((Microsoft.Win32.RegistryKey) key).Close();
        }

        /// <summary>
        /// The two loads touch separate fields and each opens and closes the key itself, so their
        /// order does not change the result.
        /// </summary>
        internal static void LoadSettings()
        {
            LoadExportSettings();
            LoadRevitSettings();
        }

        /// <summary>
        /// Needs revitSettings assigned first. Content, textures, vegetation and linked files are
        /// never read from the registry for this object, so they always keep these values; port -1
        /// means no port, the same value a load stores for a missing or non-positive port.
        /// </summary>
        internal static void ApplyRevitDefaults()
        {
            revitSettings.ExportContent = JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.Model;
            revitSettings.ExportTextures = JalreBex.BelneTo.Revit.ExportSettings.TextureExportMode.Export;
            revitSettings.SetExportVegetation(true);
            revitSettings.SetSmallObjectThreshold(0.05f);
            revitSettings.SetIncludeLinkedFiles(true);
            revitSettings.ExportDetail = JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel.Low;
            revitSettings.ExcludeSmallObjects = false;
            revitSettings.SetUseTelriroMaterials(true);
            revitSettings.SetUseTelriroObjects(true);
            revitSettings.SetExportBimInfo(false);
            revitSettings.UseFullUV = false;
            revitSettings.CollapseMode = JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByElement;
            revitSettings.SetExcludeMEP(true);
            revitSettings.SetSynchPort(-1);
        }

        /// <summary>
        /// Needs exportSettings assigned first. Fields that LoadExportSettings does not read, such
        /// as ExcludeSmallObjects and the material, object and BIM flags, always keep these values.
        /// </summary>
        internal static void ApplyExportDefaults()
        {
            exportSettings.ExportContent = JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.Model;
            exportSettings.ExportTextures = JalreBex.BelneTo.Revit.ExportSettings.TextureExportMode.Standard;
            exportSettings.SetExportVegetation(true);
            exportSettings.SetSmallObjectThreshold(0.2f);
            exportSettings.ExcludeSmallObjects = true;
            exportSettings.SetIncludeLinkedFiles(true);
            exportSettings.ExportDetail = JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel.Medium;
            exportSettings.SetUseTelriroMaterials(true);
            exportSettings.SetUseTelriroObjects(true);
            exportSettings.SetExportBimInfo(false);
            exportSettings.UseFullUV = false;
            exportSettings.CollapseMode = JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByMaterial;
            exportSettings.SetExcludeMEP(true);
            exportSettings.SetSynchPort(-1);
        }

        private static bool LoadExportSettings()
        {
            exportSettings = new JalreBex.BelneTo.Revit.ExportSettings();
            ApplyExportDefaults();

            // CreateSubKey opens the key or creates it if absent, so on a first run every GetValue
            // below falls back to its default, and later Save calls find the key.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryKeyPath);

            // Overwrites the ExportContent default applied above in every case; a missing value
            // yields the enum member whose value is 0.
            int exportContent = (int) key.GetValue("ExportContent", 0);
            exportSettings.ExportContent = (JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind) exportContent;
            exportSettings.ExportTextures = (JalreBex.BelneTo.Revit.ExportSettings.TextureExportMode) key.GetValue("ExportTextures",
                JalreBex.BelneTo.Revit.ExportSettings.TextureExportMode.Standard);

            // A negative stored value is clamped to 0, so -3 becomes 0, while zero or positive
            // values are used as stored.
            int collapseMode = (int) key.GetValue("CollapseMode",
                JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByMaterial);
            if (collapseMode < 0)
            {
                collapseMode = 0;
            }

            exportSettings.CollapseMode = (JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind) collapseMode;
            exportSettings.ExportDetail = (JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel) key.GetValue("ExportDetail",
                JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel.Medium);
            // Only a stored 1 excludes MEP; 0 or any other number turns it off, and a missing
            // value counts as 1.
            exportSettings.SetExcludeMEP((int) key.GetValue("ExportExcludeMEP", 1) == 1);

            // Saved as bools, which the registry holds as the text True or False, and
            // Convert.ToBoolean parses them back; a missing value leaves the default true in
            // place.
            object value = key.GetValue("IncludeLinkedFiles");
            if (value != null)
            {
                exportSettings.SetIncludeLinkedFiles(System.Convert.ToBoolean(value));
            }

            value = key.GetValue("exportVegetation");
            if (value != null)
            {
                exportSettings.SetExportVegetation(System.Convert.ToBoolean(value));
            }

            // MinimalSize is saved as text in the current culture, so it may hold a decimal comma;
            // the replace lets the invariant parse read "0,2" as 0.2. A failed parse is swallowed
            // and keeps the 0.2 default.
            try
            {
                value = key.GetValue("MinimalSize");
                if (value != null)
                {
                    exportSettings.SetSmallObjectThreshold(System.Convert.ToSingle(value.ToString().Replace(",", "."),
                        System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
            }

            // Returns true whether or not any value was found.
            key.Close();
            return true;
        }

        private static bool LoadRevitSettings()
        {
            revitSettings = new JalreBex.BelneTo.Revit.ExportSettings();
            ApplyRevitDefaults();

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
            // An exception from any read skips the remaining reads, leaving those fields at their
            // defaults; it is logged and the key is still closed below.
            try
            {
                // Only two detail levels come back from the registry: a stored 0 loads as Low and
                // every nonzero value as High.
                if ((int) key.GetValue("SynchDetail", JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel.Medium) != 0)
                {
                    revitSettings.ExportDetail = JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel.High;
                }
                else
                {
                    revitSettings.ExportDetail = JalreBex.BelneTo.Revit.ExportSettings.ExportDetailLevel.Low;
                }

                revitSettings.ExcludeSmallObjects = (int) key.GetValue("ExcludeSmallObjects", 0) == 1;
                revitSettings.SetUseTelriroMaterials((int) key.GetValue("SynchTMMaterial", 1) == 1);
                revitSettings.SetUseTelriroObjects((int) key.GetValue("SynchTMObject", 1) == 1);
                revitSettings.SetExportBimInfo((int) key.GetValue("SynchBimInfo", 0) == 1);
                revitSettings.UseFullUV = (int) key.GetValue("UseFullUV", 0) == 1;
                // A missing value gives None, not the ByElement default applied above.
                revitSettings.CollapseMode =
                    (JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind) key.GetValue("SynchCollapseMode",
                        JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.None);
                revitSettings.SetExcludeMEP((int) key.GetValue("SynchExcludeMEP", 1) == 1);

                int port;
                // The "" default makes a missing value fail the parse and leave port at 0; any
                // result of 0 or below, such as the -1 saved for no port, becomes -1, while 5000
                // is kept as 5000.
                int.TryParse(key.GetValue("SynchPort", "").ToString(), out port);
                if (port > 0)
                {
                    revitSettings.SetSynchPort(port);
                }
                else
                {
                    revitSettings.SetSynchPort(-1);
                }

                // Same comma-to-dot handling as MinimalSize, but a parse failure here reaches the
                // outer handler and is logged.
                object minimalSize = key.GetValue("SynchMinimalSize");
                if (minimalSize != null)
                {
                    revitSettings.SetSmallObjectThreshold(System.Convert.ToSingle(minimalSize.ToString().Replace(",", "."),
                        System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("LoadSettings", ex);
            }

            key.Close();
            return true;
        }

        /// <summary>
        /// Writes only the ten values LoadRevitSettings reads. If the key does not exist, nothing
        /// is written and true is still returned. revitSettings must already be loaded, or the
        /// first property access throws NullReferenceException.
        /// </summary>
        internal static bool SaveRevitSettings()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true);
            if (key == null)
            {
                return true;
            }

            // Stores the numeric detail level, but a later load maps it back to only High or Low.
            key.SetValue("SynchDetail", (int) revitSettings.ExportDetail);
            key.SetValue("SynchTMMaterial", System.Convert.ToInt32(revitSettings.GetUseTelriroMaterials()));
            key.SetValue("SynchTMObject", System.Convert.ToInt32(revitSettings.GetUseTelriroObjects()));
            key.SetValue("SynchBimInfo", System.Convert.ToInt32(revitSettings.GetExportBimInfo()));
            key.SetValue("UseFullUV", System.Convert.ToInt32(revitSettings.UseFullUV));
            key.SetValue("ExcludeSmallObjects", System.Convert.ToInt32(revitSettings.ExcludeSmallObjects));
            key.SetValue("SynchCollapseMode", (int) revitSettings.CollapseMode);
            key.SetValue("SynchExcludeMEP", BoolToInt(revitSettings.GetExcludeMEP()));
            // Int values are stored as DWORDs, which the (int) casts on load unbox directly.
            key.SetValue("SynchPort", revitSettings.GetSynchPort());
            // A float is stored as its ToString text in the current culture, which is why both
            // loads swap commas for dots before parsing.
            key.SetValue("SynchMinimalSize", revitSettings.GetSmallObjectThreshold());
            key.Close();
            return true;
        }

        /// <summary>
        /// Writes the eight values LoadExportSettings reads. Like SaveRevitSettings, it writes
        /// nothing but still returns true when the key is missing, and needs exportSettings loaded
        /// first.
        /// </summary>
        internal static bool SaveExportSettings()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true);
            if (key == null)
            {
                return true;
            }

            key.SetValue("ExportContent", (int) exportSettings.ExportContent);
            key.SetValue("ExportTextures", (int) exportSettings.ExportTextures);
            key.SetValue("ExportDetail", (int) exportSettings.ExportDetail);
            // Bools are stored as the text True or False, which the load reads back with
            // Convert.ToBoolean.
            key.SetValue("exportVegetation", exportSettings.GetExportVegetation());
            key.SetValue("CollapseMode", (int) exportSettings.CollapseMode);
            key.SetValue("IncludeLinkedFiles", exportSettings.GetIncludeLinkedFiles());
            key.SetValue("MinimalSize", exportSettings.GetSmallObjectThreshold());
            // Stored as 1 or 0 through BoolToInt, so the load's == 1 check restores the same flag.
            key.SetValue("ExportExcludeMEP", BoolToInt(exportSettings.GetExcludeMEP()));
            key.Close();
            return true;
        }
    }
}
