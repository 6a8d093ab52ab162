/*
 * Declares the export outcome codes and the exporter contract: one call gives a scene name,
 * another starts an export to a path with settings and returns one of those codes.
 */
namespace JalreBex.BelneTo.Revit
{
    public enum ExportResult
    {
        None,
        NothingDone,
        AllDone,
        ErrorReturned,
        ViewerCancel,
        ViewerBusy,
        ViewerError,
        ViewerNotAvailable,
        ViewerStarting,
        ViewerInvalid
    }

    public interface ITelriRoExporter
    {
        string GetSceneName();

        ExportResult StartExport(string destPath, ExportSettings exportData);
    }
}
