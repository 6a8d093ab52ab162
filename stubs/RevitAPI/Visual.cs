// Stand-in of the Revit API: Autodesk.Revit.DB.Visual rendering assets of materials
// (an asset's properties, connected assets such as a unified bitmap texture). Each property class has one public Value.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
	public enum AssetPropertyType { Unknown = 0, Boolean = 1, Enumeration = 2, Integer = 3, Float = 4, Double1 = 5, Double2 = 6, Double3 = 7, Double4 = 8, Double44 = 9, String = 11, Time = 12, Distance = 14, Asset = 15, Reference = 16, List = 19 }
	public enum AssetType { Appearance = 4 }

	public class AssetProperty
	{
		internal readonly List<AssetProperty> Connected = new List<AssetProperty>();

		internal AssetProperty(string name, AssetPropertyType type) { Name = name; Type = type; }

		public string Name { get; }
		public AssetPropertyType Type { get; }
		public int NumberOfConnectedProperties { get { return Connected.Count; } }
		public AssetProperty GetConnectedProperty(int index) { return Connected[index]; }
		public IList<AssetProperty> GetAllConnectedProperties() { return Connected.ToList(); }
	}

	public class Asset : AssetProperty
	{
		internal readonly List<AssetProperty> Properties = new List<AssetProperty>();

		internal Asset(string name, string libraryName, params AssetProperty[] properties) : base(name, AssetPropertyType.Asset)
		{
			LibraryName = libraryName;
			Properties.AddRange(properties);
		}

		public string LibraryName { get; }
		/// <summary>
		/// Always Appearance here, whatever the asset; Revit reports the asset's own type.
		/// </summary>
		public AssetType AssetType { get { return AssetType.Appearance; } }
		public int Size { get { return Properties.Count; } }
		public AssetProperty this[int index] { get { return Properties[index]; } }
		public AssetProperty this[string name] { get { return FindByName(name); } }
		public AssetProperty Get(int index) { return Properties[index]; }
		public AssetProperty FindByName(string name) { return Properties.FirstOrDefault(p => p.Name == name); }
	}

	public class AssetPropertyString : AssetProperty
	{
		internal AssetPropertyString(string name, string value) : base(name, AssetPropertyType.String) { Value = value; }
		public string Value { get; }
	}

	public class AssetPropertyDouble : AssetProperty
	{
		internal AssetPropertyDouble(string name, double value, AssetPropertyType type = AssetPropertyType.Double1) : base(name, type) { Value = value; }
		public double Value { get; }
	}

	/// <summary>A length; Value is in DisplayUnitType units.</summary>
	public class AssetPropertyDistance : AssetPropertyDouble
	{
		internal AssetPropertyDistance(string name, double value, DisplayUnitType unit) : base(name, value, AssetPropertyType.Distance) { DisplayUnitType = unit; }
		public DisplayUnitType DisplayUnitType { get; }
	}

	public class AssetPropertyFloat : AssetProperty
	{
		internal AssetPropertyFloat(string name, float value) : base(name, AssetPropertyType.Float) { Value = value; }
		public float Value { get; }
	}

	public class AssetPropertyInteger : AssetProperty
	{
		internal AssetPropertyInteger(string name, int value) : base(name, AssetPropertyType.Integer) { Value = value; }
		public int Value { get; }
	}

	public class AssetPropertyBoolean : AssetProperty
	{
		internal AssetPropertyBoolean(string name, bool value) : base(name, AssetPropertyType.Boolean) { Value = value; }
		public bool Value { get; }
	}

	public class AssetPropertyEnum : AssetProperty
	{
		internal AssetPropertyEnum(string name, int value) : base(name, AssetPropertyType.Enumeration) { Value = value; }
		public int Value { get; }
	}

	public class AssetPropertyTime : AssetProperty
	{
		internal AssetPropertyTime(string name, DateTime value) : base(name, AssetPropertyType.Time) { Value = value; }
		public DateTime Value { get; }
	}

	public class AssetPropertyDoubleArray2d : AssetProperty
	{
		internal AssetPropertyDoubleArray2d(string name, double u, double v) : base(name, AssetPropertyType.Double2) { Value = new DoubleArray(u, v); }
		public DoubleArray Value { get; }
	}

	public class AssetPropertyDoubleMatrix44 : AssetProperty
	{
		internal AssetPropertyDoubleMatrix44(string name, params double[] values) : base(name, AssetPropertyType.Double44) { Value = new DoubleArray(values); }
		public DoubleArray Value { get; }
	}

	public class AssetPropertyDoubleArray3d : AssetProperty
	{
		readonly double[] m_values;
		internal AssetPropertyDoubleArray3d(string name, double x, double y, double z) : base(name, AssetPropertyType.Double3) { m_values = new[] { x, y, z }; }
		/// <summary>
		/// Only doubles here; Revit's AssetPropertyDoubleArray3d also offers GetValueAsXYZ.
		/// </summary>
		public IList<double> GetValueAsDoubles() { return m_values.ToList(); }
	}

	/// <summary>A colour: red, green, blue, alpha in 0..1.</summary>
	public class AssetPropertyDoubleArray4d : AssetProperty
	{
		readonly double[] m_values;
		internal AssetPropertyDoubleArray4d(string name, double r, double g, double b, double a) : base(name, AssetPropertyType.Double4) { m_values = new[] { r, g, b, a }; }
		/// <summary>
		/// Only doubles here; Revit's AssetPropertyDoubleArray4d also offers GetValueAsColor.
		/// </summary>
		public IList<double> GetValueAsDoubles() { return m_values.ToList(); }
	}

	public class AssetPropertyReference : AssetProperty
	{
		internal AssetPropertyReference(string name) : base(name, AssetPropertyType.Reference) { }
	}

	public class AssetPropertyList : AssetProperty
	{
		readonly List<AssetProperty> m_values;
		internal AssetPropertyList(string name, params AssetProperty[] values) : base(name, AssetPropertyType.List) { m_values = values.ToList(); }
		public IList<AssetProperty> GetValue() { return m_values.ToList(); }
	}
}
