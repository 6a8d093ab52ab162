/*
 * Tracks, per open Revit document, which element ids were added, modified or deleted, along with a
 * cached synchronization id and a synchronized flag. Running Execute as an external event handler
 * hooks the application's document events once per instance. After that, ApplicationDocChanged
 * records changes only for the document that SynchProgressForm is showing. The open and close
 * handlers clear a document's history and cached state. Callers read the history through the
 * Get*Elements methods, and through LoadPendingElements, which must run before the other
 * pending-element methods because it creates the set they use.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalreBex.BelneTo.Revit
{
  public class EventManager : IExternalEventHandler
  {
    public enum DocChangeType
    {
      eAdded,
      eModified,
      eDeleted,
    }

    /// <summary>
    /// Change history keyed by PathName, so two Document objects with the same path share one
    /// history, and an unsaved document's path serves as its key. Within each map, an element id
    /// holds only its latest change type.
    /// </summary>
    static Dictionary<string, Dictionary<int, DocChangeType>> m_mapDocChanges = new Dictionary<string, Dictionary<int, DocChangeType>>();
    /// <summary>
    /// First modification stamp seen for each PathName; it is dropped only by an erasing
    /// FlushDocumentHistory.
    /// </summary>
    static Dictionary<string, long> m_mapDocModificationStamp = new Dictionary<string, long>();
    /// <summary>
    /// Sync ids and the synchronized flag are keyed by the Document object, not by its path. The
    /// open and close handlers keep them in step.
    /// </summary>
    static Dictionary<Document, string> m_mapDocSyncIDs = new Dictionary<Document, string>();
    static Dictionary<Document, bool> m_mapDocsSynchState = new Dictionary<Document, bool>();
    /// <summary>
    /// Per-instance flag, unlike the static maps, so each EventManager instance subscribes the
    /// handlers at most once.
    /// </summary>
    bool m_bEventRegistered = false;

    /// <summary>
    /// Null until LoadPendingElements assigns it, so the Remove, IsPending and EraseModification
    /// calls depend on that call having run first.
    /// </summary>
    static HashSet<int> m_hsetModifiedElements;

    /// <summary>
    /// Keeps the first stamp stored for a path and ignores later arguments. For example, a call
    /// with 10 stores 10, and a later call with 15 still returns 10 until the history is flushed
    /// with erase.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal Int64 GetOrStoreVersion(Document doc, Int64 stamp)
    {
      Int64 docStamp;
      if (m_mapDocModificationStamp.TryGetValue(doc.PathName, out docStamp))
        return docStamp;
      docStamp = stamp;
      m_mapDocModificationStamp.Add(doc.PathName, docStamp);

      return docStamp;
    }

    /// <summary>
    /// True whenever an entry exists, even an empty one. After FlushDocumentHistory(doc) without
    /// erase, this returns true while the count is 0.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public Boolean DocumentHasHistory(Document doc)
    {
      if (GetDocChanges(doc) != null)
        return true;
      return false;
    }

    /// <summary>
    /// Returns every recorded id whose last state is not deleted; for example {5: added, 7:
    /// modified, 9: deleted} gives {5, 7}. A document with no entry gives an empty set.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static private HashSet<Int32> CreateInitialDocState(Document doc)
    {
      HashSet<Int32> hsetInitial = new HashSet<Int32>();
      Dictionary<int, DocChangeType> mapDocChanges = GetDocChanges(doc);
      if (mapDocChanges != null)
      {
        hsetInitial = new HashSet<Int32>();
        foreach (KeyValuePair<int, DocChangeType> kvp in mapDocChanges)
        {
          if (kvp.Value != DocChangeType.eDeleted)
            hsetInitial.Add(kvp.Key);
        }
      }
      return hsetInitial;
    }

    /// <summary>
    /// An existing entry is cleared, and also removed when erasing. A missing entry is created
    /// empty only when not erasing. The stored modification stamp is removed only on erase.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public void FlushDocumentHistory(Document doc, Boolean eraseDocEntry = false)
    {
      Dictionary<int, DocChangeType> mapDocNewChanges = GetDocChanges(doc);
      if (mapDocNewChanges != null)
      {
        mapDocNewChanges.Clear();
        if (eraseDocEntry)
          m_mapDocChanges.Remove(doc.PathName);
      }
      else if (!eraseDocEntry)
      {
        mapDocNewChanges = new Dictionary<Int32, DocChangeType>();

        m_mapDocChanges.Add(doc.PathName, mapDocNewChanges);
      }

      if (eraseDocEntry && m_mapDocModificationStamp.ContainsKey(doc.PathName))
        m_mapDocModificationStamp.Remove(doc.PathName);
    }

    /// <summary>
    /// Only creates and registers an empty map when createIfNoExist is set; otherwise it returns
    /// null for an unknown path.
    /// </summary>
    static Dictionary<int, DocChangeType> GetDocChanges(Document doc, Boolean createIfNoExist = false)
    {
      Dictionary<int, DocChangeType> mapChanges = null;
      m_mapDocChanges.TryGetValue(doc.PathName, out mapChanges);
      if(mapChanges == null && createIfNoExist)
      {
        mapChanges = new Dictionary<int, DocChangeType>();
        m_mapDocChanges.Add(doc.PathName, mapChanges);
      }
      return mapChanges;
    }

    static public int GetDocumentHistoryCount(Document doc)
    {
      var mapChanges = GetDocChanges(doc);
      if(mapChanges != null)
        return mapChanges.Count();
      return 0;
    }

    public bool EventRegistered
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get { return m_bEventRegistered; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set { m_bEventRegistered = value; }
    }

    /// <summary>
    /// Runs in Revit's API context through the external event, which is where application events
    /// may be subscribed. The flag stops repeated raises from stacking duplicate handlers.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Execute(UIApplication app)
    {
      if(!EventRegistered)
      {
        app.Application.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(ApplicationDocChanged);
        app.Application.DocumentSaved += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentSavedEventArgs>(ApplicationDocumentSaved);
        app.Application.DocumentSavedAs += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs>(ApplicationDocumentSavedAs);
        app.Application.DocumentClosing += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(ApplicationDocumentClosing);
        app.Application.DocumentOpened += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(ApplicationDocumentOpened);
        EventRegistered = true;
      }
    }

    /// <summary>
    /// Caches the sync id on save, since the parameter may have been set since the document was
    /// opened.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void ApplicationDocumentSaved(object sender, DocumentSavedEventArgs e)
    {
      Document docSaved = e.Document;
      TryCacheSynchId(docSaved);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void ApplicationDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
    {
      Document docSaved = e.Document;
      TryCacheSynchId(docSaved);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void ApplicationDocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
      // Starts a reopened path with no history or stamp, so no changes remain from an earlier
      // session of that file. The stale synchronized flag for this Document object is also
      // dropped.
      Document doc = e.Document;
      FlushDocumentHistory(doc, true);
      TryCacheSynchId(doc);
      if (m_mapDocsSynchState.ContainsKey(doc))
        m_mapDocsSynchState.Remove(doc);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public Boolean WasSynchronized(Document doc)
    {
      return m_mapDocsSynchState.ContainsKey (doc);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public void MarkAsSynchronized(Document doc)
    {
      if (m_mapDocsSynchState.ContainsKey(doc))
        return;

      m_mapDocsSynchState.Add(doc, true);
    }

    /// <summary>
    /// Returns true only when a new id was cached. It reads the "SynchID" parameter of the Project
    /// Information element and caches nothing when that parameter is missing or not stored as a
    /// string, so a later save retries.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal bool TryCacheSynchId(Document doc)
    {
      if(!m_mapDocSyncIDs.ContainsKey(doc))
      {
        String syncID = "";
        var proj = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).FirstElement();
        if(proj != null)
        {
          Parameter param = proj.LookupParameter("SynchID");
          if (param != null && param.StorageType == StorageType.String)
          {
            syncID = param.AsString();
            m_mapDocSyncIDs.Add(doc, syncID);
            return true;
          }
        }
        return false;
      }
      // Already setup
      return false;
    }

    /// <summary>
    /// True only when no id is cached yet and the Project Information element has a "SynchID"
    /// parameter of any storage type. Once TryCacheSynchId has cached an id, this returns false.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal bool NeedsSynchronization(Document doc)
    {
      if (!m_mapDocSyncIDs.ContainsKey(doc))
      {
        var proj = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).FirstElement();
        if (proj != null)
        {
          Parameter param = proj.LookupParameter("SynchID");
          if (param != null)
          {
            return true;
          }
        }
        return false;
      }
      // Already setup
      return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void ApplicationDocumentClosing(object sender, DocumentClosingEventArgs e)
    {
      Document doc = e.Document;
      if (m_mapDocSyncIDs.ContainsKey(doc))
        m_mapDocSyncIDs.Remove(doc);
      if (m_mapDocsSynchState.ContainsKey(doc))
      {
        m_mapDocsSynchState.Remove(doc);
      }
      // Also removes the document from the shared document cache before erasing its history.
      RevitDocumentCache.DocumentCache.GetInstance().RemoveDocument(doc);
      FlushDocumentHistory(doc, true);
    }

    /// <summary>
    /// Overrides any earlier added or modified state, creating the document's entry if needed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public void MarkElementAsDeleted(Document doc, Int32 id)
    {
      Dictionary<int, DocChangeType> mapDocNewChanges = GetDocChanges(doc, true);
      if (mapDocNewChanges.ContainsKey(id))
        mapDocNewChanges[id] = DocChangeType.eDeleted;
      else
        mapDocNewChanges.Add(id, DocChangeType.eDeleted);
    }


    /// <summary>
    /// Returns ids whose last recorded state is deleted. An unknown document gives an empty list.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public List<Int32> GetDeletedElements(Document doc)
    {
      List<Int32> vecIDs = new List<int>();
      Dictionary<int, DocChangeType> mapDocChanges = GetDocChanges(doc);
      if (mapDocChanges != null)
      {
        foreach(KeyValuePair<int, DocChangeType> kvp in mapDocChanges)
        {
          if (kvp.Value == DocChangeType.eDeleted)
            vecIDs.Add(kvp.Key);
        }
      }
      return vecIDs;
    }

    /// <summary>
    /// An element added and then modified in a later event is reported here no longer, but by
    /// GetModifiedElements.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public List<Int32> GetAddedElements(Document doc)
    {
      List<Int32> vecIDs = new List<int>();
      Dictionary<int, DocChangeType> mapDocChanges = GetDocChanges(doc);
      if (mapDocChanges != null)
      {
        foreach (KeyValuePair<int, DocChangeType> kvp in mapDocChanges)
        {
          if (kvp.Value == DocChangeType.eAdded)
            vecIDs.Add(kvp.Key);
        }
      }
      return vecIDs;
    }

    /// <summary>
    /// Removes the id from the shared pending set loaded by LoadPendingElements; the doc argument
    /// plays no part.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal void EraseModification(Document doc, Int32 id)
    {
      m_hsetModifiedElements.Remove(id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static public List<Int32> GetModifiedElements(Document doc)
    {
      List<Int32> vecIDs = new List<int>();
      Dictionary<int, DocChangeType> mapDocChanges = GetDocChanges(doc);
      if (mapDocChanges != null)
      {
        foreach (KeyValuePair<int, DocChangeType> kvp in mapDocChanges)
        {
          if (kvp.Value == DocChangeType.eModified)
            vecIDs.Add(kvp.Key);
        }
      }
      return vecIDs;
    }

    /// <summary>
    /// Returns whether the id was present in the pending set.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal bool RemovePendingElement(Document doc, Int32 id)
    {
      return m_hsetModifiedElements.Remove(id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal bool IsPendingElement(Document doc, Int32 id)
    {
      return m_hsetModifiedElements.Contains(id);
    }

    /// <summary>
    /// Replaces the shared pending set with a fresh snapshot of this document's non-deleted ids,
    /// dropping any earlier set.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal HashSet<Int32> LoadPendingElements(Document doc)
    {
      m_hsetModifiedElements = CreateInitialDocState(doc);
      return m_hsetModifiedElements;
    }

    /// <summary>
    /// Records changes only for the document currently shown by SynchProgressForm, matched by
    /// PathName, and ignores other documents and an invalid form document.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    void ApplicationDocChanged(object sender, DocumentChangedEventArgs e)
    {
      var doc = e.GetDocument();
      if (doc == null)
        return;

      if ((SynchProgressForm.Document == null) || !SynchProgressForm.Document.IsValidObject || (doc.PathName != SynchProgressForm.Document.PathName))
        return;
      
      Dictionary<int, DocChangeType> mapDocNewChanges = GetDocChanges(doc, true);
      
      // Added, modified and deleted ids are applied in that order, so an id in more than one list
      // ends with the later state. For example, an id reported as both added and modified ends as
      // modified.
      var addedIDs = e.GetAddedElementIds();
      foreach(ElementId elementId in addedIDs)
      {
        if (mapDocNewChanges.ContainsKey(elementId.IntegerValue))
          mapDocNewChanges[elementId.IntegerValue] = DocChangeType.eAdded;
        else
          mapDocNewChanges.Add(elementId.IntegerValue, DocChangeType.eAdded);
      }
      foreach(ElementId elementId in e.GetModifiedElementIds())
      {
        if (mapDocNewChanges.ContainsKey(elementId.IntegerValue))
          mapDocNewChanges[elementId.IntegerValue] = DocChangeType.eModified;
        else
          mapDocNewChanges.Add(elementId.IntegerValue, DocChangeType.eModified);
      }
      foreach (ElementId elementId in e.GetDeletedElementIds())
      {
        if (mapDocNewChanges.ContainsKey(elementId.IntegerValue))
          mapDocNewChanges[elementId.IntegerValue] = DocChangeType.eDeleted;
        else
          mapDocNewChanges.Add(elementId.IntegerValue, DocChangeType.eDeleted);
      }
    }

    /// <summary>
    /// Name that Revit uses to identify this external event handler.
    /// </summary>
    public String GetName()
    {
      return "EventManager";
    }
  };

}
