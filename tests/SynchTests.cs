/*
 * Runs the synch command end to end against copies of the sample models. Each test points the
 * synch port at a free loopback port, then starts a viewer or a scripted listener there, opens a
 * model and runs the command through Synch. Synch captures and dismisses the forms the command
 * shows. Assertions then check the viewer's reports, the element ids it holds or the captured text
 * against localized strings. The collection attribute keeps these tests from running in parallel
 * with other tests in the same collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalnoRo.Framework.Gallelia;
using JalreBex.BelneTo.Revit;
using Microsoft.Win32;
using TelriRo.RevitExport;
using Xunit;

[Collection("ExportSettingsStore")]
public class SynchTests
{
    readonly UIApplication m_application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
    readonly string m_model;
    readonly int m_port;
    /// <summary>
    /// Filled by the viewer's Report callback, one entry per received update; tests compare the
    /// text after its first colon.
    /// </summary>
    readonly List<string> m_reports = new List<string>();
    /// <summary>
    /// Text captured from the reminder or from a failed progress form during the last Synch call;
    /// it stays null when neither was shown.
    /// </summary>
    string m_shown;

    // A copy of the sample model (its own path, so that no other test's synch state applies), opened as the host does,
    // with the EventManager subscribed and the synch port set to a free loopback port.
    public SynchTests()
    {
        m_model = Path.Combine(AddinStartupTests.CopyModels(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), "sample.txt", "small.txt", "brick.png"), "sample.txt");
        new EventManager().Execute(m_application);
        // The false argument means no exception if the key is absent, so LoadSettings starts from
        // defaults every time.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Telriro\RevitExporterv2", false);
        ExportSettingsStore.LoadSettings();
        // Binding port 0 makes the OS pick a free port; the listener is stopped at once so the
        // viewer or scripted listener can bind that port later.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        m_port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ExportSettingsStore.GetRevitSettings().SetSynchPort(m_port);
    }

    // Clicks the Synch button: TelriroVisualize.Execute and its progress form. Keeps the text the form shows when the
    // synch fails, and closes it; answers the save reminder with "don't remind me again".
    Result Synch()
    {
        m_shown = null;
        // A Windows Forms timer ticks through the UI message loop, so it acts while Execute is
        // pumping messages, for example inside a modal form.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            // The forms are copied to a list first because closing one changes OpenForms during
            // the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is SaveRequiredForm)
                {
                    m_shown = form.Controls.OfType<System.Windows.Forms.Label>().Single().Text;
                    // Ticking the box before clicking means the reminder is not shown on the next
                    // synch, which the last test relies on.
                    form.Controls.OfType<CheckBox>().Single().Checked = true;
                    form.Controls.OfType<Button>().Single().PerformClick();
                }
                else if (form is SynchProgressForm && form.Controls.OfType<System.Windows.Forms.Label>().Single().Text.Length > 0)
                {
                    m_shown = form.Controls.OfType<System.Windows.Forms.Label>().Single().Text;
                    form.Close();
                }
            }
        };
        timer.Start();
        string message = null;
        Result result = new TelriroVisualize().Execute(new ExternalCommandData { Application = m_application }, ref message, null);
        // Stopped after Execute returns, so later tests' forms are not touched by this timer.
        timer.Stop();
        return result;
    }

    TelriroViewer.Viewer StartViewer()
    {
        return new TelriroViewer.Viewer(m_port) { Report = m_reports.Add };
    }

    // The Revit ids in the GUIDs of the objects the viewer holds (PackedKeyIndex.Pack).
    static long[] ElementIds(TelriroViewer.Viewer viewer)
    {
        // The element id sits in the high 32 bits of each packed key, so (1002 << 32 | 3) >> 32
        // gives 1002; Distinct merges the several objects of one element.
        return viewer.Files.Single().Value.Keys.Select(guid => guid >> 32).Distinct().ToArray();
    }

    [Fact]
    public void FirstSynchSendsTheWholeViewThenAnUpdateOnlyTheChangesAndTheDeletions()
    {
        var viewer = StartViewer();
        Document document = m_application.OpenAndActivateDocument(m_model).Document;

        Synch();
        Assert.Null(m_shown);
        Assert.Equal("17 objects received, 0 deleted, 17 in total", m_reports.Single().Split(':')[1].Trim());
        // Superset checks that every id the viewer holds is one of these listed ids.
        Assert.Superset(new HashSet<long> { 1001, 1002, 1003, 1004, 1005, 2001, 900, 901 }, new HashSet<long>(ElementIds(viewer)));

        // the user edits the model: 1002 changed, 1005 deleted, 1006 added
        string text = File.ReadAllText(m_model).Replace("box 0 10 0 30 10.5 10", "box 0 10 0 30 10.5 11");
        // Removes the text from "element 1005" up to the next blank line and inserts element 1006
        // in the same place.
        int roof = text.IndexOf("element 1005");
        File.WriteAllText(m_model, text.Remove(roof, text.IndexOf("\n\n", roof) - roof).Insert(roof, "element 1006 \"Partition\" category OST_Walls\n  mesh 100\n  box 12 1 0 12.5 10 10"));
        // Reload makes the document read the edited file before the second synch.
        document.Reload();
        Synch();

        // the project root, the Walls category and the two walls' meshes; the roof's mesh deleted
        Assert.Equal("4 objects received, 1 deleted, 17 in total", m_reports.Last().Split(':')[1].Trim());
        Assert.DoesNotContain(1005L, ElementIds(viewer));
        Assert.Contains(1006L, ElementIds(viewer));
        viewer.Stop();
    }

    [Fact]
    public void WithoutViewerTheSynchShowsNotAvailable()
    {
        m_application.OpenAndActivateDocument(m_model);

        // Nothing listens on the port, so the command gives up and returns Cancelled.
        Assert.Equal(Result.Cancelled, Synch());

        Assert.Equal(Localization.LocalizationManager.GetString("DLG_SYNCH_RESULT_VIEWERNOTAVAILABLE"), m_shown);
    }

    [Theory]
    [InlineData(ResourceCleaner.SenderError.Cancel, ExportResult.ViewerCancel)]
    [InlineData(ResourceCleaner.SenderError.Busy, ExportResult.ViewerBusy)]
    [InlineData(ResourceCleaner.SenderError.Timeout, ExportResult.ViewerBusy)]
    [InlineData(ResourceCleaner.SenderError.Unknown, ExportResult.ViewerError)]
    [InlineData(ResourceCleaner.SenderError.NotAvailable, ExportResult.ViewerNotAvailable)]
    [InlineData(ResourceCleaner.SenderError.NotConnected, ExportResult.ViewerNotAvailable)]
    [InlineData(ResourceCleaner.SenderError.Starting, ExportResult.ViewerStarting)]
    [InlineData(ResourceCleaner.SenderError.Invalid, ExportResult.ViewerInvalid)]
    public void AViewerThatRefusesTheBeginGivesItsResult(ResourceCleaner.SenderError error, ExportResult expected)
    {
        // Scripted viewer on the configured port; it answers the first request with the chosen
        // error code.
        var listener = new TcpListener(IPAddress.Loopback, m_port);
        listener.Start();
        new Thread(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                // Reads and discards the request up to its first newline, then replies with one
                // line holding the code followed by " 0".
                while (stream.ReadByte() != '\n') { }
                byte[] answer = System.Text.Encoding.ASCII.GetBytes((int)error + " 0\n");
                stream.Write(answer, 0, answer.Length);
            }
        }) { IsBackground = true }.Start();
        m_application.OpenAndActivateDocument(m_model);

        Synch();
        listener.Stop();

        // The key is built from the enum name, e.g. ViewerBusy gives DLG_SYNCH_RESULT_VIEWERBUSY;
        // Busy and Timeout both expect that text.
        Assert.Equal(Localization.LocalizationManager.GetString("DLG_SYNCH_RESULT_" + expected.ToString().ToUpperInvariant()), m_shown);
    }

    [Fact]
    public void AProjectParameterSynchIdCreatedSinceOpeningAsksToSaveAfterTheSynchUntilDismissed()
    {
        var viewer = StartViewer();
        Document document = m_application.OpenAndActivateDocument(Path.Combine(Path.GetDirectoryName(m_model), "small.txt")).Document;
        var categories = new CategorySet();
        categories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation));

        // Adds the SynchID parameter to the project information category after the document was
        // opened, so the document now has unsaved changes.
        Assert.True(new TelriroVisualize().RawCreateProjectParameter(m_application.Application, "SynchID", ParameterType.Text, true, categories, BuiltInParameterGroup.INVALID, true));
        Assert.NotNull(document.GetElement(new ElementId(500)).LookupParameter("SynchID"));

        Synch();
        // The first synch shows the save reminder, which Synch dismisses with "don't remind me
        // again" ticked; the second synch therefore shows nothing.
        Assert.Equal(Localization.LocalizationManager.GetString("DLG_NOTIFY_LABEL1"), m_shown);
        Synch();
        Assert.Null(m_shown);
        viewer.Stop();
    }
}
