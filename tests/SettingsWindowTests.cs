using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalreBex.BelneTo.Revit;
using Microsoft.Win32;
using TelriRo.RevitExport;
using Xunit;

/// <summary>
/// Tests in this collection run one at a time because they share the static settings store and the
/// same registry key.
/// </summary>
[Collection("ExportSettingsStore")]
public class SettingsWindowTests
{
    static T Find<T>(Form form, string name) where T : System.Windows.Forms.Control
    {
        // This searches nested controls too, and it throws if the name is missing or the control
        // has another type.
        return (T)form.Controls.Find(name, true)[0];
    }

    // A copy of a sample model, open in a stand-in Revit whose document events reach the EventManager.
    static Document OpenModelCopy(string name)
    {
        // Each call copies to a unique file, so edits and synch history from one test never reach
        // another.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/models", name), path);
        var application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        // The EventManager is subscribed before the document opens, so it sees that document's
        // events.
        new EventManager().Execute(application);
        return application.OpenAndActivateDocument(path).Document;
    }

    [Fact]
    public void SaveAsDefaultIsReadAtTheNextStartAndResetRestoresTheFactorySettings()
    {
        // With no saved key, LoadSettings starts from the factory settings. The false argument
        // keeps a missing key from throwing.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Telriro\RevitExporterv2", false);
        ExportSettingsStore.LoadSettings();
        var form = new SynchSettingsForm(OpenModelCopy("small.txt"));
        form.Show();
        Find<CheckBox>(form, "UseTMObjectcheckBox").Checked = false;
        Find<CheckBox>(form, "ExcludeSmallObjects").Checked = true;
        Find<TextBox>(form, "MinimalSizeMeter").Text = "0.1";
        // The inch box follows the metre box: 0.1 m is 3.93700… in, shown with four decimals.
        Assert.Equal("3.9370", Find<TextBox>(form, "MinimalSizeInch").Text);
        form.CollapseMode.SelectedIndex = 1;
        Assert.False(Find<CheckBox>(form, "ExportBimcheckBox").Enabled); // BIM information only without collapse
        Find<TextBox>(form, "porttextBox").Text = "5123";
        Find<Button>(form, "SaveAsDefaultsbutton").PerformClick();

        // Reset changes only the current settings. The defaults saved just before stay stored, as
        // the load at the next start shows.
        Find<Button>(form, "ResetToFactorybutton").PerformClick();
        Assert.True(Find<CheckBox>(form, "UseTMObjectcheckBox").Checked);
        Assert.Equal("-1", Find<TextBox>(form, "porttextBox").Text);
        form.Close();
        Assert.True(ExportSettingsStore.GetRevitSettings().GetUseTelriroObjects());

        ExportSettingsStore.LoadSettings(); // a new start reads what was saved as default
        ExportSettings settings = ExportSettingsStore.GetRevitSettings();
        Assert.False(settings.GetUseTelriroObjects());
        Assert.True(settings.ExcludeSmallObjects);
        Assert.Equal(0.1f, settings.GetSmallObjectThreshold());
        Assert.Equal(ExportSettings.CollapseModeKind.ByMaterial, settings.CollapseMode);
        Assert.Equal(5123, settings.GetSynchPort());
    }

    [Fact]
    public void TheHistoryShowsTheRecordedChangesAndClosingWithSettingsThatInvalidateTheSynchFlushesIt()
    {
        ExportSettingsStore.LoadSettings();
        Document document = OpenModelCopy("small.txt");
        SynchProgressForm.Document = document; // the EventManager records the changes of the synched document
        // Renaming "Floor" modifies element 1002. Renumbering 1003 to 1004 removes one element and
        // adds another.
        File.WriteAllText(document.PathName, File.ReadAllText(document.PathName)
            .Replace("\"Floor\"", "\"Floor 2\"").Replace("element 1003", "element 1004"));
        document.Reload();

        var form = new SynchSettingsForm(document);
        Assert.Equal("Added: 1     Modified: 1     Removed: 1", Find<Label>(form, "historylabel").Text);
        var history = new DetailedHistoryForm(document);
        Assert.StartsWith("Block [ElmtID=1004  /  GUID=", Find<TextBox>(history, "AddedtextBox").Text);
        Assert.EndsWith("] : Generic Model" + Environment.NewLine, Find<TextBox>(history, "AddedtextBox").Text);
        Assert.StartsWith("Floor 2 [ElmtID=1002", Find<TextBox>(history, "ModifiedtextBox").Text);
        // A deleted element's name can no longer be read, so it is listed as "#missing??".
        Assert.StartsWith("#missing?? [ElmtID=1003", Find<TextBox>(history, "DeletedtextBox").Text);

        form.Show();
        Find<TextBox>(form, "porttextBox").Text = "5124";
        form.Close();
        // All three recorded changes remain.
        Assert.Equal(3, EventManager.GetDocumentHistoryCount(document)); // a new port keeps the last synch valid

        form = new SynchSettingsForm(document);
        form.Show();
        // This toggles the box whatever its default, so the setting always changes.
        Find<CheckBox>(form, "UseTMMaterialcheckBox").Checked ^= true;
        form.Close();
        Assert.False(EventManager.DocumentHasHistory(document));
    }
}
