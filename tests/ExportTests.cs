using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using JalreBex.BelneTo.Revit;
using Microsoft.Win32;
using TelriRo.RevitExport;
using Xunit;

[Collection("ExportSettingsStore")]
public class ExportTests
{
    const string RegistryKeyPath = @"Software\Telriro\RevitExporterv2";

    // The models are read from a copy of stubs/models in a folder whose name has capital letters (file names are case sensitive).
    static readonly string ModelFolder = AddinStartupTests.CopyModels(Path.Combine(Path.GetTempPath(), "Telriro Models " + Guid.NewGuid().ToString("N")), "sample.txt", "brick.png");

    // Runs the Export command as the host does (sample model, default settings). While its dialog is open, runs
    // `whileOpen` on it, or else exports as the dialog's Export button does after the save dialog (StartExport).
    static string Export(string model, Action<ExportSettings> change = null, Action<ExportSettingsDialog> whileOpen = null)
    {
        var application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        application.OpenAndActivateDocument(model.Contains("/") ? model : Path.Combine(ModelFolder, model));
        Registry.CurrentUser.DeleteSubKeyTree(RegistryKeyPath, false);
        ExportSettingsStore.LoadSettings();
        var settings = (ExportSettings)ExportSettingsStore.GetExportSettings().CloneSettings();
        change?.Invoke(settings);
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "scene.fbx");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var exporter = new TelriroExporter();
        var timer = new Timer { Interval = 1 };
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            var dialog = Application.OpenForms.OfType<ExportSettingsDialog>().Single();
            if (whileOpen != null)
                whileOpen(dialog);
            else
                Assert.Equal(ExportResult.AllDone, exporter.StartExport(path, settings));
            dialog.Close();
        };
        timer.Start();
        string message = null;
        Assert.Equal(Result.Cancelled, exporter.Execute(new ExternalCommandData { Application = application }, ref message, null));
        return path;
    }

    static string[] Models(string path, string type)
    {
        return Regex.Matches(File.ReadAllText(path), "Model: \\d+, \"Model::(.*)\", \"" + type + "\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    static int Count(string path, string text)
    {
        return Regex.Matches(File.ReadAllText(path), Regex.Escape(text)).Count;
    }

    [Fact]
    public void ExportWritesTheViewsElementsWithMaterialsTextureSharedGeometryAndCameras()
    {
        string path = Export("sample.txt", settings =>
        {
            settings.CollapseMode = ExportSettings.CollapseModeKind.None;
            settings.SetExcludeMEP(false); // keep the lighting fixture (an MEP category)
        });

        Assert.Equal(new[] { "Walls", "Floors", "Windows", "Roofs", "Furniture", "Desk", "Lighting Fixtures", "Pendant Light" },
            Models(path, "Null").Skip(2).ToArray());
        Assert.Equal(new[] { "{3D}", "Interior" }, Models(path, "Camera"));
        Assert.Equal(9, Models(path, "Mesh").Length); // 2 walls, floor, window frame and glass, roof, 2 desks, lamp
        Assert.Equal(8, Count(path, "Geometry: ")); // the two desks share one
        string fbx = File.ReadAllText(path);
        foreach (string material in new[] { "Brick", "Concrete", "Oak", "Glass", "Light Bulb" })
            Assert.Contains("\"Material::" + material + "\"", fbx);
        Assert.Contains("\"DiffuseColor\", \"Color\", \"\", \"A\",0.588235319,0.274509817,0.196078435", fbx); // brick
        Assert.Contains("\"TransparencyFactor\", \"Number\", \"\", \"A\",0.700000048", fbx); // glass
        // the lamp's light (a leaf folded into the fixture's node) leaves that node where it is
        Assert.Matches("\"Model::Pendant Light\", \"Null\" \\{[^}]*\"Lcl Translation\", \"\", \"A\",0,0,0\n", fbx);
        Assert.Contains("RelativeFilename: \"textures\\brick.png\"", fbx);
        Assert.Equal(0, Count(path, "Content: "));
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(path), "textures", "brick.png")));
    }

    [Fact]
    public void CollapseModesMergeByFamilyOrCategoryOrByMaterial()
    {
        Assert.Equal(new[] { "Walls", "Floors", "Windows", "Roofs", "Desk", "Pendant Light" }, Models(Export("sample.txt", settings =>
        {
            settings.CollapseMode = ExportSettings.CollapseModeKind.ByFamily;
            settings.SetExcludeMEP(false);
        }), "Mesh"));
        Assert.Equal(new[] { "Brick", "Concrete", "Oak", "Glass" },
            Models(Export("sample.txt", settings => settings.CollapseMode = ExportSettings.CollapseModeKind.ByMaterial), "Mesh"));
    }

    [Fact]
    public void InstancesWhoseBoundingBoxSizeDiffersGetTheirOwnGeometry()
    {
        string model = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(model, File.ReadAllText(AddinStartupTests.ModelPath("sample.txt")).Replace("rotate 180", "rotate 90"));

        string path = Export(model, settings => settings.CollapseMode = ExportSettings.CollapseModeKind.None);

        Assert.Equal(8, Models(path, "Mesh").Length);
        Assert.Equal(8, Count(path, "Geometry: "));
    }

    [Fact]
    public void TexturesAreEmbeddedOrLeftOut()
    {
        string embedded = Export("sample.txt", settings => settings.ExportTextures = ExportSettings.TextureExportMode.Export);
        Assert.Equal(1, Count(embedded, "Content: "));
        Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(embedded), "tmp")));

        Assert.Equal(0, Count(Export("sample.txt", settings => settings.ExportTextures = ExportSettings.TextureExportMode.None), "Texture: "));
    }

    [Fact]
    public void SmallObjectsAndUnselectedElementsAreLeftOut()
    {
        Assert.Equal(new[] { "Walls", "Floors", "Roofs" }, Models(Export("sample.txt", settings =>
        {
            settings.CollapseMode = ExportSettings.CollapseModeKind.ByFamily;
            settings.SetSmallObjectThreshold(2f);
        }), "Mesh"));

        string selected = Export("sample.txt", settings =>
        {
            settings.CollapseMode = ExportSettings.CollapseModeKind.None;
            settings.ExportContent = ExportSettings.ExportContentKind.SelectedOnly;
        });
        Assert.Equal(new[] { "Windows", "Furniture", "Desk" }, Models(selected, "Null").Skip(2).ToArray());
        Assert.Equal(3, Models(selected, "Mesh").Length); // window frame and glass, one desk
    }

    [Fact]
    public void TheDialogStoresItsChoices()
    {
        Export("sample.txt", whileOpen: dialog =>
        {
            dialog.ExportTextures.SelectedIndex = 2;
            dialog.CollapseMode.SelectedIndex = 1;
            dialog.ExportDetail.SelectedIndex = 0;
            dialog.Controls["MinimalSize"].Text = "0,5";
            var closeSaveDialog = new Timer { Interval = 200 };
            closeSaveDialog.Tick += (sender, e) =>
            {
                closeSaveDialog.Stop();
                Application.OpenForms.Cast<Form>().Last().Close();
            };
            closeSaveDialog.Start();
            ((Button)dialog.Controls["ExportButton"]).PerformClick();
        });

        ExportSettings settings = ExportSettingsStore.GetExportSettings();
        Assert.Equal(ExportSettings.TextureExportMode.None, settings.ExportTextures);
        Assert.Equal(ExportSettings.CollapseModeKind.ByMaterial, settings.CollapseMode);
        Assert.Equal(ExportSettings.ExportDetailLevel.Low, settings.ExportDetail);
        Assert.Equal(0.5f, settings.GetSmallObjectThreshold());
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            Assert.Equal(2, key.GetValue("CollapseMode"));
    }
}
