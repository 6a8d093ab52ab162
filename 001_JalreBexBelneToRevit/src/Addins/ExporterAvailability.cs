/*
 * Lets Revit enable the export command in every context, whatever document or category selection
 * is active.
 */
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace JalreBex.BelneTo.Revit
{
    public class ExporterAvailability : IExternalCommandAvailability
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsCommandAvailable(
      UIApplication applicationData,
      CategorySet selectedCategories)
        {
            // Returning true unconditionally means the command is never greyed out.
            return true;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExporterAvailability()
        {
        }
    }
}
