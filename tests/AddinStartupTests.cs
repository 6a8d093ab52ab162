using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using JalreBex.BelneTo.Revit;
using Microsoft.Win32;
using TelriRo.RevitExport;
using Xunit;

// The add-in keeps its settings in static fields and in the (Mono) registry: tests that use them share one collection.
[Collection("ExportSettingsStore")]
public class AddinStartupTests
{
    internal static string ModelPath(string name)
    {
        // The path climbs four folders from the test assembly's base directory; moving the build
        // output or the models folder breaks every test that loads a model.
        return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/models", name));
    }

    // Copies these files of stubs/models into `folder` (made here) and returns it.
    internal static string CopyModels(string folder, params string[] files)
    {
        Directory.CreateDirectory(folder);
        foreach (string file in files)
            File.Copy(ModelPath(file), Path.Combine(folder, file));
        return folder;
    }

    [Fact]
    public void StartupShowsRibbonLoadsDefaultSettingsAndSubscribesDocumentEvents()
    {
        // Deleting the settings key, and not failing when it is absent, makes OnStartup load the
        // defaults asserted below, whatever earlier tests saved.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Telriro\RevitExporterv2", false);
        var application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        var controlledApplication = new UIControlledApplication(application);

        Assert.Equal(Result.Succeeded, new ExporterApp().OnStartup(controlledApplication));
        // OnStartup queues exactly one external event; ExecutePending runs it and returns the
        // count, so this also fails if startup raises none or more.
        Assert.Equal(1, ExternalEvent.ExecutePending(application));

        var buttons = controlledApplication.GetRibbonPanels().Single().GetItems().Cast<PushButton>().ToList();
        Assert.Equal(new[] { "TelriroExporter", "TelriroVisualize", "TelriroSettings", "TelriroStoreAction", "TelriroFeedbackAction" },
            buttons.Select(button => button.Name));
        foreach (PushButton button in buttons)
        {
            Type command = typeof(ExporterApp).Assembly.GetType(button.ClassName);
            Assert.True(typeof(IExternalCommand).IsAssignableFrom(command), button.ClassName);
            Assert.Equal(typeof(ExporterApp).Assembly.Location, button.AssemblyName);
            Assert.False(string.IsNullOrEmpty(button.ItemText));
        }
        // Only the first three buttons carry the availability class, so the host asks it before
        // running them; the last two always run.
        Assert.All(buttons.Take(3), button => Assert.Equal(typeof(ExporterAvailability).FullName, button.AvailabilityClassName));
        Assert.All(buttons.Skip(3), button => Assert.Null(button.AvailabilityClassName));

        ExportSettings export = ExportSettingsStore.GetExportSettings();
        Assert.Equal(ExportSettings.TextureExportMode.Standard, export.ExportTextures);
        Assert.Equal(ExportSettings.ExportDetailLevel.Medium, export.ExportDetail);
        Assert.Equal(0.2f, export.GetSmallObjectThreshold());
        Assert.Equal(ExportSettings.CollapseModeKind.None, ExportSettingsStore.GetRevitSettings().CollapseMode);
        Assert.Equal(-1, ExportSettingsStore.GetRevitSettings().GetSynchPort());

        // DocumentOpened reached the EventManager: the document's SynchID is cached already.
        var document = application.OpenAndActivateDocument(ModelPath("sample.txt")).Document;
        Assert.False(EventManager.TryCacheSynchId(document));
    }

    [Fact]
    public void WithoutADocumentExportAndSynchAskForOne()
    {
        foreach (IExternalCommand command in new IExternalCommand[] { new TelriroExporter(), new TelriroVisualize() })
        {
            string caption = null;
            string message = null;
            var application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            // Execute shows a modal message box that would block the test; the timer's Tick runs
            // inside that box's message loop, takes the most recently opened form, records its
            // caption and closes it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Stopping first makes the Tick fire once, so it never closes a later form.
                    timer.Stop();
                    System.Windows.Forms.Form messageBox = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Last();
                    caption = messageBox.Text;
                    messageBox.Close();
                };
                timer.Start();

                Assert.Equal(Result.Cancelled, command.Execute(new ExternalCommandData { Application = application }, ref message, null));
            }
            Assert.Equal(Localization.LocalizationManager.GetString("DLG_OPEN_DOCUMENT_TITLE"), caption);
        }
    }

    [Fact]
    public void SettingsComeBackFromTheRegistryAsSaved()
    {
        // Loading first puts the static settings in the registry's current state before they are
        // edited.
        ExportSettingsStore.LoadSettings();
        ExportSettings export = ExportSettingsStore.GetExportSettings();
        ExportSettings revit = ExportSettingsStore.GetRevitSettings();
        export.CollapseMode = (ExportSettings.CollapseModeKind)(1 + 1); // the dialogs store the list index + 1
        export.ExportTextures = ExportSettings.TextureExportMode.None;
        export.ExportContent = ExportSettings.ExportContentKind.SelectedOnly;
        export.SetExportVegetation(false);
        revit.CollapseMode = ExportSettings.CollapseModeKind.ByFamily;
        revit.SetSynchPort(5123);
        revit.SetUseTelriroObjects(false);
        revit.SetSmallObjectThreshold(export.GetSmallObjectThreshold() + 0.25f); // each keeps its own
        // The clones keep the edited values, so the comparison after the reload checks what was
        // read back rather than the same objects.
        var savedExport = (ExportSettings)export.CloneSettings();
        var savedRevit = (ExportSettings)revit.CloneSettings();

        ExportSettingsStore.SaveExportSettings();
        ExportSettingsStore.SaveRevitSettings();
        // Reloading replaces the static settings with what the two Save calls wrote; the
        // assertions then hold only if every edited field survives the registry.
        ExportSettingsStore.LoadSettings();

        Assert.Equal(ExportSettings.CollapseModeKind.ByMaterial, ExportSettingsStore.GetExportSettings().CollapseMode);
        Assert.True(savedExport.IsEquivalentTo(ExportSettingsStore.GetExportSettings()));
        Assert.True(savedRevit.IsEquivalentTo(ExportSettingsStore.GetRevitSettings()));
    }
}
