/*
 * Creates a ribbon tab and a panel with the same name at startup, then adds five push buttons.
 * Each button's command class is found in this assembly by putting JalreBex.BelneTo.Revit. in
 * front of the command name. The first three buttons are bound to ExporterAvailability, which
 * Revit asks whether they are enabled. The store and help buttons have no availability class.
 */
using System.Reflection;
using Autodesk.Revit.UI;
using Localization;

namespace Ribbon
{
    internal static class RibbonBuilder
    {
        private const string TabName = "Telriro";

        internal static bool OnStartup(UIControlledApplication application)
        {
            application.CreateRibbonTab(TabName);
            RibbonPanel panel = application.CreateRibbonPanel(TabName, TabName);
            AddButton(panel, "TelriroExporter", "RIBBON_BUTTON", true);
            AddButton(panel, "TelriroVisualize", "RIBBON_SYNCH", true);
            AddButton(panel, "TelriroSettings", "RIBBON_SETTINGS", true);
            AddButton(panel, "TelriroStoreAction", "RIBBON_STORE", false);
            AddButton(panel, "TelriroFeedbackAction", "RIBBON_HELP", false);
            return true;
        }

        private static void AddButton(RibbonPanel panel, string command, string labelKey, bool needsDocument)
        {
            PushButtonData buttonData = new PushButtonData(command, LocalizationManager.GetString(labelKey),
                Assembly.GetExecutingAssembly().Location, "JalreBex.BelneTo.Revit." + command);
            if (needsDocument)
            {
                buttonData.AvailabilityClassName = typeof(JalreBex.BelneTo.Revit.ExporterAvailability).FullName;
            }
            panel.AddItem(buttonData);
        }
    }
}
