// Stand-in of the Revit API: attributes, UI (commands, external events, ribbon), selection,
// the application with its document events, the creation application and the event arguments.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Automatic, Manual, ReadOnly }
	public enum RegenerationOption { Manual }
	public enum JournalingMode { NoCommandData, UsingCommandData }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }
		public TransactionMode Mode { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option) { Option = option; }
		public RegenerationOption Option { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class JournalingAttribute : Attribute
	{
		public JournalingAttribute(JournalingMode mode) { Mode = mode; }
		public JournalingMode Mode { get; }
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public class Application
	{
		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
		public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
		public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
		public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
		public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

		internal UI.UIDocument ActiveUIDocument;

		public string SharedParametersFilename { get; set; } = string.Empty;

		public Creation.Application Create { get; } = new Creation.Application();

		/// <summary>Opens the shared parameter file named by SharedParametersFilename; null when it does not exist.</summary>
		public DefinitionFile OpenSharedParameterFile()
		{
			return string.IsNullOrEmpty(SharedParametersFilename) || !System.IO.File.Exists(SharedParametersFilename) ? null : new DefinitionFile(SharedParametersFilename);
		}

		/// <summary>Opens a model file of the stand-in (format: ModelLoader.cs) and raises DocumentOpened.</summary>
		public Document OpenDocumentFile(string fileName)
		{
			var document = new Document(this, fileName);
			ModelLoader.Load(document);
			DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
			return document;
		}

		internal void RaiseChanged(DocumentChangedEventArgs args) { DocumentChanged?.Invoke(this, args); }
		internal void RaiseSaved(Document document) { DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(document)); }
		internal void RaiseSavedAs(Document document) { DocumentSavedAs?.Invoke(this, new DocumentSavedAsEventArgs(document)); }
		internal void RaiseClosing(Document document) { DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document)); }
	}
}

namespace Autodesk.Revit.Creation
{
	public class Application
	{
		public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
		public TypeBinding NewTypeBinding(CategorySet categorySet) { return new TypeBinding(categorySet); }
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class DocumentChangedEventArgs : EventArgs
	{
		readonly Document m_document;
		readonly ICollection<ElementId> m_added, m_modified, m_deleted;

		internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
		{
			m_document = document; m_added = added; m_modified = modified; m_deleted = deleted;
		}

		public Document GetDocument() { return m_document; }
		public ICollection<ElementId> GetAddedElementIds() { return new List<ElementId>(m_added); }
		public ICollection<ElementId> GetModifiedElementIds() { return new List<ElementId>(m_modified); }
		public ICollection<ElementId> GetDeletedElementIds() { return new List<ElementId>(m_deleted); }
	}

	public class DocumentSavedEventArgs : EventArgs
	{
		internal DocumentSavedEventArgs(Document document) { Document = document; }
		public Document Document { get; }
	}

	public class DocumentSavedAsEventArgs : EventArgs
	{
		internal DocumentSavedAsEventArgs(Document document) { Document = document; }
		public Document Document { get; }
	}

	public class DocumentOpenedEventArgs : EventArgs
	{
		internal DocumentOpenedEventArgs(Document document) { Document = document; }
		public Document Document { get; }
	}

	public class DocumentClosingEventArgs : EventArgs
	{
		internal DocumentClosingEventArgs(Document document) { Document = document; }
		public Document Document { get; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public class Selection
	{
		readonly Document m_document;

		internal Selection(Document document) { m_document = document; }

		/// <summary>A new list of the selected ids (callers add to it).</summary>
		public ICollection<ElementId> GetElementIds() { return new List<ElementId>(m_document.SelectedIds); }
	}
}

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommandAvailability
	{
		bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
	}

	public interface IExternalEventHandler
	{
		void Execute(UIApplication app);
		string GetName();
	}

	public class ExternalCommandData
	{
		public UIApplication Application { get; set; }
	}

	public class ExternalEvent
	{
		static readonly Queue<ExternalEvent> s_raised = new Queue<ExternalEvent>();
		readonly IExternalEventHandler m_handler;

		ExternalEvent(IExternalEventHandler handler) { m_handler = handler; }

		public static ExternalEvent Create(IExternalEventHandler handler) { return new ExternalEvent(handler); }

		/// <summary>Queues the handler (once until it has run); the host runs it (ExecutePending) when it is idle.</summary>
		public void Raise()
		{
			// Returns nothing here, unlike Revit, whose Raise gives an ExternalEventRequest such
			// as Accepted or Pending.
			lock (s_raised) if (!s_raised.Contains(this)) s_raised.Enqueue(this);
		}

		/// <summary>Stand-in for Revit's idle loop: runs every raised event's handler once. Returns how many ran.</summary>
		public static int ExecutePending(UIApplication application)
		{
			int count = 0;
			while (true)
			{
				ExternalEvent raised;
				lock (s_raised)
				{
					if (s_raised.Count == 0) return count;
					raised = s_raised.Dequeue();
				}
				raised.m_handler.Execute(application);
				count++;
			}
		}
	}

	public class UIApplication
	{
		public UIApplication(ApplicationServices.Application application) { Application = application; }

		public ApplicationServices.Application Application { get; }

		public UIDocument ActiveUIDocument { get { return Application.ActiveUIDocument; } }

		/// <summary>Opens a model file (ModelLoader.cs) and makes it the active document.</summary>
		public UIDocument OpenAndActivateDocument(string fileName)
		{
			Application.ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));
			return Application.ActiveUIDocument;
		}
	}

	public class UIDocument
	{
		public UIDocument(Document document) { Document = document; }

		public Document Document { get; }

		public View ActiveView { get { return Document.ActiveView; } set { Document.ActiveView = value; } }

		public Selection.Selection Selection { get { return new Selection.Selection(Document); } }
	}

	public class UIControlledApplication
	{
		readonly List<string> m_tabs = new List<string>();
		readonly List<RibbonPanel> m_panels = new List<RibbonPanel>();

		public UIControlledApplication(UIApplication application) { Application = application; }

		/// <summary>The host's application (stand-in only).</summary>
		public UIApplication Application { get; }

		public void CreateRibbonTab(string tabName)
		{
			// Throws System.ArgumentException here for a tab name already in use, where Revit
			// throws Autodesk.Revit.Exceptions.ArgumentException.
			if (m_tabs.Contains(tabName)) throw new ArgumentException("Tab already exists: " + tabName);
			m_tabs.Add(tabName);
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			// A panel name already used on the tab is accepted again here, while Revit throws for
			// it.
			if (!m_tabs.Contains(tabName)) throw new ArgumentException("No such tab: " + tabName);
			var panel = new RibbonPanel(tabName, panelName);
			m_panels.Add(panel);
			return panel;
		}

		/// <summary>Every panel created, in order (stand-in only: the host shows their buttons).</summary>
		public IList<RibbonPanel> GetRibbonPanels() { return m_panels.AsReadOnly(); }
	}

	public class RibbonPanel
	{
		readonly List<RibbonItem> m_items = new List<RibbonItem>();

		internal RibbonPanel(string tabName, string name) { TabName = tabName; Name = name; }

		public string Name { get; }
		public string TabName { get; }

		public RibbonItem AddItem(RibbonItemData itemData)
		{
			// Only PushButtonData works here: any other item data fails this cast with
			// InvalidCastException, whereas Revit's AddItem also accepts other item types such as
			// pulldown buttons.
			var data = (PushButtonData)itemData;
			var button = new PushButton
			{
				Name = data.Name, ItemText = data.Text, AssemblyName = data.AssemblyName, ClassName = data.ClassName,
				AvailabilityClassName = data.AvailabilityClassName, ToolTip = data.ToolTip
			};
			m_items.Add(button);
			return button;
		}

		public IList<RibbonItem> GetItems() { return m_items.AsReadOnly(); }
	}

	public abstract class RibbonItemData
	{
		public string Name { get; set; }
		public string ToolTip { get; set; }
	}

	public abstract class ButtonData : RibbonItemData
	{
		public string Text { get; set; }
	}

	public class PushButtonData : ButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className)
		{
			Name = name; Text = text; AssemblyName = assemblyName; ClassName = className;
		}

		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
		public string AvailabilityClassName { get; set; }
	}

	public abstract class RibbonItem
	{
		public string Name { get; internal set; }
		public string ItemText { get; set; }
		public string ToolTip { get; set; }
	}

	public abstract class RibbonButton : RibbonItem
	{
	}

	public class PushButton : RibbonButton
	{
		internal PushButton() { }

		public string AssemblyName { get; internal set; }
		public string ClassName { get; internal set; }
		public string AvailabilityClassName { get; set; }
	}
}
