/*
 * Gathers material texture data, element filters, parameter text and asset dumps for exporting
 * Revit content. ScanAutodeskLibraries reads the registry into a static list of library folders,
 * and ResolveTexturePath searches that list, so the scan must run before texture names that are
 * relative to a library can be found. ExtractTextureInfo walks a material asset and its connected
 * assets, through FindBitmapAsset and FindTexturePath, to pick an image path, real-world scale,
 * offset and tint, then resolves the image and can copy it into a target folder.
 * AddExcludedCategories fills a static category set that ShouldSkipElement checks for each
 * element, along with the vegetation and size settings. The other helpers turn transforms into
 * matrices, pull file names from paths without throwing, format parameter values as text, and dump
 * asset properties for inspection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace Bridge
{
    /// <summary>
    /// Nearly all members are static and share the static fields below, so results depend on which
    /// scans and setup calls ran last. VisitAssetProperties and VisitProperty are the only instance
    /// methods.
    /// </summary>
    internal class RevitMaterialExporter
    {
        /// <summary>
        /// Library root folders found by ScanRegistryKey, with no duplicates. ResolveTexturePath
        /// tries each one in list order.
        /// </summary>
        private static ICollection<string> libraryPaths = new List<string>();

        /// <summary>
        /// Maps a thumbnail file name, with dots replaced by underscores (for example "oak_png"),
        /// to a texture path. ExtractTextureInfo and FindTexturePath read it when they see a
        /// "thumbnail" property.
        /// </summary>
        private static Dictionary<string, string> textureNames = new Dictionary<string, string>();

        /// <summary>
        /// Per-key texture width, under the same keys as textureNames, used to rescale scaleX when
        /// a thumbnail match is found.
        /// </summary>
        private static Dictionary<string, float> textureWidths = new Dictionary<string, float>();

        /// <summary>
        /// Per-key texture height, under the same keys as textureNames, used to rescale scaleY when
        /// a thumbnail match is found.
        /// </summary>
        private static Dictionary<string, float> textureHeights = new Dictionary<string, float>();

        /// <summary>
        /// Category ids stored as plain integers so ShouldSkipElement can compare them with
        /// Category.Id.IntegerValue. AddExcludedCategories rebuilds the set.
        /// </summary>
        private static HashSet<int> excludedCategoryIds = new HashSet<int>();

        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE in the 32-bit registry view and goes through its
        /// direct subkeys. For each subkey that has a "LibraryPaths" string value, the folder
        /// containing that path is added to libraryPaths. A missing key is not an error; the method
        /// then adds nothing.
        /// </summary>
        private static void ScanRegistryKey(string keyPath)
        {
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (baseKey == null)
            {
                return;
            }
            RegistryKey registryKey = baseKey.OpenSubKey(keyPath);
            if (registryKey != null)
            {
                string[] subKeyNames = registryKey.GetSubKeyNames();
                // SubKeyCount and subKeyNames come from the same open key, so the index stays
                // inside the array as long as nothing changes the key between the two reads.
                for (int i = 0; i < registryKey.SubKeyCount; i++)
                {
                    RegistryKey subKey = registryKey.OpenSubKey(subKeyNames[i]);
                    string text = (string)subKey.GetValue("LibraryPaths");
                    if (text != null)
                    {
                        // Only the parent part of the stored path is kept. "C:\Lib\Assets\" gives
                        // "C:\Lib\Assets", while "C:\Lib\Assets" without a trailing separator
                        // gives "C:\Lib".
                        string directoryName = Path.GetDirectoryName(text);
                        // Several registry entries can point into the same folder. This check
                        // keeps each root only once, so ResolveTexturePath does not probe the same
                        // files twice.
                        if (!libraryPaths.Contains(directoryName))
                        {
                            libraryPaths.Add(directoryName);
                        }
                    }
                    subKey.Close();
                }
                registryKey.Close();
            }
            baseKey.Close();
        }

        /// <summary>
        /// Replaces the list before scanning, so calling this again rebuilds the library roots
        /// instead of adding to the old ones. Each key is scanned in the order written, and that
        /// order sets the search order in ResolveTexturePath.
        /// </summary>
        internal static void ScanAutodeskLibraries()
        {
            libraryPaths = new List<string>();
            ScanRegistryKey("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKAssetLibrary");
            ScanRegistryKey("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibrary");
            ScanRegistryKey("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew");
            ScanRegistryKey("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew\\1");
            ScanRegistryKey("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew\\2");
            ScanRegistryKey("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew\\3");
        }

        /// <summary>
        /// Returns the first existing file among these candidates: the path as given, then for each
        /// library root in turn the root itself, then "2\Mats", "1\Mats" and "3\Mats" under it.
        /// Returns an empty string when none exists, and callers treat that as "not found".
        /// </summary>
        internal static string ResolveTexturePath(string path)
        {
            // Turns every slash into '/' and then into the platform separator, so a mixed value
            // such as "Mats/wood\oak.jpg" ends up with a single kind of separator before
            // File.Exists runs.
            path = path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
            try
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }
            catch (Exception)
            {
            }
            // Each probe sits in its own try block, so a malformed combined path only skips that
            // one candidate and the search goes on with the next one.
            foreach (string libraryPath in libraryPaths)
            {
                try
                {
                    string candidate = libraryPath + "\\" + path;
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    string candidate = libraryPath + "\\2\\Mats\\" + path;
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    string candidate = libraryPath + "\\1\\Mats\\" + path;
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    string candidate = libraryPath + "\\3\\Mats\\" + path;
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (Exception)
                {
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Depth-first search, starting at one property, for the first nested asset that
        /// IsTextureAsset accepts. It goes down into nested assets first and then into connected
        /// properties, and returns null if no texture is found.
        /// </summary>
        private static Asset FindBitmapAsset(AssetProperty property)
        {
            if (property.Type == AssetPropertyType.Asset)
            {
                try
                {
                    Asset asset = property as Asset;
                    if (IsTextureAsset(asset))
                    {
                        return asset;
                    }
                    for (int i = 0; i < asset.Size; i++)
                    {
                        Asset found = FindBitmapAsset(asset[i]);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // A property whose name contains "bump", "pattern" or "_map" (in any case) stops the
            // search down its connected properties, so images used only for those channels are not
            // taken as the visible texture. The name "generic_diffuse" is exempt.
            if (property.Name.IndexOf("bump", StringComparison.OrdinalIgnoreCase) >= 0 || property.Name.IndexOf("pattern", StringComparison.OrdinalIgnoreCase) >= 0 || property.Name.IndexOf("_map", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (property.Name != "generic_diffuse")
                {
                    return null;
                }
            }
            // Connected properties are searched in index order, and the first texture found below
            // any of them is returned.
            for (int j = 0; j < property.NumberOfConnectedProperties; j++)
            {
                Asset found = FindBitmapAsset(property.GetConnectedProperty(j));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// An asset counts as a texture if any of its properties named "assettype" has the value
        /// "texture". Failing that, having a "unifiedbitmap_Bitmap" property is enough.
        /// </summary>
        private static bool IsTextureAsset(Asset asset)
        {
            int index = 0;
            AssetProperty assetProperty = FindPropertyFrom(asset, "assettype", ref index);
            while (assetProperty != null)
            {
                if ((assetProperty as AssetPropertyString).Value == "texture")
                {
                    return true;
                }
                // FindPropertyFrom leaves index on the match it just returned. Moving one step
                // past it lets the next call find a later property with the same name instead of
                // the same one again.
                index++;
                assetProperty = FindPropertyFrom(asset, "assettype", ref index);
            }
            return FindPropertyByName(asset, "unifiedbitmap_Bitmap") != null;
        }

        private static AssetProperty FindPropertyByName(Asset asset, string name)
        {
            for (int i = 0; i < asset.Size; i++)
            {
                AssetProperty assetProperty = asset[i];
                if (assetProperty.Name == name)
                {
                    return assetProperty;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan that starts at index. On a match it writes the match's position back into
        /// index. On a miss it returns null and leaves index as it was.
        /// </summary>
        private static AssetProperty FindPropertyFrom(Asset asset, string name, ref int index)
        {
            for (int i = index; i < asset.Size; i++)
            {
                AssetProperty assetProperty = asset[i];
                if (assetProperty.Name == name)
                {
                    index = i;
                    return assetProperty;
                }
            }
            return null;
        }

        /// <summary>
        /// Works out the image file for a material asset, along with the UV scale, the UV offset
        /// and a diffuse tint. The tint is changed only when a coloured diffuse is found. Sources
        /// are applied in order, and later ones override earlier ones: first the bitmap and scale
        /// properties at the top level, then each property in turn, including textures reached
        /// through connected assets. Returns the resolved path, or the copy's path when
        /// targetFolder is given. Returns an empty string when nothing is found, nothing can be
        /// resolved, or any step throws.
        /// </summary>
        internal static string ExtractTextureInfo(Asset asset, string targetFolder, ref DalnoRo.Framework.MathLib.Color3 tint, out float scaleX, out float scaleY, out float offsetX, out float offsetY)
        {
            string text = string.Empty;
            string result = string.Empty;
            // Neutral defaults (scale 1, offset 0) are set first. The out values therefore keep
            // their last assigned values even when the method returns early or catches an
            // exception.
            scaleX = 1f;
            scaleY = 1f;
            offsetX = 0f;
            offsetY = 0f;
            try
            {
                // The bitmap value can hold several entries separated by '|'. Only the part before
                // the first '|' is used as the file name.
                AssetPropertyString bitmapProperty = asset["unifiedbitmap_Bitmap"] as AssetPropertyString;
                if (bitmapProperty != null)
                {
                    string[] array = bitmapProperty.Value.Split(new char[]
                    {
                        '|'
                    });
                    if (array != null && array.Length != 0)
                    {
                        text = array[0];
                    }
                    else
                    {
                        text = bitmapProperty.Value;
                    }
                }
                // The "texture_" property is preferred, and "unifiedbitmap_" is the fallback name
                // for the same setting.
                AssetPropertyDistance assetPropertyDistance = asset["texture_RealWorldScaleX"] as AssetPropertyDistance;
                if (assetPropertyDistance == null)
                {
                    assetPropertyDistance = asset["unifiedbitmap_RealWorldScaleX"] as AssetPropertyDistance;
                }
                if (assetPropertyDistance != null)
                {
                    // The size is converted to Revit's internal length unit, feet, and inverted to
                    // get repeats per foot. A real-world width of 2 ft, or 24 in, gives scaleX =
                    // 0.5.
                    scaleX = (float)(1.0 / UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value, assetPropertyDistance.DisplayUnitType));
                }
                assetPropertyDistance = asset["texture_RealWorldScaleY"] as AssetPropertyDistance;
                if (assetPropertyDistance == null)
                {
                    assetPropertyDistance = asset["unifiedbitmap_RealWorldScaleY"] as AssetPropertyDistance;
                }
                if (assetPropertyDistance != null)
                {
                    scaleY = (float)(1.0 / UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value, assetPropertyDistance.DisplayUnitType));
                }
                // Properties are handled in index order. Each one may replace the texture, scale
                // and offset found so far, so the last match wins, unless an image-name string
                // ends the loop early.
                for (int i = 0; i < asset.Size; i++)
                {
                    AssetProperty assetProperty = asset[i];
                    // Each connected asset is narrowed to its nested bitmap asset when it has one.
                    // FindTexturePath then reads the file name and mapping from it. Results
                    // replace the current ones only when a file name was found, so a scale without
                    // an image does not overwrite anything.
                    IList<AssetProperty> connectedProperties = assetProperty.GetAllConnectedProperties();
                    if (connectedProperties != null && connectedProperties.Count > 0)
                    {
                        foreach (AssetProperty connectedProperty in connectedProperties)
                        {
                            Asset connectedAsset = connectedProperty as Asset;
                            if (connectedAsset == null)
                            {
                                continue;
                            }
                            Asset bitmapAsset = FindBitmapAsset(connectedAsset);
                            if (bitmapAsset != null)
                            {
                                connectedAsset = bitmapAsset;
                            }
                            float foundScaleX = 1f;
                            float foundScaleY = 1f;
                            float foundOffsetX = 0f;
                            float foundOffsetY = 0f;
                            string texturePath = FindTexturePath(connectedAsset, ref foundScaleX, ref foundScaleY, ref foundOffsetX, ref foundOffsetY);
                            if (texturePath != string.Empty)
                            {
                                text = texturePath;
                                scaleX = foundScaleX;
                                scaleY = foundScaleY;
                                offsetX = foundOffsetX;
                                offsetY = foundOffsetY;
                            }
                        }
                    }
                    if (assetProperty is AssetPropertyDoubleArray4d)
                    {
                        AssetPropertyDoubleArray4d colorProperty = assetProperty as AssetPropertyDoubleArray4d;
                        if (colorProperty.Name == "generic_diffuse")
                        {
                            IList<double> values = colorProperty.GetValueAsDoubles();
                            DalnoRo.Framework.MathLib.Color4 color = new DalnoRo.Framework.MathLib.Color4((float)values[3], (float)values[0], (float)values[1], (float)values[2]);
                            // Pure white and pure black diffuse colours are treated as "no tint",
                            // and the caller's tint is left as it was. Any other colour copies its
                            // red, green and blue channels into tint.
                            if (!(color.Red == 1f && color.Green == 1f && color.Blue == 1f) && !(color.Red == 0f && color.Green == 0f && color.Blue == 0f))
                            {
                                tint.Red = color.Red;
                                tint.Green = color.Green;
                                tint.Blue = color.Blue;
                            }
                        }
                    }
                    else if (assetProperty is AssetPropertyString)
                    {
                        AssetPropertyString assetPropertyString = assetProperty as AssetPropertyString;
                        if (assetPropertyString.Value == string.Empty)
                        {
                            continue;
                        }
                        // A thumbnail path is reduced to its file name after the last '/' or '\'.
                        // That name is used as a key into the static texture tables. Thumbnails
                        // that have no separator, or no entry in the tables, are skipped.
                        if (assetPropertyString.Name == "thumbnail")
                        {
                            int index = assetPropertyString.Value.LastIndexOf("/");
                            if (index == -1)
                            {
                                index = assetPropertyString.Value.LastIndexOf("\\");
                            }
                            if (index == -1)
                            {
                                continue;
                            }
                            index++;
                            // For example, "Mats/Wood/oak.png" gives the key "oak_png".
                            string key = assetPropertyString.Value.Substring(index, assetPropertyString.Value.Length - index);
                            key = key.Replace(".", "_");
                            if (!textureNames.ContainsKey(key))
                            {
                                continue;
                            }
                            text = textureNames[key];
                            if (textureWidths.ContainsKey(key))
                            {
                                float width = textureWidths[key];
                                // A width of 39.37008 becomes 10 after the division, and then 10 ×
                                // 0.1 / 0.30487806 ≈ 3.28. So a scaleX of 1 becomes about 0.305.
                                width /= 3.937008f;
                                scaleX = scaleX / (width * 0.1f / 0.30487806f);
                            }
                            if (textureHeights.ContainsKey(key))
                            {
                                float height = textureHeights[key];
                                height /= 3.937008f;
                                scaleY = scaleY / (height * 0.1f / 0.30487806f);
                            }
                        }
                        else
                        {
                            // This substring check is case-sensitive, unlike the one in
                            // FindBitmapAsset. A value such as "Bump.jpg" is therefore not
                            // filtered out here.
                            if (assetPropertyString.Value.IndexOf("bump") != -1 || assetPropertyString.Value.IndexOf("_map") != -1 || assetPropertyString.Value.IndexOf("_pattern") != -1)
                            {
                                continue;
                            }
                            string fileName = assetPropertyString.Value;
                            // The first string ending in a known image extension (any case) is
                            // taken, and the loop over properties ends. Properties after it,
                            // including any tint or connected textures, are not looked at.
                            if (fileName.EndsWith(".jpg", true, null) || fileName.EndsWith(".png", true, null) || fileName.EndsWith(".bmp", true, null) || fileName.EndsWith(".tga", true, null) || fileName.EndsWith(".dds", true, null))
                            {
                                text = fileName;
                                break;
                            }
                        }
                    }
                    else if (assetProperty is AssetPropertyReference)
                    {
                        // References go through the same steps as connected properties above. Each
                        // referenced asset is narrowed to a bitmap when possible, and its path and
                        // mapping replace the current ones only when a file name is found.
                        AssetPropertyReference assetPropertyReference = assetProperty as AssetPropertyReference;
                        IList<AssetProperty> referencedProperties = assetPropertyReference.GetAllConnectedProperties();
                        if (referencedProperties != null && referencedProperties.Count > 0)
                        {
                            foreach (AssetProperty referencedProperty in referencedProperties)
                            {
                                Asset referencedAsset = referencedProperty as Asset;
                                if (referencedAsset == null)
                                {
                                    continue;
                                }
                                Asset bitmapAsset = FindBitmapAsset(referencedAsset);
                                if (bitmapAsset != null)
                                {
                                    referencedAsset = bitmapAsset;
                                }
                                float foundScaleX = 1f;
                                float foundScaleY = 1f;
                                float foundOffsetX = 0f;
                                float foundOffsetY = 0f;
                                string texturePath = FindTexturePath(referencedAsset, ref foundScaleX, ref foundScaleY, ref foundOffsetX, ref foundOffsetY);
                                if (texturePath != string.Empty)
                                {
                                    text = texturePath;
                                    scaleX = foundScaleX;
                                    scaleY = foundScaleY;
                                    offsetX = foundOffsetX;
                                    offsetY = foundOffsetY;
                                }
                            }
                        }
                    }
                }
                // If the chosen name cannot be found on disk or under any library root, the whole
                // result is empty. The scale, offset and tint values have still been updated.
                if (text != string.Empty)
                {
                    string resolvedPath = ResolveTexturePath(text);
                    if (resolvedPath == string.Empty)
                    {
                        return string.Empty;
                    }
                    // With no target folder, the resolved source path is returned as it is and no
                    // file is copied.
                    if (string.IsNullOrEmpty(targetFolder))
                    {
                        result = resolvedPath;
                    }
                    else
                    {
                        result = Path.Combine(targetFolder, Path.GetFileName(resolvedPath));
                        if (File.Exists(result))
                        {
                            // Resets the attributes of an existing destination file, for example
                            // clearing read-only, so the overwriting File.Copy below can replace
                            // it.
                            FileInfo fileInfo = new FileInfo(result);
                            fileInfo.Attributes = FileAttributes.Normal;
                        }
                        // Copying is skipped when the source path and destination path are the
                        // same string, because File.Copy would then copy a file onto itself.
                        if (resolvedPath.CompareTo(result) != 0)
                        {
                            File.Copy(resolvedPath, result, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a failed copy, gives an empty result so the caller can
                // treat the material as untextured.
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Reads one asset's properties in order for an image name and its mapping. The caller's
        /// scale and offset values are updated in place. Unlike ExtractTextureInfo, this scan does
        /// not stop at the first image, so the last matching string wins. Returns an empty string
        /// when no image name was found.
        /// </summary>
        private static string FindTexturePath(Asset asset, ref float scaleX, ref float scaleY, ref float offsetX, ref float offsetY)
        {
            string text = string.Empty;
            for (int i = 0; i < asset.Size; i++)
            {
                AssetProperty assetProperty = asset[i];
                if (assetProperty.Type == AssetPropertyType.String)
                {
                    AssetPropertyString assetPropertyString = assetProperty as AssetPropertyString;
                    if (assetPropertyString == null || assetPropertyString.Value == string.Empty)
                    {
                        continue;
                    }
                    if (assetPropertyString.Name == "thumbnail")
                    {
                        int index = assetPropertyString.Value.LastIndexOf("/");
                        if (index == -1)
                        {
                            index = assetPropertyString.Value.LastIndexOf("\\");
                        }
                        if (index == -1)
                        {
                            continue;
                        }
                        index++;
                        string key = assetPropertyString.Value.Substring(index, assetPropertyString.Value.Length - index);
                        key = key.Replace(".", "_");
                        if (!textureNames.ContainsKey(key))
                        {
                            continue;
                        }
                        text = textureNames[key];
                        if (textureWidths.ContainsKey(key))
                        {
                            float width = textureWidths[key];
                            width /= 3.937008f;
                            scaleX = scaleX / (width * 0.1f / 0.30487806f);
                        }
                        if (textureHeights.ContainsKey(key))
                        {
                            float height = textureHeights[key];
                            height /= 3.937008f;
                            scaleY = scaleY / (height * 0.1f / 0.30487806f);
                        }
                    }
                    else
                    {
                        if (assetPropertyString.Value.IndexOf("bump") != -1 || assetPropertyString.Value.IndexOf("_map") != -1 || assetPropertyString.Value.IndexOf("_pattern") != -1)
                        {
                            continue;
                        }
                        // The value is split on '|' and only the first entry is checked against
                        // the image extensions. Values that are not images leave text unchanged.
                        string[] array = assetPropertyString.Value.Split(new char[]
                        {
                            '|'
                        });
                        if (array == null || array.Length == 0)
                        {
                            continue;
                        }
                        string fileName = array[0];
                        if (fileName.EndsWith(".jpg", true, null) || fileName.EndsWith(".png", true, null) || fileName.EndsWith(".bmp", true, null) || fileName.EndsWith(".tga", true, null) || fileName.EndsWith(".dds", true, null))
                        {
                            text = fileName;
                        }
                    }
                }
                else if (assetProperty is AssetPropertyDistance)
                {
                    AssetPropertyDistance assetPropertyDistance = assetProperty as AssetPropertyDistance;
                    string name = assetPropertyDistance.Name;
                    // Any name containing "scalex" (in any case) is claimed by this branch. Only
                    // the two exact names set scaleX, and other such names are ignored without
                    // falling through to the offset checks.
                    if (name.ToLower().IndexOf("scalex") != -1)
                    {
                        if (name == "texture_RealWorldScaleX" || name == "unifiedbitmap_RealWorldScaleX")
                        {
                            scaleX = (float)(1.0 / UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value, assetPropertyDistance.DisplayUnitType));
                        }
                    }
                    else if (name == "texture_RealWorldOffsetX")
                    {
                        // Offsets are converted to internal feet but not inverted, unlike scales.
                        // For example, 6 in gives offsetX = 0.5.
                        offsetX = (float)UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value, assetPropertyDistance.DisplayUnitType);
                    }
                    else if (name.ToLower().IndexOf("scaley") != -1)
                    {
                        if (name == "texture_RealWorldScaleY" || name == "unifiedbitmap_RealWorldScaleY")
                        {
                            scaleY = (float)(1.0 / UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value, assetPropertyDistance.DisplayUnitType));
                        }
                    }
                    else if (name == "texture_RealWorldOffsetY")
                    {
                        offsetY = (float)UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value, assetPropertyDistance.DisplayUnitType);
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// True when a document is open and, if requireThreeDView is set, its active view is a 3D
        /// view. Passing false skips the view check entirely, so any open document is enough.
        /// </summary>
        internal static bool CanExportActiveView(UIApplication application, CategorySet categories, bool requireThreeDView = true)
        {
            if (application == null || application.ActiveUIDocument == null || application.ActiveUIDocument.Document == null)
            {
                return false;
            }
            if (!requireThreeDView)
            {
                return true;
            }
            View activeView = application.ActiveUIDocument.Document.ActiveView;
            if (activeView == null)
            {
                return false;
            }
            return ViewType.ThreeD == activeView.ViewType;
        }

        /// <summary>
        /// Rebuilds excludedCategoryIds from scratch, so each call replaces the result of the
        /// previous one. excludeSystems adds a longer list of ids. The last group is always added.
        /// </summary>
        internal static void AddExcludedCategories(View view, bool excludeSystems)
        {
            excludedCategoryIds.Clear();
            if (excludeSystems)
            {
                excludedCategoryIds.Add(-2008050);
                excludedCategoryIds.Add(-2008055);
                excludedCategoryIds.Add(-2008049);
                excludedCategoryIds.Add(-2008122);
                excludedCategoryIds.Add(-2008161);
                excludedCategoryIds.Add(-2008044);
                excludedCategoryIds.Add(-2008043);
                excludedCategoryIds.Add(-2008101);
                excludedCategoryIds.Add(-2008039);
                excludedCategoryIds.Add(-2008126);
                excludedCategoryIds.Add(-2008150);
                excludedCategoryIds.Add(-2008130);
                excludedCategoryIds.Add(-2008128);
                excludedCategoryIds.Add(-2008149);
                excludedCategoryIds.Add(-2008132);
                excludedCategoryIds.Add(-2008037);
                excludedCategoryIds.Add(-2001060);
                excludedCategoryIds.Add(-2005003);
                excludedCategoryIds.Add(-2001040);
                excludedCategoryIds.Add(-2008020);
                excludedCategoryIds.Add(-2008107);
                excludedCategoryIds.Add(-2008013);
                excludedCategoryIds.Add(-2008016);
                excludedCategoryIds.Add(-2008010);
                excludedCategoryIds.Add(-2008123);
                excludedCategoryIds.Add(-2008124);
                excludedCategoryIds.Add(-2008160);
                excludedCategoryIds.Add(-2008015);
                excludedCategoryIds.Add(-2008000);
                excludedCategoryIds.Add(-2001140);
                excludedCategoryIds.Add(-2003600);
                excludedCategoryIds.Add(-2008099);
                excludedCategoryIds.Add(-2008081);
                excludedCategoryIds.Add(-2008083);
                excludedCategoryIds.Add(-2008085);
                excludedCategoryIds.Add(-2008077);
                excludedCategoryIds.Add(-2008075);
                excludedCategoryIds.Add(-2001160);
                excludedCategoryIds.Add(-2001120);
                excludedCategoryIds.Add(-2001121);
            }
            // These ids are excluded whatever the value of excludeSystems.
            excludedCategoryIds.Add(-2005001);
            excludedCategoryIds.Add(-2000301);
            excludedCategoryIds.Add(-2000240);
            excludedCategoryIds.Add(-2009610);
            excludedCategoryIds.Add(-2009611);
            excludedCategoryIds.Add(-2009612);
        }

        /// <summary>
        /// Returns true for elements the export should leave out. An element is left out if it is
        /// null, if its category is in excludedCategoryIds, if it is planting while vegetation
        /// export is off, or, when small-object exclusion is on, if its bounding box in the view is
        /// smaller than the threshold.
        /// </summary>
        internal static bool ShouldSkipElement(Document document, Element element, View view, JalreBex.BelneTo.Revit.ExportSettings settings)
        {
            if (element == null)
            {
                return true;
            }
            // Elements without a category skip both category tests and go straight to the size
            // test.
            if (element.Category != null)
            {
                if (excludedCategoryIds != null && excludedCategoryIds.Contains(element.Category.Id.IntegerValue))
                {
                    return true;
                }
                if (!settings.GetExportVegetation() && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Planting)
                {
                    return true;
                }
            }
            // When small objects are not excluded, every element that got this far is kept, and no
            // bounding box is computed.
            if (!settings.ExcludeSmallObjects)
            {
                return false;
            }
            BoundingBoxXYZ boundingBox = element.get_BoundingBox(view);
            // Elements with no bounding box in this view cannot be measured, so they are kept.
            if (boundingBox == null)
            {
                return false;
            }
            XYZ size = boundingBox.Max - boundingBox.Min;
            // Compares the squared box diagonal with the squared scaled threshold, so no square
            // root is needed. With a threshold of 0.5, the limit is (0.5 × 3.28)² ≈ 2.69. A 1×1×1
            // box (3) is kept, while a 0.9-sided box (2.43) is skipped.
            return size.X * size.X + size.Y * size.Y + size.Z * size.Z < settings.GetSmallObjectThreshold() * 3.28 * settings.GetSmallObjectThreshold() * 3.28;
        }

        /// <summary>
        /// Builds a matrix from a Revit transform. The three basis vectors go into columns 0 to 2
        /// with w = 0, and the origin goes into column 3 with w = 1, so points pick up the
        /// translation and directions do not. Doubles are narrowed to float.
        /// </summary>
        internal static DalnoRo.Framework.MathLib.Matrix ToMatrix(Transform transform)
        {
            DalnoRo.Framework.MathLib.Matrix result = default(DalnoRo.Framework.MathLib.Matrix);
            result.set_Columns(0, new DalnoRo.Framework.MathLib.Vector4((float)transform.BasisX.X, (float)transform.BasisX.Y, (float)transform.BasisX.Z, 0f));
            result.set_Columns(1, new DalnoRo.Framework.MathLib.Vector4((float)transform.BasisY.X, (float)transform.BasisY.Y, (float)transform.BasisY.Z, 0f));
            result.set_Columns(2, new DalnoRo.Framework.MathLib.Vector4((float)transform.BasisZ.X, (float)transform.BasisZ.Y, (float)transform.BasisZ.Z, 0f));
            result.set_Columns(3, new DalnoRo.Framework.MathLib.Vector4((float)transform.Origin.X, (float)transform.Origin.Y, (float)transform.Origin.Z, 1f));
            return result;
        }

        /// <summary>
        /// Gets the file name without its extension, and never throws. Null, empty, or
        /// invalid-character paths, or any exception from Path, give false with fileName set to an
        /// empty string.
        /// </summary>
        internal static bool TryGetFileNameWithoutExtension(string path, out string fileName)
        {
            fileName = string.Empty;
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                return false;
            }
            try
            {
                fileName = Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception)
            {
                fileName = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same checks as TryGetFileNameWithoutExtension, but keeps the extension. "C:\t\oak.png"
        /// gives "oak.png".
        /// </summary>
        internal static bool TryGetFileName(string path, out string fileName)
        {
            fileName = string.Empty;
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                return false;
            }
            try
            {
                fileName = Path.GetFileName(path);
            }
            catch (Exception)
            {
                fileName = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Groups parameters under the display label of their built-in parameter group. Each array
        /// alternates name and value, for example ["Width", "2' 0\"", "Mark", "A1"]. Parameters
        /// that have no value, or whose value text is empty, are left out.
        /// </summary>
        public static Dictionary<string, string[]> GroupParametersByLabel(Document document, IList<Parameter> parameters)
        {
            Dictionary<BuiltInParameterGroup, List<string>> dictionary = new Dictionary<BuiltInParameterGroup, List<string>>();
            foreach (Parameter parameter in parameters)
            {
                if (!dictionary.ContainsKey(parameter.Definition.ParameterGroup))
                {
                    // A group entry is created before the value is checked, so a group whose
                    // parameters all give empty text still appears, with an empty array.
                    dictionary.Add(parameter.Definition.ParameterGroup, new List<string>(15));
                }
                string text = string.Empty;
                if (parameter.HasValue)
                {
                    text = GetParameterValueText(parameter, document);
                }
                // Name and value are added together only when there is text, so each array keeps
                // an even length, with names at even indexes.
                if (text != string.Empty)
                {
                    dictionary[parameter.Definition.ParameterGroup].Add(parameter.Definition.Name);
                    dictionary[parameter.Definition.ParameterGroup].Add(text);
                }
            }
            Dictionary<string, string[]> dictionary2 = new Dictionary<string, string[]>();
            foreach (KeyValuePair<BuiltInParameterGroup, List<string>> keyValuePair in dictionary)
            {
                // Group enum values become their localized labels through LabelUtils.GetLabelFor.
                dictionary2.Add(LabelUtils.GetLabelFor(keyValuePair.Key), keyValuePair.Value.ToArray());
            }
            return dictionary2;
        }

        /// <summary>
        /// One line per parameter, in input order, from DescribeParameter. A string parameter with
        /// no value adds an empty line.
        /// </summary>
        public static string DescribeParameters(Document document, IList<Parameter> parameters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Parameter parameter in parameters)
            {
                stringBuilder.AppendLine(DescribeParameter(parameter, document));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Formats a parameter as "Name=value". A yes/no parameter shows True or False. A double
        /// uses AsValueString, so it carries the document's display units. An element id of 0 or
        /// above is replaced by that element's name.
        /// </summary>
        private static string DescribeParameter(Parameter parameter, Document document)
        {
            string text = parameter.Definition.Name;
            if (text == null)
            {
                text = "";
            }
            switch (parameter.StorageType)
            {
            case StorageType.Integer:
                if (ParameterType.YesNo == parameter.Definition.ParameterType)
                {
                    if (parameter.AsInteger() != 0)
                    {
                        text += "=True";
                    }
                    else
                    {
                        text += "=False";
                    }
                }
                else
                {
                    text = text + "=" + parameter.AsInteger().ToString();
                }
                return text;
            case StorageType.Double:
                return text + "=" + parameter.AsValueString();
            case StorageType.String:
                // A string parameter that has no value, or whose value is empty, returns an empty
                // string without the name.
                if (!parameter.HasValue || parameter.AsString() == string.Empty)
                {
                    return "";
                }
                text = text + "=" + parameter.AsString();
                return text;
            case StorageType.ElementId:
            {
                ElementId elementId = parameter.AsElementId();
                // Ids below zero are written as the raw integer, for example "=-1". Only ids of 0
                // and above are looked up in the document.
                if (elementId.IntegerValue >= 0)
                {
                    text = text + "=" + document.GetElement(elementId).Name;
                }
                else
                {
                    text = text + "=" + elementId.IntegerValue.ToString();
                }
                return text;
            }
            }
            // Reached only for storage types that none of the cases above handle.
            return "Unexposed parameter.";
        }

        /// <summary>
        /// Same formatting as DescribeParameter, but without the "Name=" prefix.
        /// GroupParametersByLabel uses it, and an empty return makes that method drop the
        /// parameter.
        /// </summary>
        private static string GetParameterValueText(Parameter parameter, Document document)
        {
            string text = string.Empty;
            switch (parameter.StorageType)
            {
            case StorageType.Integer:
                if (ParameterType.YesNo == parameter.Definition.ParameterType)
                {
                    if (parameter.AsInteger() != 0)
                    {
                        text += "True";
                    }
                    else
                    {
                        text += "False";
                    }
                }
                else
                {
                    text += parameter.AsInteger().ToString();
                }
                break;
            case StorageType.Double:
                text += parameter.AsValueString();
                break;
            case StorageType.String:
                // If AsString returns null, appending it leaves text empty, so such parameters
                // count as having no value.
                text += parameter.AsString();
                break;
            case StorageType.ElementId:
            {
                ElementId elementId = parameter.AsElementId();
                if (elementId.IntegerValue >= 0)
                {
                    text += document.GetElement(elementId).Name;
                }
                else
                {
                    text += elementId.IntegerValue.ToString();
                }
                break;
            }
            default:
                // This text is not empty, so GroupParametersByLabel keeps parameters of other
                // storage types and lists them with this wording.
                text = "Unexposed parameter.";
                break;
            }
            return text;
        }

        /// <summary>
        /// Starts a depth-first walk over every property of the asset, in index order.
        /// </summary>
        public void VisitAssetProperties(Asset asset)
        {
            for (int i = 0; i < asset.Size; i++)
            {
                AssetProperty assetProperty = asset[i];
                this.VisitProperty(assetProperty);
            }
        }

        /// <summary>
        /// For a nested asset, its own properties are visited first, then the property's connected
        /// properties, recursively. The walk only recurses and collects or changes nothing.
        /// </summary>
        public void VisitProperty(AssetProperty property)
        {
            if (property.Type == AssetPropertyType.Asset)
            {
                Asset asset = property as Asset;
                this.VisitAssetProperties(asset);
            }
            if (property.NumberOfConnectedProperties == 0)
            {
                return;
            }
            foreach (AssetProperty connectedProperty in property.GetAllConnectedProperties())
            {
                this.VisitProperty(connectedProperty);
            }
        }

        /// <summary>
        /// Builds a text listing of an asset. It starts with its name and library, then gives one
        /// "name = value" line for each top-level property and for each property connected to it,
        /// which is one level deep. propertyName limits the property lines to one name, and the
        /// asset name and library lines are always written.
        /// </summary>
        public static string DumpAsset(Asset asset, string propertyName = "")
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("AssetName = " + asset.Name);
            stringBuilder.AppendLine("AssetLib = " + asset.LibraryName);
            List<AssetProperty> list = new List<AssetProperty>();
            for (int i = 0; i < asset.Size; i++)
            {
                AssetProperty item = asset[i];
                list.Add(item);
                // Connected properties are listed right after their owner, so the output keeps
                // each property next to what it is connected to.
                if (item.NumberOfConnectedProperties > 0)
                {
                    foreach (AssetProperty connectedProperty in item.GetAllConnectedProperties())
                    {
                        list.Add(connectedProperty);
                    }
                }
            }
            for (int j = 0; j < list.Count; j++)
            {
                AssetProperty assetProperty = list[j];
                Type type = assetProperty.GetType();
                object obj = null;
                try
                {
                    // Values are read through reflection on a non-indexed "Value" property, so one
                    // path covers every typed asset property.
                    PropertyInfo property = type.GetProperty("Value");
                    if (property != null && property.GetIndexParameters().Length == 0)
                    {
                        obj = property.GetValue(assetProperty);
                    }
                    else if (assetProperty is Asset)
                    {
                        // A nested asset without a Value property is dumped recursively with the
                        // same filter. Its text is appended before the line for the property
                        // itself, which then shows an empty value.
                        stringBuilder.AppendLine(DumpAsset(assetProperty as Asset, propertyName));
                    }
                    else
                    {
                        obj = "<No Value Property>:" + type.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading a value is written into the line as
                    // "ExceptionType-message" instead of ending the dump.
                    obj = ex.GetType().Name + "-" + ex.Message;
                }
                if (obj is DoubleArray)
                {
                    // Array values are shown as comma-terminated numbers rounded to 5 places. For
                    // example, {0.123456, 1} gives "0.12346,1,".
                    obj = (obj as DoubleArray).Cast<double>().Aggregate("", (string current, double d) => current + Math.Round(d, 5) + ",");
                }
                if (propertyName == "" || propertyName == assetProperty.Name)
                {
                    stringBuilder.AppendLine(assetProperty.Name + " = " + obj);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Looks for a non-template 3D view. It returns the one named "{3D}" as soon as it finds
        /// it, otherwise the last non-template 3D view in collector order, and null when the
        /// document has none.
        /// </summary>
        internal static View3D FindDefault3DView(Document document)
        {
            View3D result = null;
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document).OfClass(typeof(View3D));
            using (IEnumerator<Element> enumerator = filteredElementCollector.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    View3D view = (View3D)enumerator.Current;
                    if (!view.IsTemplate)
                    {
                        result = view;
                        if (view.ViewName == "{3D}")
                        {
                            return view;
                        }
                    }
                }
            }
            // Reached when no non-template view is named "{3D}", so this is the last non-template
            // view seen, or null.
            return result;
        }
    }
}
