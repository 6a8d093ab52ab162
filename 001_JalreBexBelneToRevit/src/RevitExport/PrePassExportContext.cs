/*
 * Walks a Revit view as a pre-pass and records which exportable entities exist, without emitting
 * geometry. Revit drives the callbacks: Start, then nested element, instance, link, light and RPC
 * callbacks, then OnViewEnd and Finish. Each entity found gets an Int64 key from
 * PackedKeyIndex.Pack (entity kind, integer id, instance index), stored with a display name in
 * names. Finish compares these keys with the set the DocumentCache held for the root document, and
 * stores both the new set and the keys that disappeared. Stacks track the current document,
 * element and selection so that nested links are handled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitExport
{
  internal class PrePassExportContext : Autodesk.Revit.DB.IModelExportContext, Autodesk.Revit.DB.IExportContext
  {
    /// <summary>
    /// Per-occurrence counter used in keys; reset to instanceBase at each element, then bumped by
    /// every instance, light and RPC node under it.
    /// </summary>
    private int instanceIndex;
    private Autodesk.Revit.UI.UIDocument uiDocument;
    private Autodesk.Revit.DB.Document rootDocument;
    private SceneExport.SceneExporter exporter;
    private JalreBex.BelneTo.Revit.ExportSettings settings;
    /// <summary>
    /// Static, so it outlives one export: per root document, maps a link instance id to the
    /// instanceBase it was first given, so later exports reuse the same base.
    /// </summary>
    private static Dictionary<Autodesk.Revit.DB.Document, Dictionary<int, int>> linkOffsets = new Dictionary<Autodesk.Revit.DB.Document, Dictionary<int, int>>();
    /// <summary>
    /// Keys found in this pass mapped to display names; adds are guarded so the first name seen for
    /// a key wins.
    /// </summary>
    private System.Collections.Generic.Dictionary<System.Int64, System.String> names;
    /// <summary>
    /// Holds the names map of the most recent finished pass.
    /// </summary>
    private static System.Collections.Generic.Dictionary<System.Int64, System.String> lastNames = new System.Collections.Generic.Dictionary<System.Int64, System.String>();
    /// <summary>
    /// Camera elements met during traversal; OnViewEnd matches 3D views against them in Update
    /// state.
    /// </summary>
    private System.Collections.Generic.HashSet<Autodesk.Revit.DB.ElementId> cameraElementIds;
    /// <summary>
    /// Root document at the bottom, one linked document pushed per OnLinkBegin and popped in
    /// OnLinkEnd.
    /// </summary>
    private System.Collections.Generic.Stack<Autodesk.Revit.DB.Document> documentStack;
    private System.Collections.Generic.Stack<Autodesk.Revit.DB.ElementId> elementStack;
    /// <summary>
    /// Base for instanceIndex, raised per link so keys from different link occurrences don't
    /// collide.
    /// </summary>
    private int instanceBase;
    /// <summary>
    /// Element whose subtree is exported whole in SelectedOnly mode; while set, descendants skip
    /// the selection test.
    /// </summary>
    private Autodesk.Revit.DB.ElementId activeSelectionId;
    /// <summary>
    /// First element seen that was passed over by the selection or skip test.
    /// </summary>
    private Autodesk.Revit.DB.ElementId firstElementId;
    /// <summary>
    /// One selected-id collection per document level in SelectedOnly mode, kept in step with
    /// documentStack.
    /// </summary>
    private System.Collections.Generic.Stack<System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId>> selectionStack;
    /// <summary>
    /// Culture saved in Start and restored in Finish.
    /// </summary>
    private System.Globalization.CultureInfo previousCulture;

    /// <summary>
    /// Element being visited, or InvalidElementId between elements, which then ends up in light and
    /// RPC keys.
    /// </summary>
    private Autodesk.Revit.DB.ElementId CurrentElementId
    {
      get
      {
        if (elementStack.Count > 0)
        {
          return elementStack.Peek();
        }

        return Autodesk.Revit.DB.ElementId.InvalidElementId;
      }
    }

    private Autodesk.Revit.DB.Element CurrentElement
    {
      get
      {
        return documentStack.Peek().GetElement(CurrentElementId);
      }
    }

    /// <summary>
    /// The root document is pushed first, so every later Peek has a document even before any link
    /// is entered.
    /// </summary>
    internal PrePassExportContext(Autodesk.Revit.ApplicationServices.Application application, SceneExport.SceneExporter sceneExporter, Autodesk.Revit.UI.UIDocument uiDoc, SceneImport.SceneImporter importer, Autodesk.Revit.DB.Document document, JalreBex.BelneTo.Revit.ExportSettings exportSettings)
    {
      names = new System.Collections.Generic.Dictionary<System.Int64, System.String>();
      cameraElementIds = new System.Collections.Generic.HashSet<Autodesk.Revit.DB.ElementId>();
      documentStack = new System.Collections.Generic.Stack<Autodesk.Revit.DB.Document>();
      elementStack = new System.Collections.Generic.Stack<Autodesk.Revit.DB.ElementId>();
      selectionStack = new System.Collections.Generic.Stack<System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId>>();
      activeSelectionId = Autodesk.Revit.DB.ElementId.InvalidElementId;
      firstElementId = Autodesk.Revit.DB.ElementId.InvalidElementId;
      rootDocument = document;
      exporter = sceneExporter;
      settings = exportSettings;
      uiDocument = uiDoc;
      documentStack.Push(document);
      // The project key prefers the site location id, then the default 3D view id, then the hash
      // of the path. instanceIndex is still 0 here.
      System.Int64 guid;
      if (document.SiteLocation != null)
      {
        guid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Project, document.SiteLocation.Id.IntegerValue, instanceIndex);
      }
      else
      {
        Autodesk.Revit.DB.View3D view = Bridge.RevitMaterialExporter.FindDefault3DView(document);
        guid = (view != null) ? PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Project, view.Id.IntegerValue, instanceIndex) : PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Project, document.PathName.GetHashCode(), instanceIndex);
      }

      if (!names.ContainsKey(guid))
      {
        names.Add(guid, document.PathName);
      }
    }

    public System.Boolean Start()
    {
      // Swaps in a culture clone with "." as decimal separator for the whole export. Finish
      // restores it, so Finish must follow Start.
      previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
      System.Globalization.CultureInfo ci = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();

      ci.NumberFormat.NumberDecimalSeparator = ".";
      System.Threading.Thread.CurrentThread.CurrentCulture = ci;

      Autodesk.Revit.DB.FilteredElementCollector collector;
      if (documentStack.Peek().ActiveView != null)
      {
        collector = new Autodesk.Revit.DB.FilteredElementCollector(documentStack.Peek(), documentStack.Peek().ActiveView.Id);
      }
      else
      {
        collector = new Autodesk.Revit.DB.FilteredElementCollector(documentStack.Peek());
      }

      collector.WhereElementIsNotElementType();
      try
      {
        // Captures the root document's selection as the bottom of selectionStack. OnElementBegin
        // and OnLinkBegin Peek it in SelectedOnly mode.
        if (settings.ExportContent == JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.SelectedOnly)
        {
          selectionStack.Push(uiDocument.Selection.GetElementIds());
        }
      }
      catch (Exception e)
      {
        Logging.Logger.LogException("MooPrePassExportContext:Start", e);
      }

      return true;
    }

    public void Finish()
    {
      // Example: cache held {A,B,C} and names has {B,C,D}. The cache gets {B,C,D} as current and
      // {A} as removed.
      System.Collections.Generic.HashSet<System.Int64> currentIds = new System.Collections.Generic.HashSet<System.Int64>();
      RevitDocumentCache.DocumentCache documentCache = RevitDocumentCache.DocumentCache.GetInstance();
      System.Collections.Generic.HashSet<System.Int64> previousIds = documentCache.GetElementIds(rootDocument);

      foreach (var kvp in names)
      {
        currentIds.Add(kvp.Key);
      }

      System.Collections.Generic.HashSet<System.Int64> removedIds = new System.Collections.Generic.HashSet<System.Int64>();

      foreach (System.Int64 previousId in previousIds)
      {
        if (!names.ContainsKey(previousId))
          removedIds.Add(previousId);
      }

      // Current keys are stored under the document on top of the stack, which is the root once all
      // links have ended.
      documentCache.SetElementIds(documentStack.Peek(), currentIds);
      documentCache.SetRemovedElementIds(rootDocument, removedIds);
      lastNames = names;
      System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
    }

    public void OnPolymesh(Autodesk.Revit.DB.PolymeshTopology CPoly)
    {
    }

    public void OnMaterial(Autodesk.Revit.DB.MaterialNode mat)
    {
    }

    /// <summary>
    /// Never requests cancellation, so Revit walks the whole view.
    /// </summary>
    public System.Boolean IsCanceled()
    {
      return false;
    }

    public Autodesk.Revit.DB.RenderNodeAction OnViewBegin(Autodesk.Revit.DB.ViewNode view)
    {
      return Autodesk.Revit.DB.RenderNodeAction.Proceed;
    }

    /// <summary>
    /// Runs after the view's elements, so cameraElementIds is complete. It scans every 3D view in
    /// the current document.
    /// </summary>
    public void OnViewEnd(Autodesk.Revit.DB.ElementId elementId)
    {
      try
      {
        Autodesk.Revit.DB.FilteredElementCollector collector = new Autodesk.Revit.DB.FilteredElementCollector(documentStack.Peek()).OfClass(typeof(Autodesk.Revit.DB.View3D));

        foreach (Autodesk.Revit.DB.Element elem in collector)
        {
          Autodesk.Revit.DB.View3D view = (Autodesk.Revit.DB.View3D)elem;

          // View templates are never recorded as cameras.
          if (view.IsTemplate)
            continue;
          System.Boolean found = false;
          // In Update state, a view counts only if a traversed camera element has the same Name or
          // ViewName. In any other state every non-template 3D view counts.
          if (exporter.GetState() == SceneExport.SceneExporter.ExportState.Update)
          {
            Autodesk.Revit.DB.Element camera = null;

            foreach (Autodesk.Revit.DB.ElementId cameraId in cameraElementIds)
            {
              camera = documentStack.Peek().GetElement(cameraId);
              if (camera == null)
                continue;

              if (camera.Name == view.Name)
              {
                found = true;
                break;
              }

              if (camera.Name == view.ViewName)
              {
                found = true;
                break;
              }
            }
          }
          else
          {
            found = true;
          }

          if (!found)
            continue;
          System.Int64 cameraGuid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Camera, view.Id.IntegerValue, instanceIndex);
          if (!names.ContainsKey(cameraGuid))
          {
            names.Add(cameraGuid, view.Name);
          }
        }
      }
      catch (System.Exception ex)
      {
        Logging.Logger.LogException("MooPrePassExportContext:OnViewEnd", ex);
      }

      return;
    }

    /// <summary>
    /// Resetting instanceIndex here makes instance numbering restart for each element, relative to
    /// the active link's base.
    /// </summary>
    public Autodesk.Revit.DB.RenderNodeAction OnElementBegin(Autodesk.Revit.DB.ElementId elementId)
    {
      try
      {
        instanceIndex = instanceBase;
        elementStack.Push(elementId);
        Autodesk.Revit.DB.Element elem = documentStack.Peek().GetElement(elementId);
        System.Int64 guid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Element, elementId.IntegerValue, instanceIndex);
        System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> selectedElements = null;

        if (settings.ExportContent == JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.SelectedOnly)
        {
          selectedElements = selectionStack.Peek();
        }

        // Link instances are decided only by the linked-files setting. They get no name here;
        // OnLinkBegin records them.
        if (elem is Autodesk.Revit.DB.RevitLinkInstance)
        {
          if (settings.GetIncludeLinkedFiles())
          {
            return Autodesk.Revit.DB.RenderNodeAction.Proceed;
          }
          else
          {
            return Autodesk.Revit.DB.RenderNodeAction.Skip;
          }
        }

        // The selection test runs only when no ancestor is already the active selection. Grouped
        // members count as selected when their group is.
        if (settings.ExportContent == JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.SelectedOnly && activeSelectionId == Autodesk.Revit.DB.ElementId.InvalidElementId)
        {
          System.Boolean selected = selectedElements.Contains(elem.Id);

          if (!selected && elem.GroupId != Autodesk.Revit.DB.ElementId.InvalidElementId)
          {
            selected = selectedElements.Contains(documentStack.Peek().GetElement(elem.GroupId).Id);
          }

          if (!selected)
          {
            if (firstElementId == Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
              firstElementId = elementId;
            }

            // Unselected elements still return Proceed, so their children are visited and may
            // contain a selected link, but no key is recorded for them.
            return Autodesk.Revit.DB.RenderNodeAction.Proceed;
          }
        }

        // The first element that passes becomes the active selection and stays so until
        // OnElementEnd for that same id.
        if (activeSelectionId == Autodesk.Revit.DB.ElementId.InvalidElementId)
        {
          activeSelectionId = elementId;
        }

        if (Bridge.RevitMaterialExporter.ShouldSkipElement(documentStack.Peek(), elem, rootDocument.ActiveView, settings))
        {
          if (firstElementId == Autodesk.Revit.DB.ElementId.InvalidElementId)
          {
            firstElementId = elementId;
          }

          return Autodesk.Revit.DB.RenderNodeAction.Proceed;
        }

        // Cameras are collected for OnViewEnd instead of being named as elements, and their
        // contents are skipped.
        if (elem.Category != null && elem.Category.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Cameras)
        {
          cameraElementIds.Add(elem.Id);
          return Autodesk.Revit.DB.RenderNodeAction.Skip;
        }

        if (!names.ContainsKey(guid))
        {
          names.Add(guid, elem.Name);
        }

        return Autodesk.Revit.DB.RenderNodeAction.Proceed;
      }
      catch (System.Exception e)
      {
        Logging.Logger.LogException("MooPrePassExportContext:OnElementBegin", e);
        return Autodesk.Revit.DB.RenderNodeAction.Proceed;
      }
    }

    public void OnElementEnd(Autodesk.Revit.DB.ElementId elementId)
    {
      // Clearing only when the matching element ends keeps nested elements inside the active
      // selection.
      if (activeSelectionId == elementId)
      {
        activeSelectionId = Autodesk.Revit.DB.ElementId.InvalidElementId;
      }

      // Balances the push in OnElementBegin.
      elementStack.Pop();
      return;
    }

    public Autodesk.Revit.DB.RenderNodeAction OnFaceBegin(Autodesk.Revit.DB.FaceNode node)
    {
      return Autodesk.Revit.DB.RenderNodeAction.Proceed;
    }

    public void OnFaceEnd(Autodesk.Revit.DB.FaceNode node)
    {
    }

    /// <summary>
    /// Instance contents are not walked in the pre-pass. Only the counter advances so that each
    /// occurrence gets its own key.
    /// </summary>
    public Autodesk.Revit.DB.RenderNodeAction OnInstanceBegin(Autodesk.Revit.DB.InstanceNode node)
    {
      instanceIndex++;
      return Autodesk.Revit.DB.RenderNodeAction.Skip;
    }

    public void OnInstanceEnd(Autodesk.Revit.DB.InstanceNode node)
    {
    }

    /// <summary>
    /// When linked files are excluded, the link is skipped and OnLinkEnd returns early too, so
    /// neither stack changes.
    /// </summary>
    public Autodesk.Revit.DB.RenderNodeAction OnLinkBegin(Autodesk.Revit.DB.LinkNode node)
    {
      if (!settings.GetIncludeLinkedFiles())
      {
        return Autodesk.Revit.DB.RenderNodeAction.Skip;
      }

      Autodesk.Revit.DB.Document doc = node.GetDocument();
      Autodesk.Revit.DB.ElementId linkTypeId = node.GetSymbolId();
      if (doc != null)
      {
        try
        {
          Autodesk.Revit.DB.FilteredElementCollector collector = new Autodesk.Revit.DB.FilteredElementCollector(documentStack.Peek());

          collector.OfClass(typeof(Autodesk.Revit.DB.RevitLinkInstance));
          // Falls back to the link type id when no instance matches.
          Autodesk.Revit.DB.ElementId linkInstanceId = linkTypeId;
          using (System.Collections.Generic.IEnumerator<Autodesk.Revit.DB.Element> li0 = collector.GetEnumerator())
            while (li0.MoveNext())
            {
              Autodesk.Revit.DB.RevitLinkInstance linkInstance = (Autodesk.Revit.DB.RevitLinkInstance)li0.Current;
              Autodesk.Revit.DB.RevitLinkType linkType = documentStack.Peek().GetElement(linkInstance.GetTypeId()) as Autodesk.Revit.DB.RevitLinkType;
              // Matches a top-level link instance of this type whose transform equals the node's,
              // which separates several placements of one link.
              if (linkType.GetParentId() == Autodesk.Revit.DB.ElementId.InvalidElementId && linkType.Id == linkTypeId)
              {
                if (linkInstance.GetTransform().AlmostEqual(node.GetTransform()))
                {
                  linkInstanceId = linkInstance.Id;
                  break;
                }
              }
            }

          // Example: the first link in a fresh map gets base 1 and is stored. On a later export,
          // that link id maps back to 1 and instanceBase is reset to it.
          instanceBase++;
          System.Collections.Generic.Dictionary<System.Int32, System.Int32> offsetMap = null;

          if (!linkOffsets.TryGetValue(rootDocument, out offsetMap))
          {
            offsetMap = new System.Collections.Generic.Dictionary<System.Int32, System.Int32>();
            offsetMap.Add(linkInstanceId.IntegerValue, instanceBase);
            linkOffsets.Add(rootDocument, offsetMap);
          }
          else
          {
            Int32 offset = 0;

            if (offsetMap.TryGetValue(linkInstanceId.IntegerValue, out offset))
            {
              instanceBase = offset;
            }
            else
            {
              offsetMap.Add(linkInstanceId.IntegerValue, instanceBase);
            }
          }

          System.Int64 guid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Link, linkInstanceId.IntegerValue, instanceBase);

          if (!names.ContainsKey(guid))
          {
            names.Add(guid, doc.PathName);
          }

          Autodesk.Revit.DB.FilteredElementCollector linkCollector;

          if (doc.ActiveView == null)
          {
            linkCollector = new Autodesk.Revit.DB.FilteredElementCollector(doc);
          }
          else
          {
            linkCollector = new Autodesk.Revit.DB.FilteredElementCollector(doc, doc.ActiveView.Id);
          }

          linkCollector.WhereElementIsNotElementType();

          // If the link instance itself is selected, it becomes the active selection so all its
          // content counts. The linked document's own selection is pushed for elements inside it,
          // with an empty list if reading that selection throws.
          if (settings.ExportContent == JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.SelectedOnly)
          {
            System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> selectedElements = selectionStack.Peek();

            if (selectedElements.Contains(linkInstanceId))
            {
              activeSelectionId = linkInstanceId;
            }

            try
            {
              System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> linkSelection = new Autodesk.Revit.UI.UIDocument(doc).Selection.GetElementIds();
              selectionStack.Push(linkSelection);
            }
            catch (System.Exception)
            {
              selectionStack.Push(new System.Collections.Generic.List<Autodesk.Revit.DB.ElementId>());
            }
          }
        }
        catch (System.Exception e)
        {
          Logging.Logger.LogException("MooPrePassExportContext:OnLinkBegin", e);
        }
      }

      // Pushed even when doc is null, so OnLinkEnd can pop one entry in every case.
      documentStack.Push(doc);

      return Autodesk.Revit.DB.RenderNodeAction.Proceed;
    }

    public void OnLinkEnd(Autodesk.Revit.DB.LinkNode node)
    {
      if (!settings.GetIncludeLinkedFiles())
      {
        return;
      }

      // CurrentElementId here is the element enclosing the link, normally the link instance set
      // active in OnLinkBegin.
      if (activeSelectionId == CurrentElementId)
      {
        activeSelectionId = Autodesk.Revit.DB.ElementId.InvalidElementId;
      }

      try
      {
        if (node.GetDocument() != null)
        {
          // Pops the selection only under the same conditions that pushed it in OnLinkBegin.
          if (settings.ExportContent == JalreBex.BelneTo.Revit.ExportSettings.ExportContentKind.SelectedOnly)
          {
            selectionStack.Pop();
          }
        }

        documentStack.Pop();
      }
      catch (System.Exception e)
      {
        Logging.Logger.LogException("MooPrePassExportContext:OnLinkEnd", e);
      }

      return;
    }

    /// <summary>
    /// Lights are keyed by the enclosing element id plus a fresh instance index, so several lights
    /// on one element get separate keys.
    /// </summary>
    public void OnLight(Autodesk.Revit.DB.LightNode node)
    {
      instanceIndex++;
      System.Int64 guid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Light, CurrentElementId.IntegerValue, instanceIndex);

      if (!names.ContainsKey(guid))
      {
        names.Add(guid, "Light_" + node.NodeName);
      }

      return;
    }

    /// <summary>
    /// RPC content is keyed like lights, with the Rpc kind and an "RPC_" name prefix.
    /// </summary>
    public void OnRPC(Autodesk.Revit.DB.RPCNode node)
    {
      instanceIndex++;
      System.Int64 guid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Rpc, CurrentElementId.IntegerValue, instanceIndex);

      while (!names.ContainsKey(guid))
      {
        names.Add(guid, "RPC_" + node.NodeName);
      }

      return;
    }

    /// <summary>
    /// Curves, polylines and points are not recorded in the pre-pass.
    /// </summary>
    public Autodesk.Revit.DB.RenderNodeAction OnCurve(Autodesk.Revit.DB.CurveNode node)
    {
      return Autodesk.Revit.DB.RenderNodeAction.Skip;
    }

    public Autodesk.Revit.DB.RenderNodeAction OnPolyline(Autodesk.Revit.DB.PolylineNode node)
    {
      return Autodesk.Revit.DB.RenderNodeAction.Skip;
    }

    public Autodesk.Revit.DB.RenderNodeAction OnPoint(Autodesk.Revit.DB.PointNode node)
    {
      return Autodesk.Revit.DB.RenderNodeAction.Skip;
    }

    public void OnLineSegment(Autodesk.Revit.DB.LineSegment lineSegment)
    {
    }

    public void OnPolylineSegments(Autodesk.Revit.DB.PolylineSegments polyLine)
    {
    }

    public void OnText(Autodesk.Revit.DB.TextNode textNode)
    {
    }
  }
}
