/*
 * Static helpers for exporting a Revit model. They find and copy the image files behind material
 * appearance assets, decide which elements to skip, convert transforms and parameters, and dump
 * asset contents as text. Texture lookup starts in ReadTextureProperties, which uses
 * FindTextureAsset and ReadTextureAsset to pick an image name, scale and offset.
 * ResolveTexturePath then searches the roots stored by CollectLibraryPaths, and the file is copied
 * into the destination folder. Shared state lives in static fields, so CollectLibraryPaths must
 * run before textures are resolved and PopulateExcludedCategories must run before
 * ShouldSkipElement filters elements. Texture failures are absorbed and reported as string.Empty
 * rather than thrown.
 */
using DalnoRo.Framework.MathLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Application = Autodesk.Revit.ApplicationServices.Application;
using JalreBex.BelneTo.Revit;

namespace ExportHelpers
{
    partial class MaterialExporter
    {
        /// <summary>
        /// Search roots for texture files, rebuilt by CollectLibraryPaths and walked in list order
        /// by ResolveTexturePath; like every field here it is static, so all callers share it.
        /// </summary>
        static ICollection<string> libraryPaths = new List<string>();
        /// <summary>
        /// Maps a thumbnail key to the texture path to use instead. The key is the file name after
        /// the last slash with each '.' turned into '_', so "oak.png" becomes "oak_png".
        /// ReadTextureProperties and ReadTextureAsset only read it.
        /// </summary>
        static Dictionary<string, string> textureNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as textureNames; a stored value divides the current horizontal scale
        /// (see the thumbnail handling for the arithmetic). A key can be in textureNames without an
        /// entry here, and then the scale is left alone.
        /// </summary>
        static Dictionary<string, float> textureScalesX = new Dictionary<string, float>();
        /// <summary>
        /// Vertical counterpart of textureScalesX, applied the same way to scaleY.
        /// </summary>
        static Dictionary<string, float> textureScalesY = new Dictionary<string, float>();
        /// <summary>
        /// Integer category ids that ShouldSkipElement rejects; PopulateExcludedCategories clears
        /// and refills it.
        /// </summary>
        static HashSet<int> excludedCategories = new HashSet<int>();

        /// <summary>
        /// Rebuilds the search roots, so anything an earlier call left behind is discarded. The six
        /// keys go to AddLibraryPath in a fixed order, and ResolveTexturePath tries the roots in
        /// that same order.
        /// </summary>
        internal static void CollectLibraryPaths()
        {
            libraryPaths = new List<string>();
            AddLibraryPath("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKAssetLibrary");
            AddLibraryPath("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibrary");
            AddLibraryPath("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew");
            AddLibraryPath("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew\\1");
            AddLibraryPath("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew\\2");
            AddLibraryPath("SOFTWARE\\Wow6432Node\\Autodesk\\ADSKTextureLibraryNew\\3");
        }

        /// <summary>
        /// Turns a texture reference into an existing file path, or string.Empty when nothing is
        /// found. The path as given is tried first. Then, for each root, four candidates are tried:
        /// for "oak.png" under root R that is R\oak.png, R\2\Mats\oak.png, R\1\Mats\oak.png and
        /// R\3\Mats\oak.png. The first one that exists wins.
        /// </summary>
        internal static string ResolveTexturePath(string texturePath)
        {
            // Forward slashes become backslashes so references written with '/' join cleanly with
            // the backslash-built candidates. This runs outside any try, so texturePath must not
            // be null.
            texturePath = texturePath.Replace("/", "\\");
            try
            {
                if (File.Exists(texturePath)) return texturePath;
            }
            catch (Exception)
            {
            }

            string candidate;
            foreach (string libraryPath in libraryPaths)
            {
                // Each candidate has its own try, so an exception on one moves on to the next
                // candidate instead of ending the search.
                try
                {
                    candidate = libraryPath + "\\" + texturePath;
                    if (File.Exists(candidate)) { return candidate; }
                }
                catch (Exception)
                { }
                try
                {
                    // The numbered subfolders are tried as 2, then 1, then 3, so a file present
                    // under both 2 and 1 resolves to the copy under 2.
                    candidate = libraryPath + "\\2\\" + "Mats" + "\\" + texturePath;
                    if (File.Exists(candidate)) { return candidate; }
                }
                catch (Exception)
                { }
                try
                {
                    candidate = libraryPath + "\\1\\" + "Mats" + "\\" + texturePath;
                    if (File.Exists(candidate)) { return candidate; }
                }
                catch (Exception)
                { }
                try
                {
                    candidate = libraryPath + "\\3\\" + "Mats" + "\\" + texturePath;
                    if (File.Exists(candidate)) { return candidate; }
                }
                catch (Exception)
                { }
            }

            // Failure is signalled by an empty string, not null; ReadTextureProperties tests for
            // string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Depth-first search for the first texture asset under a property. An Asset property is
        /// returned if IsTextureAsset accepts it; otherwise its children are searched in index
        /// order. After that, the property's connected properties are searched the same way.
        /// Returns null when nothing matches.
        /// </summary>
        static Asset FindTextureAsset(AssetProperty property)
        {
            if (property.Type == AssetPropertyType.Asset)
            {
                // Exceptions from the cast or from reading children are swallowed, and the search
                // falls through to the name check and the connected properties.
                try
                {
                    Asset asset = property as Asset;
                    if (IsTextureAsset(asset))
                        return asset;

                    for (int i = 0; i < asset.Size; i++)
                    {
                        Asset found = FindTextureAsset(asset.Get(i));
                        if (found != null)
                            return found;
                    }
                }
                catch (Exception) { }
            }

            // A property whose name contains "bump", "pattern" or "_map", in any letter case,
            // stops here with null. Textures reachable only below such properties are therefore
            // never returned.
            if (property.Name.IndexOf("bump", StringComparison.OrdinalIgnoreCase) >= 0
                || property.Name.IndexOf("pattern", StringComparison.OrdinalIgnoreCase) >= 0
                || property.Name.IndexOf("_map", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (!property.Name.Equals("generic_diffuse"))
                    return null;
            }

            // Connected properties are tried in order and the first non-null result is returned,
            // so an earlier connection beats a later one.
            for (int i = 0; i < property.NumberOfConnectedProperties; i++)
            {
                Asset found = FindTextureAsset(property.GetConnectedProperty(i));
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// An asset counts as a texture when any property named "assettype" holds the string
        /// "texture". Failing that, it counts when it has a property named exactly
        /// "unifiedbitmap_Bitmap".
        /// </summary>
        static bool IsTextureAsset(Asset asset)
        {
            int index = 0;
            // Scanning starts at position 0, and every property with this name is checked, not
            // only the first.
            AssetProperty assetType = FindPropertyFrom(asset, "assettype", ref index);
            while (assetType != null)
            {
                if ((string)(assetType as AssetPropertyString).Value == "texture") { return true; }

                // FindPropertyFrom leaves index on the match it returned. This increment resumes
                // the scan one position past it; without it the loop would find the same property
                // forever.
                index++;
                assetType = FindPropertyFrom(asset, "assettype", ref index);
            }

            return FindPropertyByName(asset, "unifiedbitmap_Bitmap") != null;
        }

        /// <summary>
        /// Linear scan that returns the first property whose name matches exactly (case-sensitive),
        /// or null when the asset has none.
        /// </summary>
        static AssetProperty FindPropertyByName(Asset asset, string name)
        {
            int i = 0;
            AssetProperty property = null;
            while (i < asset.Size)
            {
                property = asset.Get(i);
                if (property.Name == name)
                    return property;

                i++;
            }
            return null;
        }

        /// <summary>
        /// Works like FindPropertyByName but starts at startIndex. On a hit, startIndex is moved to
        /// the matching position; on a miss it is left unchanged and null is returned. Callers that
        /// loop over repeated names must add one before the next call.
        /// </summary>
        static AssetProperty FindPropertyFrom(Asset asset, string name, ref int startIndex)
        {
            int i = startIndex;
            AssetProperty property = null;
            while (i < asset.Size)
            {
                property = asset.Get(i);
                if (property.Name == name)
                {
                    startIndex = i;
                    return property;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Finds the image for a material appearance asset and copies it into destinationFolder,
        /// returning the copied path. When destinationFolder is null or empty, it returns the
        /// resolved source path instead. Returns string.Empty when no image is named, none exists
        /// on disk, or anything throws. Scale and offset default to 1, 1, 0, 0, and color is
        /// overwritten only by a usable diffuse value.
        /// </summary>
        internal static string ReadTextureProperties(Asset asset, string destinationFolder, ref Color3 color,
            out float scaleX, out float scaleY, out float offsetX, out float offsetY)
        {
            string texture = string.Empty;
            string psource = string.Empty;
            scaleX = 1.0f;
            scaleY = 1.0f;
            offsetX = 0.0f;
            offsetY = 0.0f;

            try
            {
                AssetPropertyString bitmap = asset.FindByName("unifiedbitmap_Bitmap") as AssetPropertyString;
                if (bitmap != null)
                {
                    // Only the text before the first '|' is kept as the file reference, so
                    // "oak.png|x" gives "oak.png".
                    string[] parts = bitmap.Value.Split(new char[] { '|' });
                    if (parts != null && parts.Length != 0)
                        texture = parts[0];
                    else
                        texture = bitmap.Value;
                }

                // Each scale is the reciprocal of the real-world size in Revit internal units,
                // trying the "texture_" name before the "unifiedbitmap_" one. A size that converts
                // to 2 units gives a scale of 0.5. A texture found further down can replace these
                // top-level values.
                AssetPropertyDistance assetPropDist = asset.FindByName("texture_RealWorldScaleX") as AssetPropertyDistance;
                if (assetPropDist == null)
                    assetPropDist = asset.FindByName("unifiedbitmap_RealWorldScaleX") as AssetPropertyDistance;
                if (assetPropDist != null)
                    scaleX = (float)(1 / UnitUtils.ConvertToInternalUnits(assetPropDist.Value, assetPropDist.DisplayUnitType));

                assetPropDist = asset.FindByName("texture_RealWorldScaleY") as AssetPropertyDistance;
                if (assetPropDist == null)
                    assetPropDist = asset.FindByName("unifiedbitmap_RealWorldScaleY") as AssetPropertyDistance;
                if (assetPropDist != null)
                    scaleY = (float)(1 / UnitUtils.ConvertToInternalUnits(assetPropDist.Value, assetPropDist.DisplayUnitType));

                // Properties are visited in index order and later finds overwrite earlier ones, so
                // the last matching texture wins. The exception is a plain image file name, which
                // ends the loop at once through the break further down.
                for (int count = 0; count < asset.Size; count++)
                {
                    AssetProperty prop = asset.Get(count);

                    // Each connected Asset is narrowed to the texture asset FindTextureAsset finds
                    // inside it, if any, and read into fresh defaults. Its texture, scale and
                    // offset replace the current ones only when it names a texture, so a
                    // connection without one leaves earlier results intact.
                    IList<AssetProperty> connected = prop.GetAllConnectedProperties();
                    if (connected != null && connected.Count > 0)
                    {
                        foreach (AssetProperty connectedProperty in connected)
                        {
                            Asset connectedAsset = connectedProperty as Asset;
                            if (connectedAsset == null) continue;

                            Asset textureAsset = FindTextureAsset(connectedAsset);
                            if (textureAsset != null)
                                connectedAsset = textureAsset;

                            float assetScaleX = 1f, assetScaleY = 1f, assetOffsetX = 0f, assetOffsetY = 0f;
                            string found = ReadTextureAsset(connectedAsset, ref assetScaleX, ref assetScaleY, ref assetOffsetX, ref assetOffsetY);
                            if (found != string.Empty)
                            {
                                texture = found;
                                scaleX = assetScaleX;
                                scaleY = assetScaleY;
                                offsetX = assetOffsetX;
                                offsetY = assetOffsetY;
                            }
                        }
                    }

                    if (prop is AssetPropertyDoubleArray4d)
                    {
                        AssetPropertyDoubleArray4d diffuse = prop as AssetPropertyDoubleArray4d;
                        if (diffuse != null && diffuse.Name == "generic_diffuse")
                        {
                            IList<double> values = diffuse.GetValueAsDoubles();
                            Color4 diffuseColor = new Color4((float)values[3], (float)values[0], (float)values[1], (float)values[2]);
                            // Pure white and pure black leave the caller's color untouched; any
                            // other diffuse value replaces its red, green and blue.
                            if (!(diffuseColor.Red == 1f && diffuseColor.Green == 1f && diffuseColor.Blue == 1f)
                                && !(diffuseColor.Red == 0f && diffuseColor.Green == 0f && diffuseColor.Blue == 0f))
                            {
                                color.Red = diffuseColor.Red;
                                color.Green = diffuseColor.Green;
                                color.Blue = diffuseColor.Blue;
                            }
                        }
                    }
                    else if (prop is AssetPropertyString)
                    {
                        AssetPropertyString text = prop as AssetPropertyString;
                        if (text != null && text.Value != string.Empty)
                        {
                            // The thumbnail's file name is the key into textureNames, so
                            // ".../oak.png" gives "oak_png". A hit replaces the texture and
                            // divides each scale by (v / 3.937008 * 0.1 / 0.30487806) for the
                            // stored value v. With v = 3.937008 the divisor is about 0.328, so a
                            // scale of 1 becomes about 3.049. A '\' is looked for only when the
                            // value contains no '/'.
                            if (text.Name == "thumbnail")
                            {
                                int start = text.Value.LastIndexOf("/");
                                if (start == -1)
                                    start = text.Value.LastIndexOf("\\");
                                if (start != -1)
                                {
                                    start++;
                                    string key = text.Value.Substring(start, text.Value.Length - start);
                                    key = key.Replace(".", "_");
                                    if (textureNames.ContainsKey(key))
                                    {
                                        texture = textureNames[key];
                                        if (textureScalesX.ContainsKey(key))
                                        {
                                            float f = textureScalesX[key];
                                            f = f / 3.937008f;
                                            scaleX = scaleX / (f * 0.1f / 0.30487806f);
                                        }
                                        if (textureScalesY.ContainsKey(key))
                                        {
                                            float f = textureScalesY[key];
                                            f = f / 3.937008f;
                                            scaleY = scaleY / (f * 0.1f / 0.30487806f);
                                        }
                                    }
                                }
                            }
                            else if (text.Value.IndexOf("bump") == -1
                                && text.Value.IndexOf("_map") == -1
                                && text.Value.IndexOf("_pattern") == -1)
                            {
                                // Unlike the bitmap property above, the whole value is lowercased
                                // without splitting on '|'. Only a value that itself ends in one
                                // of the five extensions qualifies.
                                string fileName = text.Value.ToLower();
                                if (fileName.EndsWith(".jpg", true, null)
                                    || fileName.EndsWith(".png", true, null)
                                    || fileName.EndsWith(".bmp", true, null)
                                    || fileName.EndsWith(".tga", true, null)
                                    || fileName.EndsWith(".dds", true, null))
                                {
                                    texture = fileName;
                                    // This break leaves the loop over all properties, not just
                                    // this branch, so later properties are not read at all. That
                                    // includes a diffuse color or a connected texture that comes
                                    // after this one.
                                    break;
                                }
                            }
                        }
                    }
                    else if (prop is AssetPropertyReference)
                    {
                        // Referenced assets are handled exactly like connected assets above:
                        // narrowed through FindTextureAsset, read into fresh locals, and applied
                        // only when a texture name comes back.
                        AssetPropertyReference reference = prop as AssetPropertyReference;
                        if (reference != null)
                        {
                            IList<AssetProperty> referenced = reference.GetAllConnectedProperties();
                            if (referenced != null && referenced.Count > 0)
                            {
                                foreach (AssetProperty referencedProperty in referenced)
                                {
                                    Asset referencedAsset = referencedProperty as Asset;
                                    if (referencedAsset == null) continue;

                                    Asset textureAsset = FindTextureAsset(referencedAsset);
                                    if (textureAsset != null)
                                        referencedAsset = textureAsset;

                                    float assetScaleX = 1f, assetScaleY = 1f, assetOffsetX = 0f, assetOffsetY = 0f;
                                    string found = ReadTextureAsset(referencedAsset, ref assetScaleX, ref assetScaleY, ref assetOffsetX, ref assetOffsetY);
                                    if (found != string.Empty)
                                    {
                                        texture = found;
                                        scaleX = assetScaleX;
                                        scaleY = assetScaleY;
                                        offsetX = assetOffsetX;
                                        offsetY = assetOffsetY;
                                    }
                                }
                            }
                        }
                    }
                }

                // Resolving and copying happen only when a texture was named; with none, psource
                // stays empty.
                if (texture != string.Empty)
                {
                    // A texture name that matches no existing file makes the whole call return
                    // string.Empty, even though scale, offset and color may already have been set.
                    string sourcePath = ResolveTexturePath(texture);
                    if (sourcePath == string.Empty)
                        return string.Empty;

                    if (string.IsNullOrEmpty(destinationFolder))
                    {
                        psource = sourcePath;
                    }
                    else
                    {
                        // The copy keeps the source file name, so sources with the same file name
                        // from different folders map to one destination path, and the later copy
                        // overwrites the earlier one.
                        psource = destinationFolder + "\\" + Path.GetFileName(sourcePath);
                        if (File.Exists(psource))
                        {
                            // An existing destination has its attributes reset to Normal first, so
                            // a read-only leftover does not make the overwriting File.Copy fail.
                            FileInfo target = new FileInfo(psource);
                            target.Attributes = FileAttributes.Normal;
                        }
                        // When the resolved source already is the destination path, the copy is
                        // skipped, since a file cannot be copied onto itself.
                        if (sourcePath.CompareTo(psource) != 0)
                            File.Copy(sourcePath, psource, true);
                    }
                }
            }
            catch (Exception) { psource = string.Empty; }

            return psource;
        }

        /// <summary>
        /// Reads one texture asset's image name, scale and offset. The ref values change only for
        /// matching properties, so the caller's starting values survive when nothing matches.
        /// Properties are read in index order and later ones overwrite earlier ones.
        /// </summary>
        static string ReadTextureAsset(Asset textureAsset, ref float scaleX, ref float scaleY, ref float offsetX, ref float offsetY)
        {
            string texture = string.Empty;
            for (int i = 0; i < textureAsset.Size; i++)
            {
                AssetProperty property = textureAsset.Get(i);
                // String properties supply the texture name; every other property is tried as a
                // distance for scale and offset.
                if (property.Type == AssetPropertyType.String)
                {
                    AssetPropertyString text = property as AssetPropertyString;
                    if (text == null || text.Value == string.Empty)
                        continue;

                    // Thumbnail keys work as in ReadTextureProperties, but here the thumbnail
                    // divides whatever scale is current at that moment. A RealWorldScale distance
                    // read after it overwrites the adjusted value, while one read before it gets
                    // divided.
                    if (text.Name == "thumbnail")
                    {
                        int start = text.Value.LastIndexOf("/");
                        if (start == -1)
                            start = text.Value.LastIndexOf("\\");
                        if (start == -1)
                            continue;

                        start++;
                        string key = text.Value.Substring(start, text.Value.Length - start);
                        key = key.Replace(".", "_");
                        if (!textureNames.ContainsKey(key))
                            continue;

                        texture = textureNames[key];
                        if (textureScalesX.ContainsKey(key))
                        {
                            float f = textureScalesX[key];
                            f = f / 3.937008f;
                            scaleX = scaleX / (f * 0.1f / 0.30487806f);
                        }
                        if (textureScalesY.ContainsKey(key))
                        {
                            float f = textureScalesY[key];
                            f = f / 3.937008f;
                            scaleY = scaleY / (f * 0.1f / 0.30487806f);
                        }
                    }
                    else if (text.Value.IndexOf("bump") == -1
                        && text.Value.IndexOf("_map") == -1
                        && text.Value.IndexOf("_pattern") == -1)
                    {
                        // The text before the first '|' is the file name. It is lowercased and
                        // kept only if it ends in .jpg, .png, .bmp, .tga or .dds, so "Oak.PNG|x"
                        // gives "oak.png".
                        string[] parts = text.Value.Split(new char[] { '|' });
                        if (parts == null || parts.Length == 0)
                            continue;

                        string fileName = parts[0].ToLower();
                        if (fileName.EndsWith(".jpg", true, null)
                            || fileName.EndsWith(".png", true, null)
                            || fileName.EndsWith(".bmp", true, null)
                            || fileName.EndsWith(".tga", true, null)
                            || fileName.EndsWith(".dds", true, null))
                        {
                            texture = fileName;
                        }
                    }
                }
                else
                {
                    AssetPropertyDistance distance = property as AssetPropertyDistance;
                    if (distance == null)
                        continue;

                    // Any name containing "scalex" in any case enters this branch, but only the
                    // two exact names set scaleX. Other such distances are ignored here instead of
                    // reaching the offset checks.
                    if (distance.Name.ToLower().IndexOf("scalex") != -1)
                    {
                        if (distance.Name == "texture_RealWorldScaleX" || distance.Name == "unifiedbitmap_RealWorldScaleX")
                            scaleX = (float)(1 / UnitUtils.ConvertToInternalUnits(distance.Value, distance.DisplayUnitType));
                    }
                    else if (distance.Name == "texture_RealWorldOffsetX")
                    {
                        // Offsets are the distance in internal units as it stands, not a
                        // reciprocal like the scales.
                        offsetX = (float)UnitUtils.ConvertToInternalUnits(distance.Value, distance.DisplayUnitType);
                    }
                    else if (distance.Name.ToLower().IndexOf("scaley") != -1)
                    {
                        if (distance.Name == "texture_RealWorldScaleY" || distance.Name == "unifiedbitmap_RealWorldScaleY")
                            scaleY = (float)(1 / UnitUtils.ConvertToInternalUnits(distance.Value, distance.DisplayUnitType));
                    }
                    else if (distance.Name == "texture_RealWorldOffsetY")
                    {
                        offsetY = (float)UnitUtils.ConvertToInternalUnits(distance.Value, distance.DisplayUnitType);
                    }
                }
            }

            return texture;
        }

        /// <summary>
        /// Returns false when there is no application, active document or document object. With
        /// checkViewType true, the result is whether the active view is a 3D view. With false, any
        /// open document gives true without looking at the view.
        /// </summary>
        internal static bool IsThreeDViewActive(UIApplication application, CategorySet categories, bool checkViewType = true)
        {
            View activeView;
            if (application == null)
                return false;

            if (application.ActiveUIDocument == null || application.ActiveUIDocument.Document == null)
                return false;

            if (checkViewType == true)
            {
                activeView = application.ActiveUIDocument.Document.ActiveView;
                if (activeView != null)
                    return activeView.ViewType == ViewType.ThreeD;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds excludedCategories from scratch. With excludeAll, the 40 ids below are added
        /// first; the six after the block are added in every case, so the set holds either 6 or 46
        /// ids.
        /// </summary>
        internal static void PopulateExcludedCategories(View view, bool excludeAll)
        {
            // Clearing first means a call with excludeAll false drops the ids that an earlier
            // excludeAll call added.
            excludedCategories.Clear();

            if (excludeAll == true)
            {
                excludedCategories.Add(-2008050);
                excludedCategories.Add(-2008055);
                excludedCategories.Add(-2008049);
                excludedCategories.Add(-2008122);
                excludedCategories.Add(-2008161);
                excludedCategories.Add(-2008044);
                excludedCategories.Add(-2008043);
                excludedCategories.Add(-2008101);
                excludedCategories.Add(-2008039);
                excludedCategories.Add(-2008126);
                excludedCategories.Add(-2008150);
                excludedCategories.Add(-2008130);
                excludedCategories.Add(-2008128);
                excludedCategories.Add(-2008149);
                excludedCategories.Add(-2008132);
                excludedCategories.Add(-2008037);
                excludedCategories.Add(-2001060);
                excludedCategories.Add(-2005003);
                excludedCategories.Add(-2001040);
                excludedCategories.Add(-2008020);
                excludedCategories.Add(-2008107);
                excludedCategories.Add(-2008013);
                excludedCategories.Add(-2008016);
                excludedCategories.Add(-2008010);
                excludedCategories.Add(-2008123);
                excludedCategories.Add(-2008124);
                excludedCategories.Add(-2008160);
                excludedCategories.Add(-2008015);
                excludedCategories.Add(-2008000);
                excludedCategories.Add(-2001140);
                excludedCategories.Add(-2003600);
                excludedCategories.Add(-2008099);
                excludedCategories.Add(-2008081);
                excludedCategories.Add(-2008083);
                excludedCategories.Add(-2008085);
                excludedCategories.Add(-2008077);
                excludedCategories.Add(-2008075);
                excludedCategories.Add(-2001160);
                excludedCategories.Add(-2001120);
                excludedCategories.Add(-2001121);
            }

            excludedCategories.Add(-2005001);
            excludedCategories.Add(-2000301);
            excludedCategories.Add(-2000240);
            excludedCategories.Add(-2009610);
            excludedCategories.Add(-2009611);
            excludedCategories.Add(-2009612);
        }

        /// <summary>
        /// Returns true for elements the export leaves out. These are a null element, an element
        /// whose category id is in excludedCategories, and category -2001360 when
        /// settings.GetExportVegetation() is false. When ExcludeSmallObjects is set, an element
        /// whose bounding box is too small is also left out. Elements without a category skip the
        /// category checks but still get the size check.
        /// </summary>
        internal static bool ShouldSkipElement(Document document, Element element, View view, ExportSettings settings)
        {
            if (element == null)
                return true;

            if (element.Category != null)
            {
                if (excludedCategories != null && excludedCategories.Contains(element.Category.Id.IntegerValue))
                    return true;

                if (!settings.GetExportVegetation() && element.Category.Id.IntegerValue == -2001360)
                    return true;
            }

            if (settings.ExcludeSmallObjects)
            {
                // Uses the bounding box in the given view; an element with no box there is kept.
                BoundingBoxXYZ box = element.get_BoundingBox(view);
                if (box != null)
                {
                    XYZ diff = box.Max - box.Min;
                    // Compares the squared box diagonal with the square of threshold × 3.28, which
                    // avoids a square root. With a threshold of 0.5 the limit is 1.64² = 2.6896. A
                    // box of size (1, 1, 1) gives 3 and is kept; one of size (1, 1, 0.5) gives
                    // 2.25 and is skipped.
                    if (diff.X * diff.X + diff.Y * diff.Y + diff.Z * diff.Z < settings.GetSmallObjectThreshold() * 3.28 * settings.GetSmallObjectThreshold() * 3.28)
                        return true;

                    return false;
                }
                else
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Copies a Revit transform into a Matrix. The three basis vectors fill columns 0 to 2 with
        /// a fourth component of 0, and the origin fills column 3 with 1, so the translation sits
        /// in the last column. Doubles are narrowed to float.
        /// </summary>
        internal static Matrix ToMatrix(Transform transform)
        {
            Matrix matrix = new Matrix();
            matrix.set_Columns(0, new Vector4((float)transform.BasisX.X, (float)transform.BasisX.Y, (float)transform.BasisX.Z, 0));
            matrix.set_Columns(1, new Vector4((float)transform.BasisY.X, (float)transform.BasisY.Y, (float)transform.BasisY.Z, 0));
            matrix.set_Columns(2, new Vector4((float)transform.BasisZ.X, (float)transform.BasisZ.Y, (float)transform.BasisZ.Z, 0));
            matrix.set_Columns(3, new Vector4((float)transform.Origin.X, (float)transform.Origin.Y, (float)transform.Origin.Z, 1));
            return matrix;
        }
        /// <summary>
        /// Gives the file name without its extension, so "C:\tex\oak.png" gives "oak". Null, empty,
        /// or a path with invalid path characters gives false and string.Empty; fileName is
        /// assigned on every path.
        /// </summary>
        internal static bool TryGetFileNameWithoutExtension(string path, out string fileName)
        {
            if (string.IsNullOrEmpty(path))
            {
                fileName = string.Empty;
                return false;
            }

            if (path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                fileName = string.Empty;
                return false;
            }

            // Any exception from Path becomes false with an empty name rather than being passed
            // on.
            try
            {
                fileName = Path.GetFileNameWithoutExtension(path);
                return true;
            }
            catch (Exception)
            {
                fileName = string.Empty;
                return false;
            }
        }
        /// <summary>
        /// Makes the same checks as TryGetFileNameWithoutExtension but keeps the extension, so
        /// "C:\tex\oak.png" gives "oak.png".
        /// </summary>
        internal static bool TryGetValidFileName(string path, out string fileName)
        {

            if (string.IsNullOrEmpty(path))
            {
                fileName = string.Empty;
                return false;
            }
            if (path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                fileName = string.Empty;
                return false;
            }

            try
            {
                fileName = Path.GetFileName(path);
                return true;
            }
            catch (Exception)
            {
                fileName = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Groups parameter names and values by parameter group, keyed by the group's display label
        /// from LabelUtils. Each array alternates name and value: Width 2.5 and Height 3 in one
        /// group give ["Width", "2.5", "Height", "3"]. Parameters without a value are left out, but
        /// their group is still created, so a group can map to an empty array.
        /// </summary>
        public static Dictionary<string, string[]> GroupParametersByGroup(Document doc, IList<Parameter> parameters)
        {
            var groupedParameter = new Dictionary<BuiltInParameterGroup, List<string>>();
            foreach (var param in parameters)
            {
                if (!groupedParameter.ContainsKey(param.Definition.ParameterGroup))
                    groupedParameter.Add(param.Definition.ParameterGroup, new List<string>(15));

                string v = string.Empty;
                if (param.HasValue)
                {
                    v = GetParameterValue(param, doc);
                }

                // Only a non-empty value adds a pair, and the name and value are always added
                // together, which keeps the alternation intact.
                if (v != string.Empty)
                {
                    groupedParameter[param.Definition.ParameterGroup].Add(param.Definition.Name);
                    groupedParameter[param.Definition.ParameterGroup].Add(v);
                }
            }

            var result = new Dictionary<string, string[]>();

            foreach (var entry in groupedParameter)
            {
                result.Add(LabelUtils.GetLabelFor(entry.Key), entry.Value.ToArray());
            }


            return result;
        }

        /// <summary>
        /// Writes one line per parameter from FormatParameter, in list order; a string parameter
        /// with no text contributes an empty line.
        /// </summary>
        public static string BuildParameterReport(Document doc, IList<Parameter> parameters)
        {
            StringBuilder sb = new StringBuilder();

            foreach (Parameter param in parameters)
            {
                sb.AppendLine(FormatParameter(param, doc));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a parameter as "Name=value". Yes/No integers print True or False, with any
        /// non-zero value counting as True; other integers print the number. Doubles use Revit's
        /// display string, and element ids print the referenced element's name. A parameter with no
        /// storage type yields "Unexposed parameter." in place of the name.
        /// </summary>
        static string FormatParameter(Parameter parameter, Document document)
        {
            string text = parameter.Definition.Name ?? "";
            switch (parameter.StorageType)
            {
                case StorageType.None:
                    text = "Unexposed parameter.";
                    break;
                case StorageType.Integer:
                    if (ParameterType.YesNo != parameter.Definition.ParameterType)
                    {
                        text = text + "=" + parameter.AsInteger().ToString();
                        break;
                    }
                    if (parameter.AsInteger() != 0)
                    {
                        text += "=True";
                        break;
                    }
                    text += "=False";
                    break;
                case StorageType.Double:
                    text = text + "=" + parameter.AsValueString();
                    break;
                case StorageType.String:
                    // An absent or empty string value yields "" rather than a bare "Name=".
                    if (!parameter.HasValue || parameter.AsString() == string.Empty)
                    {
                        return "";
                    }
                    text = text + "=" + parameter.AsString();
                    break;
                case StorageType.ElementId:
                    {
                        ElementId elementId = parameter.AsElementId();
                        // Non-negative ids are looked up in the document for a name; negative ids
                        // are printed as numbers instead.
                        if (elementId.IntegerValue >= 0)
                        {
                            Element element = document.GetElement(elementId);
                            text = text + "=" + element.Name;
                        }
                        else
                        {
                            text = string.Concat(text, "=", elementId.IntegerValue.ToString());
                        }
                        break;
                    }
                default:
                    text = "Unexposed parameter.";
                    break;
            }
            return text;
        }

        /// <summary>
        /// Follows the same rules as FormatParameter without the "Name=" prefix. A string parameter
        /// returns whatever AsString gives, with no early exit.
        /// </summary>
        static string GetParameterValue(Parameter parameter, Document document)
        {
            string text;
            text = string.Empty;

            switch (parameter.StorageType)
            {
                case StorageType.None:
                    text = "Unexposed parameter.";
                    break;
                case StorageType.Integer:
                    if (ParameterType.YesNo != parameter.Definition.ParameterType)
                    {
                        text += parameter.AsInteger().ToString();
                        break;
                    }
                    if (parameter.AsInteger() != 0)
                    {
                        text += "True";
                        break;
                    }
                    text += "False";
                    break;
                case StorageType.Double:
                    text += parameter.AsValueString();
                    break;
                case StorageType.String:
                    text += parameter.AsString();
                    break;
                case StorageType.ElementId:
                    {
                        ElementId elementId = parameter.AsElementId();
                        if (elementId.IntegerValue >= 0)
                        {
                            Element element = document.GetElement(elementId);
                            text += element.Name;
                        }
                        else
                        {
                            text += elementId.IntegerValue.ToString();
                        }
                        break;
                    }
                default:
                    text = "Unexposed parameter.";
                    break;
            }

            return text;
        }

        /// <summary>
        /// Visits every property of an asset in index order through VisitAssetProperty, which
        /// recurses into nested assets and connected properties, so one call covers the whole
        /// property tree.
        /// </summary>
        public void WalkAssetProperties(Asset asset)
        {
            var assetType = asset.AssetType;
            var name = asset.Name;
            var libraryName = asset.LibraryName;

            var count = asset.Size;
            for (int i = 0; i < count; i++)
            {
                var property = asset.Get(i);
                VisitAssetProperty(property);
            }

        }

        public void VisitAssetProperty(AssetProperty property)
        {
            // Nested Asset properties recurse back into WalkAssetProperties; list properties are
            // inspected only when their first element is an integer.
            switch (property.Type)
            {
                case AssetPropertyType.Boolean:
                    {
                        var v = (property as AssetPropertyBoolean).Value;

                        break;
                    }
                case AssetPropertyType.Double4:
                    (property as AssetPropertyDoubleArray4d).GetValueAsDoubles();
                    break;
                case AssetPropertyType.Asset:
                    WalkAssetProperties(property as Asset);
                    break;
                case AssetPropertyType.List:
                    {
                        var connectionList = (property as AssetPropertyList).GetValue();
                        if (connectionList.Count > 0)
                        {
                            if (connectionList[0].Type == AssetPropertyType.Integer)
                            {
                                foreach (var elem in connectionList)
                                {
                                    var i = (elem as AssetPropertyInteger).Value;
                                }
                            }
                        }

                    }
                    break;
            }
            // Connected properties are visited after the switch whatever the property's type,
            // which makes the walk depth-first.
            if (property.NumberOfConnectedProperties != 0)
            {
                var items = property.GetAllConnectedProperties();
                foreach (var item in items)
                    VisitAssetProperty(item);
            }
        }

        /// <summary>
        /// Builds a text dump of an asset: its name and library, then one "Name = value" line per
        /// property. When listPropertiyName is set, only lines for properties with that exact name
        /// are written. The name and library header lines of this asset and of every nested asset
        /// are still written.
        /// </summary>
        public static string DumpAsset(Asset a, string listPropertiyName = "")
        {
            StringBuilder sb = new StringBuilder();
            string assetName = a.Name;
            string assetLib = a.LibraryName;
            sb.AppendLine("AssetName = " + assetName);
            sb.AppendLine("AssetLib = " + assetLib);

            // Flattens the asset one level: each property is followed by its directly connected
            // properties. Deeper connections are reached only through the recursive dump of nested
            // assets.
            List<AssetProperty> connectedProperties = new List<AssetProperty>();
            for (int j = 0; j < a.Size; j++)
            {
                AssetProperty item = a.Get(j);
                connectedProperties.Add(item);
                if (item.NumberOfConnectedProperties > 0)
                {
                    foreach (AssetProperty connectedProperty in item.GetAllConnectedProperties())
                    {
                        connectedProperties.Add(connectedProperty);
                    }
                }
            }

            for (int i = 0; i < connectedProperties.Count; i++)
            {
                AssetProperty assetPropertyItem = connectedProperties[i];
                Type itemType = assetPropertyItem.GetType();

                object value = null;

                try
                {
                    // Values are read through reflection on a public, non-indexed "Value"
                    // property, so any property type that has one is printed without type-specific
                    // code.
                    var p = itemType.GetProperty("Value");
                    if (p != null && p.GetIndexParameters().Length == 0)
                    {
                        value = p.GetValue(assetPropertyItem);
                    }
                    else if (assetPropertyItem is Asset)
                    {
                        // When Value is missing, a nested asset is dumped recursively and its dump
                        // is appended inline; its own line below then prints with an empty value.
                        sb.AppendLine(DumpAsset((Asset)assetPropertyItem, listPropertiyName));
                    }
                    else
                    {
                        value = "<No Value Property>:" + itemType.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // A failing read prints the exception type name, a hyphen and the message as
                    // the value, so one bad property does not stop the dump.
                    value = ex.GetType().Name + "-" + ex.Message;
                }

                if (value is DoubleArray)
                {
                    // Arrays print as each number rounded to 5 places followed by a comma, so
                    // [0.123456, 1] becomes "0.12346,1,".
                    value = ((DoubleArray)value).Cast<double>()
                            .Aggregate("", (current, aa) => current + (Math.Round(aa, 5) + ","));
                }

                switch (listPropertiyName)
                {
                    case "":
                        sb.AppendLine(assetPropertyItem.Name + " = " + value);
                        break;
                    default:
                        if (listPropertiyName == assetPropertyItem.Name)
                        {
                            sb.AppendLine(assetPropertyItem.Name + " = " + value);
                        }
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first non-template 3D view named "{3D}". Without one, it returns the last
        /// non-template 3D view the collector yielded, or null when there is none.
        /// </summary>
        internal static View3D FindDefault3DView(Document document)
        {
            var collector = new FilteredElementCollector(document);
            collector.OfClass(typeof(View3D));
            View3D result = null;
            foreach (Element element in collector)
            {
                View3D view = (View3D)element;
                if (view.IsTemplate)
                    continue;

                result = view;
                if (view.Name == "{3D}")
                    return view;
            }
            return result;
        }
    }

}
