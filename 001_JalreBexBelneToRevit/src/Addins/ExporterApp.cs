/*
 * Serves as the Revit add-in entry point: at startup it initialises the Gallelia library, hooks
 * process exit so the library is shut down, queues an external event, loads stored export settings
 * and builds the ribbon. If the ribbon fails, startup reports failure and skips the rest.
 * Otherwise it fetches a remote version string and, when that is non-empty and differs from this
 * assembly's file version, shows a modal update notice centred on Revit's screen. The static
 * helpers at the end are thin cast-and-call wrappers over framework APIs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using DalnoRo.Framework.Gallelia;

namespace JalreBex.BelneTo.Revit
{
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class ExporterApp : IExternalApplication
    {
        /// <summary>
        /// Set once by the static constructor before any other member runs; sm_pClientPath is the
        /// folder holding the add-in assembly.
        /// </summary>
        internal static string AssemblyLocation;
        internal static string sm_pClientPath;
        /// <summary>
        /// Kept for the app's lifetime; an ExternalEvent lets the EventManager handler run inside
        /// Revit's API context when Revit next becomes idle.
        /// </summary>
        private ExternalEvent m_pExportEvent;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OnProcessExit(object pObject, EventArgs e)
        {
            // Unhooks itself first so Shutdown runs once per registration; a new delegate for the
            // same static method equals the one added, so the removal matches.
            ExporterApp.RemoveProcessExitHandler(AppDomain.CurrentDomain, new EventHandler(ExporterApp.OnProcessExit));
            Library.Shutdown();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string CheckForUpdate(
      string url)
        {
            string result = string.Empty;
            // Any failure, such as a timeout after 3000 ms, a DNS error or a non-success status
            // thrown as WebException, is swallowed and yields the empty string, so startup never
            // fails on the update check.
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
                httpWebRequest.Timeout = 3000;
                httpWebRequest.ReadWriteTimeout = 3000;
                httpWebRequest.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse) httpWebRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            result = new StreamReader(responseStream, System.Text.Encoding.UTF8).ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetVersionString()
        {
            string version = "v" + FileVersionInfo.GetVersionInfo ( Assembly.GetExecutingAssembly().Location ).FileVersion;
            version = version.ToLower();
            version = version.Trim();
            return version;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Screen ActiveScreen(UIControlledApplication application)
        {
            Process currentProcess = Process.GetCurrentProcess();
            if (currentProcess != null)
                return Screen.FromHandle(currentProcess.MainWindowHandle);
            return Screen.PrimaryScreen;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Result OnStartup(
      UIControlledApplication application)
        {
            DalnoRo.Framework.Gallelia.Library.Initialize();
            AppDomain.CurrentDomain.ProcessExit += new EventHandler ( ExporterApp.OnProcessExit );
            this.m_pExportEvent = ExternalEvent.Create ( new EventManager() );
            // Raise only queues the request; the handler's Execute runs later, once Revit can
            // service external events.
            this.m_pExportEvent.Raise();
            ExporterApp.LoadSettings();
            if (!global::Ribbon.RibbonBuilder.OnStartup(application))
                return Result.Failed;

            string latestVersion = ExporterApp.CheckForUpdate("https://updates.example/2020_DirectLinkRevit2018.txt");
            latestVersion = latestVersion.ToLower();
            latestVersion = latestVersion.Trim();
            string currentVersion = ExporterApp.GetVersionString();
            // An empty string means the check failed or returned nothing, so no notice is shown.
            // Only exact equality skips the notice, so any mismatch, an older remote string
            // included, shows it.
            if (!(latestVersion != string.Empty))
                return Result.Succeeded;
            if (latestVersion.CompareTo(currentVersion) == 0)
                return Result.Succeeded;

            NotifyUpdateForm notifyUpdateForm = new NotifyUpdateForm();
            notifyUpdateForm.SetMessage ( "DLG_NOTIFY_VERSION_LABEL", "", "https://plugins.example/telriro/plugins" );
            Screen screen = this.ActiveScreen(application);
            notifyUpdateForm.StartPosition = FormStartPosition.Manual;
            Rectangle workingArea = screen.WorkingArea;
            // Centres the form in the working area, clamped to its top-left: with X 0, width 1920
            // and a 400-wide form, X = max(0, 760) = 760; a 2000-wide form gives max(0, -40) = 0.
            notifyUpdateForm.Location = new Point()
            {
                X = Math.Max(workingArea.X, workingArea.X + (workingArea.Width - notifyUpdateForm.Width) / 2),
                Y = Math.Max(workingArea.Y, workingArea.Y + (workingArea.Height - notifyUpdateForm.Height) / 2)
            };
            // ShowDialog blocks startup until the user closes the notice, and a modal form is not
            // disposed on close, hence the explicit Dispose.
            notifyUpdateForm.ShowDialog();
            notifyUpdateForm.Dispose();
            return Result.Succeeded;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Result OnShutdown(
      UIControlledApplication application)
        {
            // Nothing is released here; Library.Shutdown runs from the ProcessExit handler
            // instead.
            return Result.Succeeded;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExporterApp()
        {
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ExporterApp()
        {
            ExporterApp.AssemblyLocation = typeof(ExporterApp).Assembly.Location;
            ExporterApp.sm_pClientPath = Path.GetDirectoryName ( ExporterApp.AssemblyLocation );
        }

		/// <summary>
		/// The wrappers below cast their object arguments back to the expected types; a wrong type
		/// throws InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RemoveProcessExitHandler(object domain, object handler)
        {
            ( (AppDomain) domain ).ProcessExit -= (EventHandler) handler;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetVersionInfo(
      object fileName)
        {
            return FileVersionInfo.GetVersionInfo((string) fileName);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object TrimString(object text)
        {
            return ((string) text).Trim();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentProcess()
        {
            return Process.GetCurrentProcess();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetScreenFromHandle(
      IntPtr handle)
        {
            return Screen.FromHandle(handle);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPrimaryScreen()
        {
            return Screen.PrimaryScreen;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateExternalEvent(
      object handler)
        {
            return ExternalEvent.Create((IExternalEventHandler) handler);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void LoadSettings()
        {
            global::TelriRo.RevitExport.ExportSettingsStore.LoadSettings();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ShowUpdateNotice(
      object form,
      object label,
      object version,
      object link)
        {
            ((NotifyUpdateForm) form).SetMessage((string) label, (string) version, (string) link);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int MaxInt(int first, int second)
        {
            return Math.Max(first, second);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowForm(object form)
        {
            return ((Form) form).ShowDialog();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAssemblyLocation(object assembly)
        {
            return ((Assembly) assembly).Location;
        }
    }
}
