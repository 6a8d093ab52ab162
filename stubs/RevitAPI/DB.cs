// Stand-in of the Revit API: Autodesk.Revit.DB documents, elements, views, parameters, collectors, transactions.
// Elements, views and materials are read from a model file (ModelLoader.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
	public enum ViewType { Undefined = 0, ThreeD = 4 }
	public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }
	public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }
	public enum ParameterType { Invalid = 0, Text = 1, Integer = 2, Number = 3, Length = 4, YesNo = 10 }
	public enum BuiltInParameterGroup { INVALID = -1, PG_CONSTRAINTS = -5000000, PG_GEOMETRY = -5000105, PG_MATERIALS = -5000101, PG_IDENTITY_DATA = -5000100, PG_DATA = -5000134, PG_TEXT = -5000212 }
	public enum BuiltInParameter { INVALID = -1 }
	public enum DisplayUnitType { DUT_METERS = 0, DUT_CENTIMETERS = 1, DUT_MILLIMETERS = 2, DUT_DECIMAL_FEET = 3, DUT_DECIMAL_INCHES = 6 }

	/// <summary>Categories, with Revit's values (the model file names them).</summary>
	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_ProjectInformation = -2003101, OST_Planting = -2001360, OST_Parts = -2000269, OST_Cameras = -2000500,
		OST_Walls = -2000011, OST_Floors = -2000032, OST_Roofs = -2000035, OST_Doors = -2000023, OST_Windows = -2000014,
		OST_Furniture = -2000080, OST_GenericModel = -2000151, OST_LightingFixtures = -2001120
	}

	public class ElementId
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);

		public ElementId(int id) { IntegerValue = id; }

		public int IntegerValue { get; }

		public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.IntegerValue == b.IntegerValue); }
		public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is ElementId other && other.IntegerValue == IntegerValue; }
		public override int GetHashCode() { return IntegerValue; }
		public override string ToString() { return IntegerValue.ToString(); }
	}

	public class Document
	{
		internal readonly ApplicationServices.Application Application;
		internal SortedDictionary<int, Element> Elements = new SortedDictionary<int, Element>();
		internal List<ElementId> SelectedIds = new List<ElementId>();
		internal readonly Dictionary<Definition, Binding> Bindings = new Dictionary<Definition, Binding>();

		internal Document(ApplicationServices.Application application, string pathName)
		{
			Application = application;
			PathName = Path.GetFullPath(pathName);
			Settings = new Settings();
			ParameterBindings = new BindingMap(this);
		}

		public string PathName { get; private set; }
		public View ActiveView { get; set; }
		public Element SiteLocation { get { return null; } }
		public Settings Settings { get; }
		public BindingMap ParameterBindings { get; }
		public bool IsValidObject { get; private set; } = true;

		public Element GetElement(ElementId id)
		{
			return id != null && Elements.TryGetValue(id.IntegerValue, out Element element) ? element : null;
		}

		/// <summary>Raises DocumentSaved (the stand-in never writes the model file).</summary>
		public bool Save() { Application.RaiseSaved(this); return true; }

		/// <summary>Copies the model file to the new path, which becomes the document's path, and raises DocumentSavedAs.</summary>
		public void SaveAs(string filepath)
		{
			File.Copy(PathName, filepath, true);
			PathName = Path.GetFullPath(filepath);
			Application.RaiseSavedAs(this);
		}

		/// <summary>Raises DocumentClosing; the document is then no longer valid.</summary>
		public bool Close(bool saveModified)
		{
			Application.RaiseClosing(this);
			IsValidObject = false;
			if (Application.ActiveUIDocument != null && Application.ActiveUIDocument.Document == this) Application.ActiveUIDocument = null;
			return true;
		}

		/// <summary>Stand-in only: reads the model file again, as a user's edit of the model, and raises DocumentChanged
		/// with the ids added, modified (their record in the file changed) and deleted.</summary>
		public void Reload()
		{
			var previous = Elements;
			Elements = new SortedDictionary<int, Element>();
			ModelLoader.Load(this);
			var added = Elements.Keys.Where(id => !previous.ContainsKey(id)).Select(id => new ElementId(id)).ToList();
			var deleted = previous.Keys.Where(id => !Elements.ContainsKey(id)).Select(id => new ElementId(id)).ToList();
			var modified = Elements.Where(e => previous.TryGetValue(e.Key, out Element old) && old.Record != e.Value.Record).Select(e => new ElementId(e.Key)).ToList();
			Application.RaiseChanged(new DocumentChangedEventArgs(this, added, modified, deleted));
		}

		/// <summary>Elements shown in a view: model elements (with geometry) not hidden in it and not outside its section box.</summary>
		internal bool IsVisibleIn(Element element, View view)
		{
			if (view == null || element is ElementType || element.GetBoundingBox() == null) return false;
			return !view.HiddenIds.Contains(element.Id.IntegerValue) && element.get_BoundingBox(view) != null;
		}
	}

	public class Settings
	{
		internal Settings() { Categories = new Categories(); }
		public Categories Categories { get; }
	}

	public class Categories
	{
		readonly Dictionary<BuiltInCategory, Category> m_categories = new Dictionary<BuiltInCategory, Category>();

		public Category get_Item(BuiltInCategory category)
		{
			if (!m_categories.TryGetValue(category, out Category result))
				m_categories[category] = result = new Category(new ElementId((int)category), Category.LabelFor(category.ToString().Replace("OST_", "")));
			return result;
		}

		[IndexerName("CategoryItem")]
		public Category this[BuiltInCategory category] { get { return get_Item(category); } }
	}

	public class Category
	{
		internal Category(ElementId id, string name) { Id = id; Name = name; }

		public ElementId Id { get; }
		public string Name { get; }

		/// <summary>"LightingFixtures" becomes "Lighting Fixtures".</summary>
		internal static string LabelFor(string name) { return System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " "); }
	}

	public class Element
	{
		internal Document Document;
		internal string Name0 = string.Empty;
		internal ElementId TypeId = ElementId.InvalidElementId;
		internal List<Parameter> Parameters = new List<Parameter>();
		internal List<Mesh> Meshes = new List<Mesh>();
		internal string Record = string.Empty;

		public ElementId Id { get; internal set; }
		public virtual string Name { get { return Name0; } }
		public Category Category { get; internal set; }
		public ElementId GroupId { get { return ElementId.InvalidElementId; } }
		public bool Pinned { get; set; }

		public ElementId GetTypeId() { return TypeId; }

		/// <summary>The model box (view null), or the part of it inside the view's section box; null when nothing is shown.</summary>
		public BoundingBoxXYZ get_BoundingBox(View view)
		{
			BoundingBoxXYZ box = GetBoundingBox();
			if (box == null || view == null) return box;
			if (view.HiddenIds.Contains(Id.IntegerValue)) return null;
			if (!(view is View3D view3D) || !view3D.IsSectionBoxActive) return box;
			BoundingBoxXYZ section = view3D.GetSectionBox();
			var min = new XYZ(Math.Max(box.Min.X, section.Min.X), Math.Max(box.Min.Y, section.Min.Y), Math.Max(box.Min.Z, section.Min.Z));
			var max = new XYZ(Math.Min(box.Max.X, section.Max.X), Math.Min(box.Max.Y, section.Max.Y), Math.Min(box.Max.Z, section.Max.Z));
			return min.X > max.X || min.Y > max.Y || min.Z > max.Z ? null : new BoundingBoxXYZ { Min = min, Max = max };
		}

		public Parameter get_Parameter(BuiltInParameter parameter)
		{
			return GetOrderedParameters().FirstOrDefault(p => p.BuiltIn == parameter && parameter != BuiltInParameter.INVALID);
		}

		public Parameter LookupParameter(string name)
		{
			return GetOrderedParameters().FirstOrDefault(p => p.Definition.Name == name);
		}

		/// <summary>The element's parameters, with those bound to its category (BindingMap.Insert) added on first use.</summary>
		public IList<Parameter> GetOrderedParameters()
		{
			if (Category != null && Document != null)
			{
				foreach (var binding in Document.Bindings)
				{
					if ((binding.Value is TypeBinding) == (this is ElementType) && binding.Value.Categories.Contains(Category)
						&& !Parameters.Any(p => p.Definition == binding.Key))
						Parameters.Add(new Parameter(binding.Key, null));
				}
			}
			return Parameters.AsReadOnly();
		}

		internal virtual IEnumerable<XYZ> WorldPoints() { return Meshes.SelectMany(m => m.Points); }

		internal BoundingBoxXYZ GetBoundingBox()
		{
			var points = WorldPoints().ToList();
			if (points.Count == 0) return null;
			return new BoundingBoxXYZ
			{
				Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
				Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
			};
		}
	}

	/// <summary>A triangle mesh of one material: what CustomExporter hands over as a PolymeshTopology.</summary>
	internal class Mesh
	{
		internal ElementId MaterialId = ElementId.InvalidElementId;
		internal List<XYZ> Points = new List<XYZ>();
		internal List<UV> UVs = new List<UV>();
		internal List<PolymeshFacet> Facets = new List<PolymeshFacet>();
	}

	public abstract class ElementType : Element
	{
	}

	public class Material : Element
	{
		public Color Color { get; internal set; } = new Color(127, 127, 127);
		public int Transparency { get; internal set; }
		public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
	}

	public class Color
	{
		public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }
		public bool IsValid { get { return true; } }
	}

	public class AppearanceAssetElement : Element
	{
		internal Visual.Asset Asset;
		public Visual.Asset GetRenderingAsset() { return Asset; }
	}

	public class Family : Element
	{
	}

	public class FamilySymbol : ElementType
	{
		/// <summary>Position of the light the symbol holds (symbol coordinates), or null.</summary>
		internal XYZ LightPosition;

		public Family Family { get; internal set; }
	}

	public class FamilyInstance : Element
	{
		internal Transform Transform = Transform.Identity;

		public FamilySymbol Symbol { get { return Document.GetElement(TypeId) as FamilySymbol; } }

		internal override IEnumerable<XYZ> WorldPoints()
		{
			return Symbol == null ? Enumerable.Empty<XYZ>() : Symbol.Meshes.SelectMany(m => m.Points).Select(p => Transform.OfPoint(p));
		}
	}

	public class Wall : Element
	{
		public bool IsStackedWallMember { get { return false; } }
		public ElementId StackedWallOwnerId { get { return ElementId.InvalidElementId; } }
	}

	public class SunAndShadowSettings : Element { }
	public class ImportInstance : Element { }

	public class RevitLinkInstance : Element
	{
		internal Transform Transform = Transform.Identity;
		public Transform GetTransform() { return new Transform(Transform); }
	}

	public class RevitLinkType : ElementType
	{
		public ElementId GetParentId() { return ElementId.InvalidElementId; }
	}

	public class View : Element
	{
		internal HashSet<int> HiddenIds = new HashSet<int>();

		public ViewType ViewType { get; internal set; }
		public ElementId ViewTemplateId { get { return ElementId.InvalidElementId; } }
		public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
		public bool CanModifyDetailLevel() { return true; }
		public bool HasDetailLevel() { return true; }
	}

	public class View3D : View
	{
		internal ViewOrientation3D Orientation;
		internal BoundingBoxXYZ SectionBox;

		public View3D() { ViewType = ViewType.ThreeD; }

		public bool IsTemplate { get { return false; } }
		public string ViewName { get { return Name; } }
		public bool IsSectionBoxActive { get { return SectionBox != null; } }
		public BoundingBoxXYZ GetSectionBox() { return SectionBox; }
		public ViewOrientation3D GetOrientation() { return Orientation; }
	}

	public class ViewOrientation3D
	{
		public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
		{
			EyePosition = eyePosition; UpDirection = upDirection; ForwardDirection = forwardDirection;
		}

		public XYZ EyePosition { get; }
		public XYZ ForwardDirection { get; }
		public XYZ UpDirection { get; }
	}

	// Parameters

	public class Parameter
	{
		internal object Value;
		internal BuiltInParameter BuiltIn = BuiltInParameter.INVALID;

		internal Parameter(Definition definition, object value) { Definition = definition; Value = value; }

		public Definition Definition { get; }
		public bool HasValue { get { return Value != null; } }

		public StorageType StorageType
		{
			get
			{
				switch (Definition.ParameterType)
				{
					case ParameterType.Text: return StorageType.String;
					case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
					case ParameterType.Number: case ParameterType.Length: return StorageType.Double;
					default: return Value is ElementId ? StorageType.ElementId : StorageType.None;
				}
			}
		}

		public int AsInteger() { return Value is int i ? i : 0; }
		public string AsString() { return Value as string; }
		public ElementId AsElementId() { return Value as ElementId ?? ElementId.InvalidElementId; }

		public string AsValueString()
		{
			if (Value is double d) return Definition.ParameterType == ParameterType.Length ? d.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "'" : d.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (Definition.ParameterType == ParameterType.YesNo) return AsInteger() != 0 ? "Yes" : "No";
			return Value?.ToString();
		}
	}

	public class Definition
	{
		internal Definition(string name, ParameterType type, BuiltInParameterGroup group) { Name = name; ParameterType = type; ParameterGroup = group; }

		public string Name { get; }
		public BuiltInParameterGroup ParameterGroup { get; }
		public ParameterType ParameterType { get; }
	}

	public class ExternalDefinition : Definition
	{
		internal ExternalDefinition(string name, ParameterType type, Guid guid) : base(name, type, BuiltInParameterGroup.INVALID) { GUID = guid; }
		public Guid GUID { get; }
		public bool Visible { get; internal set; } = true;
	}

	public class ExternalDefinitionCreationOptions
	{
		public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
		public string Name { get; set; }
		public ParameterType Type { get; set; }
		public bool Visible { get; set; } = true;
	}

	/// <summary>A shared parameter file in Revit's tab-separated text format (*META, *GROUP, *PARAM records).</summary>
	public class DefinitionFile
	{
		internal readonly string FileName;

		internal DefinitionFile(string fileName)
		{
			FileName = fileName;
			Groups = new DefinitionGroups(this);
			var groups = new Dictionary<string, DefinitionGroup>();
			foreach (var fields in File.ReadAllLines(fileName).Select(l => l.Split('\t')))
			{
				if (fields[0] == "GROUP" && fields.Length > 2) groups[fields[1]] = Groups.Add(fields[2]);
				else if (fields[0] == "PARAM" && fields.Length > 5 && groups.ContainsKey(fields[5]))
					groups[fields[5]].Definitions.Add(new ExternalDefinition(fields[2], ToParameterType(fields[3]), new Guid(fields[1])));
			}
		}

		public DefinitionGroups Groups { get; }

		internal void Write()
		{
			var lines = new List<string> { "# This is a Revit shared parameter file.", "# Do not edit manually.", "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME" };
			var groups = Groups.ToList();
			lines.AddRange(groups.Select((g, i) => "GROUP\t" + (i + 1) + "\t" + g.Name));
			lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
			for (int i = 0; i < groups.Count; i++)
				foreach (ExternalDefinition definition in groups[i].Definitions)
					lines.Add("PARAM\t" + definition.GUID + "\t" + definition.Name + "\t" + ToDataType(definition.ParameterType) + "\t\t" + (i + 1) + "\t" + (definition.Visible ? 1 : 0) + "\t\t1");
			File.WriteAllLines(FileName, lines);
		}

		static string ToDataType(ParameterType type) { return type == ParameterType.Text ? "TEXT" : type.ToString().ToUpperInvariant(); }
		static ParameterType ToParameterType(string dataType) { return dataType == "TEXT" ? ParameterType.Text : Enum.TryParse(dataType, true, out ParameterType t) ? t : ParameterType.Invalid; }
	}

	public class DefinitionGroups : IEnumerable<DefinitionGroup>
	{
		readonly DefinitionFile m_file;
		readonly List<DefinitionGroup> m_groups = new List<DefinitionGroup>();

		internal DefinitionGroups(DefinitionFile file) { m_file = file; }

		internal DefinitionGroup Add(string name) { var group = new DefinitionGroup(m_file, name); m_groups.Add(group); return group; }

		public DefinitionGroup Create(string name)
		{
			if (m_groups.Any(g => g.Name == name)) throw new ArgumentException("The group already exists: " + name);
			var group = Add(name);
			m_file.Write();
			return group;
		}

		public IEnumerator<DefinitionGroup> GetEnumerator() { return m_groups.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class DefinitionGroup
	{
		internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file); }
		public string Name { get; }
		public Definitions Definitions { get; }
	}

	public class Definitions : IEnumerable<Definition>
	{
		readonly DefinitionFile m_file;
		readonly List<Definition> m_definitions = new List<Definition>();

		internal Definitions(DefinitionFile file) { m_file = file; }

		internal void Add(Definition definition) { m_definitions.Add(definition); }

		public Definition Create(ExternalDefinitionCreationOptions options)
		{
			if (m_definitions.Any(d => d.Name == options.Name)) throw new ArgumentException("The definition already exists: " + options.Name);
			var definition = new ExternalDefinition(options.Name, options.Type, Guid.NewGuid()) { Visible = options.Visible };
			m_definitions.Add(definition);
			m_file.Write();
			return definition;
		}

		public IEnumerator<Definition> GetEnumerator() { return m_definitions.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public abstract class Binding
	{
		internal Binding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
		public CategorySet Categories { get; }
	}

	public class InstanceBinding : Binding { internal InstanceBinding(CategorySet categories) : base(categories) { } }
	public class TypeBinding : Binding { internal TypeBinding(CategorySet categories) : base(categories) { } }

	public class BindingMap
	{
		readonly Document m_document;

		internal BindingMap(Document document) { m_document = document; }

		/// <summary>Binds the parameter to the binding's categories: their elements (instance) or types (type binding) then have it.</summary>
		public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
		{
			if (key == null || item == null) throw new ArgumentNullException(key == null ? "key" : "item");
			if (m_document.Bindings.Keys.Any(d => d.Name == key.Name)) return false;
			m_document.Bindings.Add(key, item);
			return true;
		}
	}

	public class CategorySet : IEnumerable<Category>
	{
		readonly List<Category> m_categories = new List<Category>();

		public int Size { get { return m_categories.Count; } }
		public bool Insert(Category category) { if (Contains(category)) return false; m_categories.Add(category); return true; }
		public bool Contains(Category category) { return m_categories.Any(c => c.Id == category.Id); }
		public IEnumerator<Category> GetEnumerator() { return m_categories.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ElementSet
	{
	}

	public static class LabelUtils
	{
		public static string GetLabelFor(BuiltInParameterGroup parameterGroup)
		{
			switch (parameterGroup)
			{
				case BuiltInParameterGroup.INVALID: return "Other";
				case BuiltInParameterGroup.PG_GEOMETRY: return "Dimensions";
				case BuiltInParameterGroup.PG_MATERIALS: return "Materials and Finishes";
				default: return Category.LabelFor(parameterGroup.ToString().Substring(3).Replace("_", " ").ToLowerInvariant());
			}
		}
	}

	public static class UnitUtils
	{
		/// <summary>Internal units are decimal feet.</summary>
		public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit)
		{
			switch (displayUnit)
			{
				case DisplayUnitType.DUT_METERS: return value / 0.3048;
				case DisplayUnitType.DUT_CENTIMETERS: return value / 30.48;
				case DisplayUnitType.DUT_MILLIMETERS: return value / 304.8;
				case DisplayUnitType.DUT_DECIMAL_INCHES: return value / 12.0;
				default: return value;
			}
		}
	}

	// Collector and transactions

	public class FilteredElementCollector : IEnumerable<Element>
	{
		IEnumerable<Element> m_elements;

		public FilteredElementCollector(Document document) { m_elements = document.Elements.Values.ToList(); }

		/// <summary>The elements shown in the view.</summary>
		public FilteredElementCollector(Document document, ElementId viewId)
		{
			var view = document.GetElement(viewId) as View;
			m_elements = document.Elements.Values.Where(e => document.IsVisibleIn(e, view)).ToList();
		}

		public FilteredElementCollector OfClass(Type type) { m_elements = m_elements.Where(e => type.IsInstanceOfType(e)).ToList(); return this; }
		public FilteredElementCollector OfCategory(BuiltInCategory category) { m_elements = m_elements.Where(e => e.Category != null && e.Category.Id.IntegerValue == (int)category).ToList(); return this; }
		public FilteredElementCollector WhereElementIsNotElementType() { m_elements = m_elements.Where(e => !(e is ElementType)).ToList(); return this; }
		public Element FirstElement() { return m_elements.FirstOrDefault(); }
		public IList<Element> ToElements() { return m_elements.ToList(); }
		public IEnumerator<Element> GetEnumerator() { return m_elements.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class Transaction : IDisposable
	{
		public Transaction(Document document) { }
		public void Start(string name) { }
		public void Commit() { }
		public void RollBack() { }
		public void Dispose() { }
	}

	public class TransactionGroup : IDisposable
	{
		public TransactionGroup(Document document) { }
		public void Start(string name) { }
		public void RollBack() { }
		public void Assimilate() { }
		public void Dispose() { }
	}
}
