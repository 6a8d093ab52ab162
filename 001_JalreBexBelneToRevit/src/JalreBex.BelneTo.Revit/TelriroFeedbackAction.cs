using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using Localization;
using System;
using System.Diagnostics;

namespace JalreBex.BelneTo.Revit
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TelriroFeedbackAction : IExternalCommand
    {
        /// <summary>
        /// Opens the localized HELPLINK entry through the shell. An empty entry does nothing, and
        /// failures are only logged, so Revit always sees success.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                string helpLink = LocalizationManager.GetString("HELPLINK");

                if (!string.IsNullOrEmpty(helpLink))
                {
                    Process.Start(helpLink);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("NotifyUpdateForm linkLabel", ex);
            }

            return Result.Succeeded;
        }
    }
}
