/*
 * Carries one progress value onto the dialog's thread and applies it to the bar.
 */
namespace JalreBex.BelneTo.Revit
{
	public partial class ExportSettingsDialog
	{
		private sealed class ProgressUpdater
		{
			public ExportSettingsDialog Dialog;

			public int ProgressValue;

			public ProgressUpdater()
			{
			}

			internal void UpdateProgressBar()
			{
				// Unchanged values and values above 100 are skipped.
				if (Dialog.progressBar.Value == ProgressValue || ProgressValue > 100)
				{
					return;
				}
				Dialog.progressBar.Value = ProgressValue;
				Dialog.Invalidate();
				Dialog.Refresh();
			}
		}
	}
}
