// Stand-in of the Revit API: geometry (XYZ, UV, Transform, BoundingBoxXYZ) and the custom export
// (CustomExporter walks a 3D view's elements and calls the export context in Revit's order).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class XYZ
	{
		public XYZ() { }
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

		public double X { get; }
		public double Y { get; }
		public double Z { get; }

		public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		internal XYZ Multiply(double f) { return new XYZ(X * f, Y * f, Z * f); }

		/// <summary>A new unit vector; this one is left unchanged.</summary>
		public XYZ Normalize()
		{
			double length = Math.Sqrt(X * X + Y * Y + Z * Z);
			return length == 0 ? new XYZ(X, Y, Z) : Multiply(1 / length);
		}

		public XYZ CrossProduct(XYZ v) { return new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }

		public bool IsAlmostEqualTo(XYZ v) { return Math.Abs(X - v.X) < 1e-9 && Math.Abs(Y - v.Y) < 1e-9 && Math.Abs(Z - v.Z) < 1e-9; }

		public override string ToString() { return FormattableString.Invariant($"({X}, {Y}, {Z})"); }
	}

	public class UV
	{
		public UV() { }
		public UV(double u, double v) { U = u; V = v; }

		public double U { get; }
		public double V { get; }
	}

	public class Transform
	{
		Transform(XYZ basisX, XYZ basisY, XYZ basisZ, XYZ origin) { BasisX = basisX; BasisY = basisY; BasisZ = basisZ; Origin = origin; }

		public Transform(Transform source) : this(source.BasisX, source.BasisY, source.BasisZ, source.Origin) { }

		public static Transform Identity { get { return new Transform(new XYZ(1, 0, 0), new XYZ(0, 1, 0), new XYZ(0, 0, 1), new XYZ()); } }

		/// <summary>A rotation of angle (radians) about Z, then a move to origin.</summary>
		internal static Transform Create(XYZ origin, double angle)
		{
			return new Transform(new XYZ(Math.Cos(angle), Math.Sin(angle), 0), new XYZ(-Math.Sin(angle), Math.Cos(angle), 0), new XYZ(0, 0, 1), origin);
		}

		public XYZ BasisX { get; set; }
		public XYZ BasisY { get; set; }
		public XYZ BasisZ { get; set; }
		public XYZ Origin { get; set; }

		/// <summary>
		/// OfVector and OfPoint are internal here, so add-in code cannot call them, unlike Revit,
		/// where Transform.OfPoint and OfVector are public.
		/// </summary>
		internal XYZ OfVector(XYZ v) { return BasisX.Multiply(v.X) + BasisY.Multiply(v.Y) + BasisZ.Multiply(v.Z); }
		internal XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

		/// <summary>This transform applied after the right one (this * right).</summary>
		internal Transform Multiply(Transform right) { return new Transform(OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ), OfPoint(right.Origin)); }

		public bool AlmostEqual(Transform right)
		{
			return BasisX.IsAlmostEqualTo(right.BasisX) && BasisY.IsAlmostEqualTo(right.BasisY) && BasisZ.IsAlmostEqualTo(right.BasisZ) && Origin.IsAlmostEqualTo(right.Origin);
		}
	}

	public class BoundingBoxXYZ
	{
		public XYZ Min { get; set; } = new XYZ();
		public XYZ Max { get; set; } = new XYZ();
		public Transform Transform { get; set; } = Transform.Identity;
	}

	/// <summary>
	/// Only Size and enumeration here; Revit's DoubleArray also has an indexer to read a value by
	/// position.
	/// </summary>
	public class DoubleArray : IEnumerable
	{
		readonly double[] m_values;
		internal DoubleArray(params double[] values) { m_values = values; }
		public int Size { get { return m_values.Length; } }
		public IEnumerator GetEnumerator() { return m_values.GetEnumerator(); }
	}

	public enum RenderNodeAction { Proceed = 0, Skip = 1 }

	public interface IExportContext
	{
		bool Start();
		void Finish();
		bool IsCanceled();
		RenderNodeAction OnViewBegin(ViewNode node);
		void OnViewEnd(ElementId elementId);
		RenderNodeAction OnElementBegin(ElementId elementId);
		void OnElementEnd(ElementId elementId);
		RenderNodeAction OnInstanceBegin(InstanceNode node);
		void OnInstanceEnd(InstanceNode node);
		RenderNodeAction OnLinkBegin(LinkNode node);
		void OnLinkEnd(LinkNode node);
		RenderNodeAction OnFaceBegin(FaceNode node);
		void OnFaceEnd(FaceNode node);
		void OnRPC(RPCNode node);
		void OnLight(LightNode node);
		void OnMaterial(MaterialNode node);
		void OnPolymesh(PolymeshTopology node);
	}

	public interface IModelExportContext : IExportContext
	{
		RenderNodeAction OnCurve(CurveNode node);
		RenderNodeAction OnPolyline(PolylineNode node);
		RenderNodeAction OnPoint(PointNode node);
		void OnLineSegment(LineSegment segment);
		void OnPolylineSegments(PolylineSegments segments);
		void OnText(TextNode node);
	}

	public abstract class RenderNode
	{
		public string NodeName { get; internal set; } = string.Empty;
	}

	/// <summary>
	/// Carries no data here, unlike Revit's CameraInfo, which reports whether the view is
	/// perspective and its extents.
	/// </summary>
	public class CameraInfo { internal CameraInfo() { } }

	public class ViewNode : RenderNode
	{
		readonly CameraInfo m_camera = new CameraInfo();
		internal ViewNode(ElementId viewId) { ViewId = viewId; }
		public ElementId ViewId { get; }
		public int LevelOfDetail { get; set; } = -1;
		public CameraInfo GetCameraInfo() { return m_camera; }
	}

	public class InstanceNode : RenderNode
	{
		readonly ElementId m_symbolId;
		readonly Transform m_transform;
		internal InstanceNode(string name, ElementId symbolId, Transform transform) { NodeName = name; m_symbolId = symbolId; m_transform = transform; }
		public ElementId GetSymbolId() { return m_symbolId; }
		public Transform GetTransform() { return new Transform(m_transform); }
	}

	public class LinkNode : InstanceNode
	{
		readonly Document m_document;
		internal LinkNode(string name, ElementId typeId, Transform transform, Document document) : base(name, typeId, transform) { m_document = document; }
		public Document GetDocument() { return m_document; }
	}

	public class LightNode : RenderNode
	{
		readonly Transform m_transform;
		internal LightNode(string name, Transform transform) { NodeName = name; m_transform = transform; }
		/// <summary>The light's place in its instance's coordinates.</summary>
		public Transform GetTransform() { return new Transform(m_transform); }
	}

	public class RPCNode : RenderNode
	{
		readonly Transform m_transform;
		readonly Visual.Asset m_asset;
		internal RPCNode(string name, Transform transform, Visual.Asset asset) { NodeName = name; m_transform = transform; m_asset = asset; }
		public Transform GetTransform() { return new Transform(m_transform); }
		public Visual.Asset GetAsset() { return m_asset; }
	}

	/// <summary>
	/// Only MaterialId here; Revit's MaterialNode also gives the colour, transparency and
	/// appearance asset.
	/// </summary>
	public class MaterialNode : RenderNode
	{
		internal MaterialNode(ElementId materialId) { MaterialId = materialId; }
		public ElementId MaterialId { get; }
	}

	/// <summary>
	/// No normals here, unlike Revit's PolymeshTopology, which also offers GetNormals.
	/// </summary>
	public class PolymeshTopology
	{
		readonly Mesh m_mesh;
		internal PolymeshTopology(Mesh mesh) { m_mesh = mesh; }
		public int NumberOfPoints { get { return m_mesh.Points.Count; } }
		public int NumberOfUVs { get { return m_mesh.UVs.Count; } }
		public int NumberOfFacets { get { return m_mesh.Facets.Count; } }
		public IList<XYZ> GetPoints() { return m_mesh.Points.AsReadOnly(); }
		public IList<UV> GetUVs() { return m_mesh.UVs.AsReadOnly(); }
		public IList<PolymeshFacet> GetFacets() { return m_mesh.Facets.AsReadOnly(); }
	}

	public class PolymeshFacet
	{
		internal PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
		public int V1 { get; }
		public int V2 { get; }
		public int V3 { get; }
	}

	public class FaceNode : RenderNode { internal FaceNode() { } }
	public class CurveNode : RenderNode { internal CurveNode() { } }
	public class PolylineNode : RenderNode { internal PolylineNode() { } }
	public class PointNode : RenderNode { internal PointNode() { } }
	public class TextNode : RenderNode { internal TextNode() { } }
	public class LineSegment { internal LineSegment() { } }
	public class PolylineSegments { internal PolylineSegments() { } }

	public class CustomExporter
	{
		readonly Document m_document;
		readonly IExportContext m_context;

		public CustomExporter(Document document, IExportContext context) { m_document = document; m_context = context; }

		public bool ShouldStopOnError { get; set; } = true;
		public bool IncludeGeometricObjects { get; set; } = true;

		/// <summary>Walks the elements shown in the view (ascending ids) and calls the context in Revit's order:
		/// Start, OnViewBegin, per element OnElementBegin [materials, meshes, instances, lights] OnElementEnd, OnViewEnd, Finish.
		/// Faces and curves are not delivered (as with IncludeGeometricObjects false); polymeshes are.</summary>
		public void Export(View3D view)
		{
			if (!m_context.Start())
			{
				m_context.Finish();
				return;
			}
			if (m_context.OnViewBegin(new ViewNode(view.Id)) == RenderNodeAction.Proceed)
			{
				// OnLinkBegin, OnLinkEnd and OnRPC are never called here, unlike Revit, which
				// reports linked models and RPC content; ShouldStopOnError is never read.
				foreach (Element element in new FilteredElementCollector(m_document, view.Id).WhereElementIsNotElementType())
				{
					if (m_context.IsCanceled()) break;
					if (m_context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
					{
						if (element is FamilyInstance instance)
						{
							var symbol = instance.Symbol;
							var node = new InstanceNode(instance.Name, symbol.Id, instance.Transform);
							if (m_context.OnInstanceBegin(node) == RenderNodeAction.Proceed)
							{
								ExportMeshes(symbol.Meshes);
								if (symbol.LightPosition != null)
									m_context.OnLight(new LightNode(symbol.Name, Transform.Create(symbol.LightPosition, 0)));
							}
							m_context.OnInstanceEnd(node);
						}
						else
						{
							ExportMeshes(element.Meshes);
						}
					}
					m_context.OnElementEnd(element.Id);
				}
			}
			m_context.OnViewEnd(view.Id);
			m_context.Finish();
		}

		void ExportMeshes(IEnumerable<Mesh> meshes)
		{
			ElementId current = null;
			foreach (Mesh mesh in meshes)
			{
				if (mesh.MaterialId != current)
					m_context.OnMaterial(new MaterialNode(current = mesh.MaterialId));
				m_context.OnPolymesh(new PolymeshTopology(mesh));
			}
		}
	}
}
