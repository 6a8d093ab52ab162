/*
 * Exports the active Revit 3D view to an external viewer as a modal command. Execute first
 * switches to a 3D view when it can and opens a transaction group. It then sets the detail level
 * to Fine, checks that the view can be exported, and shows a progress dialog that receives this
 * command as its exporter. StartExport runs a pre-pass to collect current and removed element ids,
 * then opens a sync session and exports the model with ModelExportContext. It then synchronizes,
 * closes the session, and maps each sender error to an ExportResult through ParseError. The
 * progress bar moves to 10, 20, 30 to 80 during the model export, then 90 and 100.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System.Threading;
using System.IO;
using Autodesk.Revit.Attributes;
using System.Resources;
using System.Diagnostics;
using DalnoRo.Framework.Gallelia;
using Bridge;
using ExportContexts;
using TelriRo.RevitExport;

namespace JalreBex.BelneTo.Revit
{
	/// <summary>
	/// Manual transaction mode lets Execute manage its own TransactionGroup and Transaction.
	/// </summary>
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
	public class TelriroVisualize : IExternalCommand, ITelriRoExporter
	{
		private Autodesk.Revit.ApplicationServices.Application m_revitApp;
		private Document m_Document;
		private Autodesk.Revit.UI.UIDocument m_UIDoc;
		/// <summary>
		/// Created in Execute before the dialog opens; StartExport and OnExportProgress write
		/// progress to it, so they rely on Execute having run first.
		/// </summary>
		private SynchProgressForm m_dlg;
		internal string sceneName = "";

        /// <summary>
        /// At the end of Execute, true rolls back the transaction group's changes and false merges
        /// them; Execute resets it to true on every run.
        /// </summary>
        private bool autoSynch = true;
		/// <summary>
		/// Creates a shared parameter definition in a throwaway shared parameter file, restores the
		/// user's file setting, then binds the definition to the given categories of the active
		/// document as an instance or type parameter; returns false when the binding insert is
		/// refused.
		/// </summary>
		public bool RawCreateProjectParameter(Autodesk.Revit.ApplicationServices.Application app, string name, ParameterType type, bool visible, CategorySet cats, BuiltInParameterGroup group, bool inst)
		{
			// Save current file
			string sharedFilename = app.SharedParametersFilename;

			// Create temp file
			var tempParamFilename = System.IO.Path.GetTempFileName() + ".txt";
			var tempParamFile = System.IO.File.Create(tempParamFilename);
			// The stream is closed so that Revit can open the file as a shared parameter file.
			tempParamFile.Close();

			// Open temp file
			app.SharedParametersFilename = tempParamFilename;

			// Create definition
			ExternalDefinitionCreationOptions defOption = new ExternalDefinitionCreationOptions(name, type);
			defOption.Visible = visible;
			DefinitionGroup definitionGroup = app.OpenSharedParameterFile().Groups.Create("TemporaryDefintionGroup");
			ExternalDefinition def = definitionGroup.Definitions.Create(defOption) as ExternalDefinition;

			// The user's shared parameter file is restored right after the definition is made; def
			// is still used below for the binding.
			app.SharedParametersFilename = sharedFilename;

			// Delete temp file
			File.Delete(tempParamFilename);
			// ChangeExtension with null strips ".txt", so "tmpA1.tmp.txt" becomes "tmpA1.tmp", the
			// file GetTempFileName created.
			File.Delete(Path.ChangeExtension(tempParamFilename, null));

			Autodesk.Revit.DB.Binding binding;
			if (inst)
				binding = app.Create.NewInstanceBinding(cats);
			else
				binding = app.Create.NewTypeBinding(cats);

			UIDocument UIDoc = new Autodesk.Revit.UI.UIApplication(app).ActiveUIDocument;
			if (!UIDoc.Document.ParameterBindings.Insert(def, binding, group))
				return false;

			return true;
		}

		public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Failed;

			m_revitApp = commandData.Application.Application;
			m_UIDoc = commandData.Application.ActiveUIDocument;

			// Retrieves the active document
			m_Document = m_UIDoc?.Document;
			autoSynch = true;

			Autodesk.Revit.DB.TransactionGroup transGroup = null;

			// When the active view is not 3D, the default 3D view is activated if one exists;
			// otherwise CanExportActiveView below decides.
			if (m_UIDoc != null && !(m_UIDoc.ActiveView is View3D))
			{
				View3D localView3D = RevitMaterialExporter.FindDefault3DView(m_Document);
				if (localView3D != null)
					m_UIDoc.ActiveView = localView3D;
			}

			ExportSettings exportData = ExportSettingsStore.GetRevitSettings();

			// The group is null when no document is open, so every later use of it is
			// null-conditional or guarded.
			transGroup = m_Document != null ? new TransactionGroup(m_Document) : null;
			transGroup?.Start("Synch");

			// Fine detail is forced only when MEP content is included; the view template is raised
			// as well as the view itself.
			if (m_UIDoc != null && !exportData.GetExcludeMEP())
			{
				// Set detail level to fine (operated in a transaction)
				using (Autodesk.Revit.DB.Transaction Trans = new Autodesk.Revit.DB.Transaction(m_Document))
				{
					Trans.Start("View");

					Autodesk.Revit.DB.View template = m_UIDoc.Document.GetElement(m_UIDoc.ActiveView.ViewTemplateId) as Autodesk.Revit.DB.View;
					if ((template != null) && template.HasDetailLevel() && template.DetailLevel != Autodesk.Revit.DB.ViewDetailLevel.Fine)
					{
						// A pinned template is unpinned before its detail level is changed.
						if (template.Pinned)
							template.Pinned = false;
						template.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
					}

					if (m_UIDoc.ActiveView.CanModifyDetailLevel() && m_UIDoc.ActiveView.DetailLevel != Autodesk.Revit.DB.ViewDetailLevel.Fine)
						m_UIDoc.ActiveView.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;

					Trans.Commit();
				}
			}

			// On failure the message depends on whether a document is open, and the group is
			// rolled back so the detail-level change is undone.
			if (!RevitMaterialExporter.CanExportActiveView(commandData.Application, null, true))
			{
				if (m_UIDoc != null)
					System.Windows.Forms.MessageBox.Show(Localization.LocalizationManager.GetString("DLG_OPEN_3DVIEW"), Localization.LocalizationManager.GetString("DLG_OPEN_3DVIEW_TITLE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				else
					System.Windows.Forms.MessageBox.Show(Localization.LocalizationManager.GetString("DLG_OPEN_DOCUMENT"), Localization.LocalizationManager.GetString("DLG_OPEN_DOCUMENT_TITLE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				transGroup?.RollBack();
				return Autodesk.Revit.UI.Result.Cancelled;
			}

			// An unsaved document only gets a warning; the export still runs and GetSceneName
			// falls back to "scene".
			if (String.IsNullOrEmpty(m_Document.PathName))
				System.Windows.Forms.MessageBox.Show(Localization.LocalizationManager.GetString("DLG_SAVE_DOCUMENT"), Localization.LocalizationManager.GetString("DLG_SAVE_DOCUMENT_TITLE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);

			m_dlg = new SynchProgressForm(m_Document, this);

			if (m_dlg.ShowDialog(GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
			{
				result = Autodesk.Revit.UI.Result.Succeeded;
				EventManager.MarkAsSynchronized(m_Document);
			}
			else
				result = Autodesk.Revit.UI.Result.Cancelled;

			if (transGroup != null)
			{
				// While autoSynch is true, the changes made inside the group are rolled back and
				// the result is forced to Cancelled even after an OK dialog.
				if (autoSynch)
				{
					result = Autodesk.Revit.UI.Result.Cancelled;
					transGroup.RollBack();
				}
				else
					transGroup.Assimilate();
			}

			return result;
		}

        /**
        * Retrieves the window handler from the current process.
        * 
        * @return       The window handler of the current process
        */
        private System.Windows.Forms.IWin32Window GetIWin32Window()
        {
            // Returns null when there is no main window handle, or when Control.FromHandle finds
            // no WinForms control for it; the dialog then opens without an explicit owner.
            var proc = System.Diagnostics.Process.GetCurrentProcess();
            var mainWindowHandle = proc?.MainWindowHandle ?? IntPtr.Zero;

            if (mainWindowHandle == IntPtr.Zero)
                return null;

            return System.Windows.Forms.Control.FromHandle(mainWindowHandle);
        }
        
        /**
        * Returns the name of the scene: the document's file name without extension, or "scene".
        * 
        * @return       The scene name
        */
        public string GetSceneName()
		{
			if (RevitMaterialExporter.TryGetFileNameWithoutExtension(m_Document.PathName, out var fileName))
			{
				return fileName;
			}

			return "scene";
		}

		/**
		* Synchronizes the active 3D view with the viewer: all of it, or in an update only what changed since the last synch.
		*/
		public ExportResult StartExport(string destPath, ExportSettings exportData)
		{
			// ParseError assigns this value; if BeginSync fails, that mapped viewer error is
			// returned as is.
			ExportResult result;
			View3D view3D = m_Document.ActiveView as View3D;
			var sceneExporter = new SceneExport.SceneExporter(destPath);

			// The texture folder and the Autodesk library scan are needed only when textures are
			// exported.
			if (exportData.ExportTextures != ExportSettings.TextureExportMode.None)
			{
				Directory.CreateDirectory(sceneExporter.GetTexturePath());
				RevitMaterialExporter.ScanAutodeskLibraries();
			}
			RevitMaterialExporter.AddExcludedCategories(view3D, exportData.GetExcludeMEP());
			m_dlg.SetProgressBar(10);

			// Pre-pass: the ids in the view now, and those removed since the last synch
			new Autodesk.Revit.DB.CustomExporter(m_Document, new RevitExport.PrePassExportContext(m_revitApp, sceneExporter, m_UIDoc, sceneExporter.GetImporter(), m_Document, exportData)).Export(view3D);
			// Both arrays come from the document cache filled by the pre-pass and are passed by
			// ref to BeginSync.
			long[] guids = RevitDocumentCache.DocumentCache.GetInstance().GetElementIds(m_Document).ToArray();
			long[] removedGuids = RevitDocumentCache.DocumentCache.GetInstance().GetRemovedElementIds(m_Document).ToArray();
			m_dlg.SetProgressBar(20);

			// The second argument is true when the document has not been synchronized before,
			// which marks this as a first, full synchronization.
			if (ParseError(sceneExporter.BeginSync(sceneExporter.GetFileGuid(), !EventManager.WasSynchronized(m_Document), ref guids, ref removedGuids, Process.GetCurrentProcess().Id, exportData.CollapseMode, exportData.GetSynchPort(), exportData.UseFullUV), out result))
			{
				EventManager.LoadPendingElements(m_Document);
				// Low detail turns on both optimization flags of Synch.
				bool optimize = exportData.ExportDetail == ExportSettings.ExportDetailLevel.Low;
				// AllDone requires the model export to finish without an exception and Synch to
				// return 1.
				if (ExportView3D(sceneExporter, sceneExporter.GetImporter(), m_Document, view3D, exportData) && sceneExporter.Synch(exportData.GetExportVegetation(), optimize, optimize, removedGuids) == 1)
					result = ExportResult.AllDone;
				else
					result = ExportResult.ErrorReturned;
				m_dlg.SetProgressBar(90);

				// An EndSync error replaces the result only when the run had succeeded: AllDone
				// with Busy becomes ViewerBusy, while ErrorReturned stays as it is.
				if (!ParseError(sceneExporter.EndSync(), out ExportResult endResult) && result == ExportResult.AllDone)
					result = endResult;
				// History is flushed only on full success, so a failed run leaves the changes
				// pending for the next synch.
				if (result == ExportResult.AllDone)
					EventManager.FlushDocumentHistory(m_Document);
			}

			sceneExporter.Dispose();
			m_dlg.SetProgressBar(100);
			return result;
		}

		/// <summary>
		/// Returns true only for None; Timeout maps to ViewerBusy, NotConnected to
		/// ViewerNotAvailable, and any unlisted value to ViewerBusy.
		/// </summary>
		private bool ParseError(DalnoRo.Framework.Gallelia.ResourceCleaner.SenderError err, out ExportResult result)
		{
			switch (err)
			{
				case ResourceCleaner.SenderError.None: result = ExportResult.None; return true;
				case ResourceCleaner.SenderError.Cancel: result = ExportResult.ViewerCancel; return false;
				case ResourceCleaner.SenderError.Busy: result = ExportResult.ViewerBusy; return false;
				case ResourceCleaner.SenderError.Timeout: result = ExportResult.ViewerBusy; return false;
				case ResourceCleaner.SenderError.Unknown: result = ExportResult.ViewerError; return false;
				case ResourceCleaner.SenderError.NotAvailable: result = ExportResult.ViewerNotAvailable; return false;
				case ResourceCleaner.SenderError.NotConnected: result = ExportResult.ViewerNotAvailable; return false;
				case ResourceCleaner.SenderError.Starting: result = ExportResult.ViewerStarting; return false;
				case ResourceCleaner.SenderError.Invalid: result = ExportResult.ViewerInvalid; return false;
				default: result = ExportResult.ViewerBusy; return false;
			}
		}

		internal bool ExportView3D(SceneExport.SceneExporter sceneExporter, SceneImport.SceneImporter sceneImporter, Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.View3D view3D, ExportSettings exportData)
		{
			var customExporterContext = new ModelExportContext(m_revitApp, sceneExporter, m_UIDoc, sceneImporter, document, exportData);
			var customExporter = new Autodesk.Revit.DB.CustomExporter(document, customExporterContext);
			// The handler is detached on both the success and the exception path, so the context
			// stops writing to the dialog after the export.
			customExporterContext.progressCallback += OnExportProgress;

			try
			{
				// Element errors do not stop the export; any exception that still escapes is
				// logged and turned into false.
				customExporter.ShouldStopOnError = false;
				customExporter.IncludeGeometricObjects = false;

				customExporter.Export(view3D);

				customExporterContext.progressCallback -= OnExportProgress;

				return true;
			}
			catch (System.Exception ex)
			{
				Logging.Logger.LogException("ExportView3D", ex);
				customExporterContext.progressCallback -= OnExportProgress;
				return false;
			}
		}

		private void OnExportProgress(float fProgress)
		{
			// Maps model-export progress from 0 to 1 onto 30 to 80 of the bar; 0.5 gives 30 + 25 =
			// 55.
			m_dlg.SetProgressBar(30 + (int)(50.0f * fProgress));
		}
	}
}
