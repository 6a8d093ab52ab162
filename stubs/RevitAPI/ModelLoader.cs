// Stand-in of the Revit API: reads a document from the stand-in's plain-text model file.
//
// Model file format (one record per line; '#' starts a comment; tokens are separated by blanks, "quoted" when they hold
// blanks; numbers use '.'; lengths are in feet, Revit's internal unit; ids are the element ids, unique in the file):
//   material <id> "<name>" [color <r> <g> <b>] [transparency <0..100>] [texture "<png path, relative to this file>" [scale <x> <y>] [offset <x> <y>]]
//       texture scale/offset are in millimetres (real-world size of the image). The material's appearance asset
//       (an AppearanceAssetElement, id 1000000 + <id>) holds generic_diffuse, with the texture connected to it.
//   family <id> "<name>"
//   symbol <id> "<name>" family <familyId> category <BuiltInCategory>      a family type; geometry lines follow
//   element <id> "<name>" category <BuiltInCategory> [type <id>]           a model element (Walls make a Wall); geometry lines follow
//   instance <id> "<name>" symbol <symbolId> at <x> <y> <z> [rotate <degrees about Z>]   a family instance (its symbol's category and geometry)
//   view <id> "<name>" eye <x> <y> <z> forward <x> <y> <z> up <x> <y> <z> [detail Coarse|Medium|Fine] [hide <id>...] [sectionbox <x0> <y0> <z0> <x1> <y1> <z1>]
//       a 3D view; the first one is the active view.
//   selection <id>...                                                      the current selection
// Lines that follow a symbol or an element (before the next record) belong to it:
//   mesh <materialId>             starts a triangle mesh of that material
//   p <x> <y> <z>                 a point of the current mesh
//   uv <u> <v>                    a texture coordinate (give one per point, or none)
//   f <i> <j> <k>                 a triangle (0-based point indices in the current mesh)
//   box <x0> <y0> <z0> <x1> <y1> <z1>   adds an axis-aligned box (24 points with UVs, 12 triangles) to the current mesh
//   light <x> <y> <z>             (symbol) the family holds a light at that point: a lighting fixture
//   param "<name>" text|integer|number|length|yesno <value>   a parameter; a number as name is a BuiltInParameter
// Project information is an element of category OST_ProjectInformation with its parameters (e.g. param "SynchID" text ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
	internal static class ModelLoader
	{
		internal const int AppearanceAssetIdOffset = 1000000;

		/// <summary>Fills the document's elements from its model file (PathName); keeps the active view's id.</summary>
		internal static void Load(Document document)
		{
			ElementId activeViewId = document.ActiveView?.Id;
			document.ActiveView = null;
			document.SelectedIds = new List<ElementId>();
			Element current = null;
			Mesh mesh = null;
			int lineNumber = 0;
			foreach (string rawLine in File.ReadAllLines(document.PathName))
			{
				lineNumber++;
				string line = rawLine.Split('#')[0].Trim();
				if (line.Length == 0) continue;
				var t = Regex.Matches(line, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value.Trim('"')).ToList();
				try
				{
					switch (t[0])
					{
						case "material": current = AddMaterial(document, t); break;
						case "family": current = Add(document, new Family(), t); break;
						case "symbol":
							var symbol = Add(document, new FamilySymbol(), t);
							symbol.Family = (Family)document.GetElement(new ElementId(Int(t, "family")));
							current = symbol;
							break;
						case "element":
							var category = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), Word(t, "category"));
							current = Add(document, category == BuiltInCategory.OST_Walls ? new Wall() : new Element(), t);
							if (t.Contains("type")) current.TypeId = new ElementId(Int(t, "type"));
							break;
						case "instance":
							var instance = Add(document, new FamilyInstance(), t);
							instance.TypeId = new ElementId(Int(t, "symbol"));
							instance.Category = instance.Symbol.Category;
							instance.Transform = Transform.Create(Point(t, "at"), t.Contains("rotate") ? Number(t, "rotate") * Math.PI / 180 : 0);
							current = instance;
							break;
						case "view": current = AddView(document, t); break;
						case "selection": document.SelectedIds.AddRange(t.Skip(1).Select(id => new ElementId(int.Parse(id)))); break;
						case "mesh":
							current.Meshes.Add(mesh = new Mesh { MaterialId = new ElementId(int.Parse(t[1])) });
							break;
						case "p": mesh.Points.Add(Point(t, "p")); break;
						case "uv": mesh.UVs.Add(new UV(Number(t, 1), Number(t, 2))); break;
						case "f": mesh.Facets.Add(new PolymeshFacet(int.Parse(t[1]), int.Parse(t[2]), int.Parse(t[3]))); break;
						case "box": AddBox(mesh, Point(t, "box"), new XYZ(Number(t, 4), Number(t, 5), Number(t, 6))); break;
						case "light": ((FamilySymbol)current).LightPosition = Point(t, "light"); break;
						case "param": current.Parameters.Add(NewParameter(t)); break;
						default: throw new FormatException("unknown record " + t[0]);
					}
					if (t[0] != "selection") current.Record += line + "\n";
				}
				catch (Exception ex)
				{
					throw new FormatException(document.PathName + ":" + lineNumber + ": " + ex.Message, ex);
				}
			}
			document.ActiveView = document.GetElement(activeViewId) as View ?? document.Elements.Values.OfType<View3D>().FirstOrDefault();
		}

		static T Add<T>(Document document, T element, List<string> t) where T : Element
		{
			element.Id = new ElementId(int.Parse(t[1]));
			element.Name0 = t[2];
			element.Document = document;
			int category = t.IndexOf("category");
			if (category > 0) element.Category = document.Settings.Categories.get_Item((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), t[category + 1]));
			if (document.Elements.ContainsKey(element.Id.IntegerValue)) throw new FormatException("duplicate id " + t[1]);
			document.Elements.Add(element.Id.IntegerValue, element);
			return element;
		}

		static Material AddMaterial(Document document, List<string> t)
		{
			var material = Add(document, new Material(), t);
			if (t.Contains("color")) material.Color = new Color((byte)Int(t, "color"), (byte)Number(t, t.IndexOf("color") + 2), (byte)Number(t, t.IndexOf("color") + 3));
			if (t.Contains("transparency")) material.Transparency = Int(t, "transparency");
			var diffuse = new AssetPropertyDoubleArray4d("generic_diffuse", material.Color.Red / 255.0, material.Color.Green / 255.0, material.Color.Blue / 255.0, 1);
			if (t.Contains("texture"))
			{
				string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(document.PathName), Word(t, "texture")));
				double[] scale = t.Contains("scale") ? new[] { Number(t, "scale"), Number(t, t.IndexOf("scale") + 2) } : new[] { 1000.0, 1000.0 };
				double[] offset = t.Contains("offset") ? new[] { Number(t, "offset"), Number(t, t.IndexOf("offset") + 2) } : new[] { 0.0, 0.0 };
				diffuse.Connected.Add(new Asset("UnifiedBitmapSchema", "", new AssetPropertyString("assettype", "texture"), new AssetPropertyString("unifiedbitmap_Bitmap", path),
					new AssetPropertyDistance("texture_RealWorldScaleX", scale[0], DisplayUnitType.DUT_MILLIMETERS), new AssetPropertyDistance("texture_RealWorldScaleY", scale[1], DisplayUnitType.DUT_MILLIMETERS),
					new AssetPropertyDistance("texture_RealWorldOffsetX", offset[0], DisplayUnitType.DUT_MILLIMETERS), new AssetPropertyDistance("texture_RealWorldOffsetY", offset[1], DisplayUnitType.DUT_MILLIMETERS)));
			}
			var appearance = new AppearanceAssetElement
			{
				Id = new ElementId(AppearanceAssetIdOffset + material.Id.IntegerValue), Name0 = material.Name, Document = document,
				Asset = new Asset(material.Name, "", diffuse, new AssetPropertyDouble("generic_transparency", material.Transparency / 100.0))
			};
			document.Elements.Add(appearance.Id.IntegerValue, appearance);
			material.AppearanceAssetId = appearance.Id;
			return material;
		}

		static View3D AddView(Document document, List<string> t)
		{
			var view = Add(document, new View3D(), t);
			view.Orientation = new ViewOrientation3D(Point(t, "eye"), Point(t, "up").Normalize(), Point(t, "forward").Normalize());
			if (t.Contains("detail")) view.DetailLevel = (ViewDetailLevel)Enum.Parse(typeof(ViewDetailLevel), Word(t, "detail"));
			if (t.Contains("hide")) view.HiddenIds.UnionWith(t.Skip(t.IndexOf("hide") + 1).TakeWhile(s => int.TryParse(s, out _)).Select(int.Parse));
			if (t.Contains("sectionbox")) view.SectionBox = new BoundingBoxXYZ { Min = Point(t, "sectionbox"), Max = new XYZ(Number(t, t.IndexOf("sectionbox") + 4), Number(t, t.IndexOf("sectionbox") + 5), Number(t, t.IndexOf("sectionbox") + 6)) };
			return view;
		}

		static Parameter NewParameter(List<string> t)
		{
			var type = (ParameterType)Enum.Parse(typeof(ParameterType), t[2], true);
			object value = type == ParameterType.Text ? t[3] : type == ParameterType.Integer || type == ParameterType.YesNo ? (object)int.Parse(t[3]) : Number(t, 3);
			var parameter = new Parameter(new Definition(t[1], type, type == ParameterType.Text ? BuiltInParameterGroup.PG_IDENTITY_DATA : BuiltInParameterGroup.PG_DATA), value);
			if (int.TryParse(t[1], out int builtIn)) parameter.BuiltIn = (BuiltInParameter)builtIn;
			return parameter;
		}

		/// <summary>Six faces of four points each, with UVs along the face, two triangles per face, facing outwards.</summary>
		static void AddBox(Mesh mesh, XYZ a, XYZ b)
		{
			double[] x = { a.X, b.X }, y = { a.Y, b.Y }, z = { a.Z, b.Z };
			int[][] faces =
			{
				new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }
			};
			foreach (int[] face in faces)
			{
				int first = mesh.Points.Count;
				for (int i = 0; i < 4; i++)
				{
					int corner = face[i];
					mesh.Points.Add(new XYZ(x[corner & 1], y[(corner >> 1) & 1], z[(corner >> 2) & 1]));
					mesh.UVs.Add(new UV(i == 1 || i == 2 ? 1 : 0, i >= 2 ? 1 : 0));
				}
				mesh.Facets.Add(new PolymeshFacet(first, first + 1, first + 2));
				mesh.Facets.Add(new PolymeshFacet(first, first + 2, first + 3));
			}
		}

		static string Word(List<string> t, string key) { return t[t.IndexOf(key) + 1]; }
		static int Int(List<string> t, string key) { return int.Parse(Word(t, key), CultureInfo.InvariantCulture); }
		static double Number(List<string> t, string key) { return Number(t, t.IndexOf(key) + 1); }
		static double Number(List<string> t, int index) { return double.Parse(t[index], CultureInfo.InvariantCulture); }
		static XYZ Point(List<string> t, string key) { int i = t.IndexOf(key); return new XYZ(Number(t, i + 1), Number(t, i + 2), Number(t, i + 3)); }
	}
}
