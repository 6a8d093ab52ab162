// Stand-in of Revit's host process: does Revit's part for one add-in and no more.
// Usage: RevitHost.exe <manifest.addin> <model.txt>
// Reads the manifest, creates the add-in's IExternalApplication, calls OnStartup, runs raised external events, opens the
// model file (stand-in format, see RevitAPI/ModelLoader.cs) as the active document and shows one window with a button per
// ribbon push button; a click runs the command (after its availability class). "Reload model" re-reads the edited model
// file (DocumentChanged), "Save" raises DocumentSaved; closing the window raises DocumentClosing and calls OnShutdown.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
	internal static class Program
	{
		static UIApplication s_application;
		static Label s_status;

		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: RevitHost.exe <manifest.addin> <model.txt>");
				return 2;
			}
			string manifest = Path.GetFullPath(args[0]);
			XElement addIn = XDocument.Load(manifest).Root.Elements("AddIn").First(a => (string)a.Attribute("Type") == "Application");
			string addInFolder = Path.GetDirectoryName(manifest);
			// The add-in's own dependencies (e.g. a resource reader named in its resources) are found beside it
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				string dependency = Path.Combine(addInFolder, new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(dependency) ? Assembly.LoadFrom(dependency) : null;
			};
			Assembly assembly = Assembly.LoadFrom(Path.Combine(addInFolder, ((string)addIn.Element("Assembly")).Trim()));
			var externalApplication = (IExternalApplication)Activator.CreateInstance(assembly.GetType(((string)addIn.Element("FullClassName")).Trim(), true));

			s_application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
			var controlledApplication = new UIControlledApplication(s_application);
			Log("OnStartup: " + externalApplication.OnStartup(controlledApplication));
			RunRaisedEvents();
			Log("Opened " + s_application.OpenAndActivateDocument(args[1]).Document.PathName);
			RunRaisedEvents();

			var window = new Form { Text = "Revit stand-in - " + Path.GetFileName(args[1]), Width = 420, Height = 480 };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
			foreach (RibbonPanel panel in controlledApplication.GetRibbonPanels())
			{
				foreach (PushButton button in panel.GetItems().OfType<PushButton>())
					AddButton(buttons, panel.Name + " / " + button.ItemText.Replace("\n", " "), () => RunCommand(button, addInFolder)).Name = button.Name;
			}
			AddButton(buttons, "Reload model", () => s_application.ActiveUIDocument.Document.Reload());
			AddButton(buttons, "Save", () => s_application.ActiveUIDocument.Document.Save());
			s_status = new Label { Dock = DockStyle.Bottom, Height = 40 };
			window.Controls.Add(buttons);
			window.Controls.Add(s_status);
			Application.Run(window);
			s_application.ActiveUIDocument?.Document.Close(false);
			Log("OnShutdown: " + externalApplication.OnShutdown(controlledApplication));
			return 0;
		}

		static Button AddButton(FlowLayoutPanel buttons, string text, Action action)
		{
			var button = new Button { Text = text, Width = 380, Height = 32 };
			button.Click += (sender, e) =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log(text + " failed: " + ex);
					MessageBox.Show(ex.Message, text);
				}
				RunRaisedEvents();
			};
			buttons.Controls.Add(button);
			return button;
		}

		static void RunCommand(PushButton button, string addInFolder)
		{
			Assembly assembly = Assembly.LoadFrom(Path.Combine(addInFolder, button.AssemblyName));
			if (!string.IsNullOrEmpty(button.AvailabilityClassName))
			{
				var availability = (IExternalCommandAvailability)Activator.CreateInstance(assembly.GetType(button.AvailabilityClassName, true));
				var categories = new CategorySet();
				Document document = s_application.ActiveUIDocument?.Document;
				foreach (ElementId id in s_application.ActiveUIDocument?.Selection.GetElementIds() ?? new ElementId[0])
				{
					if (document.GetElement(id)?.Category != null) categories.Insert(document.GetElement(id).Category);
				}
				if (!availability.IsCommandAvailable(s_application, categories))
				{
					Log(button.Name + ": not available");
					return;
				}
			}
			var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(button.ClassName, true));
			string message = string.Empty;
			Result result = command.Execute(new ExternalCommandData { Application = s_application }, ref message, new ElementSet());
			Log(button.Name + ": " + result + (message.Length > 0 ? " (" + message + ")" : ""));
		}

		static void RunRaisedEvents()
		{
			int count = ExternalEvent.ExecutePending(s_application);
			if (count > 0) Log("Ran " + count + " external event(s)");
		}

		static void Log(string text)
		{
			Console.WriteLine(text);
			if (s_status != null) s_status.Text = text;
		}
	}
}
