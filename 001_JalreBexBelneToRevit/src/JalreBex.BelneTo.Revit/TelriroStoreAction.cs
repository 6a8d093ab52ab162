/*
 * Revit command that opens the store page. It reads the address from the localized strings and
 * hands it to the shell. Failures are logged rather than shown.
 */
#region Imports

using System;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using Localization;

#endregion

namespace JalreBex.BelneTo.Revit
{

	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class TelriroStoreAction : IExternalCommand
    {

        #region IExternalCommand methods

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                string url = LocalizationManager.GetString("TOOLBAR_STORE_URL");
                // A missing or empty string skips the launch silently.
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup or the launch end up here.
                Logger.LogException("NotifyUpdateForm linkLabel", ex);
            }

            // Revit gets Succeeded even when no page was opened.
            return Result.Succeeded;
        }

        #endregion IExternalCommand methods
    }
}
