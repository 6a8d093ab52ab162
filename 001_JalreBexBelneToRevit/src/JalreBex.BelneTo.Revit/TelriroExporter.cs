using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Bridge;
using Logging;
using ExportContexts;
using Localization;
using SceneExport;
using SceneImport;

namespace JalreBex.BelneTo.Revit
{
    /// <summary>
    /// Passes itself to ExportSettingsDialog as the ITelriRoExporter. Manual transaction mode means
    /// StartExport must open its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TelriroExporter : IExternalCommand, ITelriRoExporter
    {
        #region "Internal properties"
        private Autodesk.Revit.ApplicationServices.Application application;

        private Document document;

        private UIDocument uiDocument;

        private ExportSettingsDialog exportSettingsDialog;
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Initialize the command during Revit execution
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            this.application = commandData.Application.Application;
            this.uiDocument = commandData.Application.ActiveUIDocument;
            // With no open document, uiDocument and document are both null. CanExportActiveView
            // then decides which message to show.
            this.document = uiDocument?.Document;

            // Switch the active view to the default 3D view if it is not
            // 3D already.
            if (uiDocument != null && !(uiDocument.ActiveView is View3D))
            {
                // The view is switched before the export check, so a document left on a plan view
                // can still be exported. If no default 3D view exists, the check below fails.
                View3D view3d = RevitMaterialExporter.FindDefault3DView(document);

                if (view3d != null)
                {
                    uiDocument.ActiveView = view3d;
                }
            }

            if (!RevitMaterialExporter.CanExportActiveView(commandData.Application, null, true))
            {
                // Make sure the user has a document open.
                if (uiDocument == null)
                {
                    MessageBox.Show(LocalizationManager.GetString("DLG_OPEN_DOCUMENT"), LocalizationManager.GetString("DLG_OPEN_DOCUMENT_TITLE"),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show(LocalizationManager.GetString("DLG_OPEN_3DVIEW"), LocalizationManager.GetString("DLG_OPEN_3DVIEW_TITLE"),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                return Result.Cancelled;
            }

            // Check if the file has been saved, if not, tell the user to save it
            // explicitly using Revit
            if (string.IsNullOrEmpty(document.PathName))
            {
                MessageBox.Show(LocalizationManager.GetString("DLG_SAVE_DOCUMENT"), LocalizationManager.GetString("DLG_SAVE_DOCUMENT_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // Display the export settings dialog.
            exportSettingsDialog = new ExportSettingsDialog(this, uiDocument);
            // Owned by the Revit main window so the dialog is modal over it.
            exportSettingsDialog.ShowDialog(
                Control.FromHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle));

            // Returned whatever the dialog did; any document changes are committed or rolled back
            // inside StartExport.
            return Result.Cancelled;
        }

        public string GetSceneName()
        {
            if (RevitMaterialExporter.TryGetFileNameWithoutExtension(document.PathName, out var fileName))
                return fileName;

            // Used when the path yields no file name, as for an unsaved document.
            return "scene";
        }

        /// <summary>
        /// Start the exporting process
        /// </summary>
        /// <param name="destPath">The destination path where the scene asset will be stored.</param>
        /// <param name="exportData">Options for controlling the export. </param>
        /// <returns></returns>
        public ExportResult StartExport(string destPath, ExportSettings exportData)
        {
            // Relies on exportSettingsDialog, which Execute sets, for progress reporting.
            ExportResult exportResult = ExportResult.NothingDone;

            // Only an exact empty string is rejected here.
            if (destPath == string.Empty)
            {
                Logger.WriteLogEntry("ErrorReturned", "Invalid path");
                return exportResult;
            }

            // Rolled back only on ErrorReturned. NothingDone and AllDone both commit.
            var transaction = new Transaction(document);

            transaction.Start("Export");

            try
            {
                // Progress runs 10, 20, then 30 to 80 from UpdateProgress during the export, then
                // 90, 95, 100.
                exportSettingsDialog.SetProgress(10);

                var directoryName = Path.GetDirectoryName(destPath);

                // In Export mode, textures go to a "tmp" folder beside destPath that is deleted at
                // the end. Other modes use a "textures" folder that is kept.
                ExportFolder = Path.Combine(directoryName, exportData.ExportTextures == ExportSettings.TextureExportMode.Export
                    ? "tmp" : "textures");

                // A folder or library-scan failure is logged and the export continues.
                try
                {
                    if (exportData.ExportTextures != ExportSettings.TextureExportMode.None)
                    {
                        Directory.CreateDirectory(ExportFolder);

                        RevitMaterialExporter.ScanAutodeskLibraries();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Texture CreateDirectory", ex);
                }

                RevitMaterialExporter.AddExcludedCategories(document.ActiveView, exportData.GetExcludeMEP());

                exportSettingsDialog.SetProgress(20);

                SceneExporter sceneExporter = new SceneExporter(destPath);

                View3D view3d = document.ActiveView as View3D;

                bool exported = false;

                if (view3d == null)
                {
                    Logger.WriteLogEntry("ErrorReturned", "No active 3D view found");
                }
                else
                {
                    exported = ExportView3D(sceneExporter, sceneExporter.GetImporter(), document, view3d, exportData);
                }

                exportSettingsDialog.SetProgress(90);

                if (!exported)
                {
                    Logger.WriteLogEntry("ErrorReturned", "Export not completed");
                }
                else
                {
                    int num = sceneExporter.Save(exportData.ExportTextures == ExportSettings.TextureExportMode.Export,
                        exportData.CollapseMode, exportData.GetExportVegetation(), exportData.ExportDetail == ExportSettings.ExportDetailLevel.Low);

                    // 1 means all done. 0, or an importer with pending items, means nothing done.
                    // Any other code is an error.
                    if (num == 1)
                    {
                        exportResult = ExportResult.AllDone;
                    }
                    else if ((sceneExporter.GetImporter() != null && sceneExporter.GetImporter().HasPendingItems()) || num == 0)
                    {
                        exportResult = ExportResult.NothingDone;
                    }
                    else if (sceneExporter.GetImporter() == null)
                    {
                        Logger.WriteLogEntry("ErrorReturned", "Scene is null");
                        exportResult = ExportResult.ErrorReturned;
                    }
                    else
                    {
                        Logger.WriteLogEntry("ErrorReturned",
                            "Save returned an error code " + num);
                        exportResult = ExportResult.ErrorReturned;
                    }
                }

                exportSettingsDialog.SetProgress(95);

                if (exportData.ExportTextures == ExportSettings.TextureExportMode.Export)
                {
                    if (Directory.Exists(ExportFolder))
                    {
                        string[] files = Directory.GetFiles(ExportFolder);

                        for (int i = 0; i < files.Length; i++)
                        {
                            FileInfo fileInfo = new FileInfo(files[i]);
                            // Attributes are reset to Normal first, because Directory.Delete fails
                            // on read-only files.
                            fileInfo.Attributes = FileAttributes.Normal;
                        }

                        Directory.Delete(ExportFolder, true);
                    }
                }

                sceneExporter.Dispose();

                exportSettingsDialog.SetProgress(100);
            }
            catch (Exception ex)
            {
                Logger.LogException("StartExport", ex);
                exportResult = ExportResult.ErrorReturned;
            }

            if (exportResult == ExportResult.ErrorReturned)
                transaction.RollBack();
            else
                transaction.Commit();
            transaction.Dispose();

            return exportResult;
        }

        /// <summary>
        /// ExportView3D function
        /// </summary>
        /// <param name="sceneExporter">SceneExporter. The model exported to Telriro.</param>
        /// <param name="sceneImporter">SceneImporter. The scene exported to Telriro.</param>
        /// <param name="document">Document. The Revit document exported to Telriro.</param>
        /// <param name="view3D">View3D. The 3D view exported to Telriro.</param>
        /// <param name="exportData">Options for controlling the export.</param>
        /// <returns> True if the export is successful, else False.</returns>
        internal bool ExportView3D(SceneExporter sceneExporter, SceneImporter sceneImporter, Document document, View3D view3D,
            ExportSettings exportData)
        {
            var geometryCExporterContext = new ModelExportContext(application, sceneExporter, uiDocument, sceneImporter,
                document, exportData);

            CustomExporter customExporter = new CustomExporter(document, geometryCExporterContext);

            // The callback is detached on both the success and failure paths, so the context stops
            // calling into this command after the export.
            geometryCExporterContext.progressCallback += UpdateProgress;

            try
            {
                geometryCExporterContext.exporter = this;

                // Errors on single elements do not abort the export. With IncludeGeometricObjects
                // false, model curves and similar geometry are not sent to the context.
                customExporter.ShouldStopOnError = false;
                customExporter.IncludeGeometricObjects = false;

                //Start exporting elements from 3D view
                customExporter.Export(view3D);

                geometryCExporterContext.progressCallback -= UpdateProgress;
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("ExportView3D", ex);
                geometryCExporterContext.progressCallback -= UpdateProgress;
                return false;
            }
        }
        #endregion

        private void UpdateProgress(float fProgress)
        {
            // Maps export progress 0..1 onto 30..80; 0.5 shows as 55.
            exportSettingsDialog.SetProgress(30 + (int) (50.0f * fProgress));
        }

        /// <summary>
        /// Empty until StartExport sets it from destPath.
        /// </summary>
        internal string ExportFolder = "";
    }
}
