/*
 * Starts the launcher. It builds the container, initialises the update module and reads the
 * command line. With /Register it registers the application and exits without any window.
 * Otherwise it builds a window and turns the events that screens publish into UI actions: launch
 * the entry point, close, bring forward, or restart elevated. It then runs the WPF application and
 * initialises the update-check module once the dispatcher is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using TordalorAppDeployInfrastructure;
using TordalorAppDeployInterfaces;
using Unity;

namespace AppDeploy
{
    /// <summary>
    /// The program's start: AppDeploy.exe applicationId certificatePath [/IgnoreUpdate] [/Register].
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The showView lambda reads this variable when a view arrives, and it is assigned only
            // after the register branch. No view may be navigated to before the window exists.
            Window window = null;
            var container = Bootstrapper.CreateContainer(args, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppDeploySettings.xml"),
                Path.GetTempPath(), view => window.Content = view);
            // UpdateModule registers the IAppDeployService that the bus needs.
            container.Resolve<UpdateModule.UpdateModule>().Initialize();
            var bus = container.Resolve<IAppDeployBus>();
            // Registering never creates the Application or the window, and never runs the
            // dispatcher.
            if (bus.CommandLine.Register)
            {
                bus.RegisterApplication();
                return;
            }

            var application = new Application();
            window = new Window { Title = "Tordalor AppDeploy", SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            // Handlers run on the UI thread once the application runs, whichever thread publishes.
            void OnUiThread<T>(CompositePresentationEvent<T> e, Action<T> handler) => e.Subscribe(payload => window.Dispatcher.InvokeAsync(() => handler(payload)));
            var events = container.Resolve<IEventAggregator>();
            OnUiThread(events.GetEvent<LaunchAppEvent>(), entryPoint =>
            {
                // An empty or null entry point launches nothing and only closes the program.
                if (!String.IsNullOrEmpty(entryPoint))
                    Process.Start(entryPoint);
                application.Shutdown();
            });
            OnUiThread(events.GetEvent<CloseEvent>(), _ => application.Shutdown());
            OnUiThread(events.GetEvent<ShowEvent>(), _ => window.Activate());
            OnUiThread(events.GetEvent<UacRestartEvent>(), _ =>
            {
                // Each argument is wrapped in quotes so that paths with spaces survive the
                // restart. For example, App and C:\my certs\pub.cer become "App" "C:\my
                // certs\pub.cer".
                var arguments = String.Join(" ", args.Select(a => $"\"{a}\""));
                // The runas verb asks Windows for elevation. The current instance then shuts down,
                // leaving the elevated copy to run.
                Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, arguments) { Verb = "runas" });
                application.Shutdown();
            });

            // Startup is raised once the dispatcher runs, so the screen's commands capture the UI thread's context.
            application.Startup += (s, e) => container.Resolve<UpdateCheckModule.UpdateCheckModule>().Initialize();
            // Blocks until a handler above calls Shutdown or the window is closed.
            application.Run(window);
        }
    }
}
