/*
 * Revit command that opens a settings dialog for the active document, but only after two checks
 * pass. Execute first requires an open document and then an active view the exporter accepts. If
 * either check fails, a localized warning is shown and Revit gets Cancelled. Otherwise the form is
 * shown modally.
 */
#region Imports

using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Bridge;
using Localization;

#endregion


namespace JalreBex.BelneTo.Revit
{
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	public class TelriroSettings : IExternalCommand
	{
		/// <summary>
		/// Each call to Execute overwrites these fields.
		/// </summary>
		Autodesk.Revit.ApplicationServices.Application application;

		Document document;
		
		UIDocument uiDocument;
		
		SynchSettingsForm settingsForm;

        #region IExternalCommand methods

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
			application = commandData.Application.Application;

			//check on the current open 3d view
			uiDocument = commandData.Application.ActiveUIDocument;
			if (uiDocument == null)
			{
				MessageBox.Show
				(
					LocalizationManager.GetString("DLG_OPEN_DOCUMENT"),
					LocalizationManager.GetString("DLG_OPEN_DOCUMENT_TITLE"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation
				);
				return Result.Cancelled;
			}

			document = uiDocument.Document;
			// Cancelled is returned here, before any form is built, when the exporter rejects the
			// active view.
			if (!RevitMaterialExporter.CanExportActiveView(commandData.Application, null, false))
			{
				MessageBox.Show
				(
					LocalizationManager.GetString("DLG_OPEN_3DVIEW"),
					LocalizationManager.GetString("DLG_OPEN_3DVIEW_TITLE"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation
				);
				return Result.Cancelled;
			}

			// The dialog's owner is looked up from this process's main window handle.
			IWin32Window w = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
			
			// Instancing the options form
			settingsForm = new SynchSettingsForm(document);
			settingsForm.ShowDialog(w);
			// Succeeded is returned however the dialog was closed.
			return Result.Succeeded;
		}

        #endregion IExternalCommand methods

    }

}
