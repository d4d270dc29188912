/*
 * Starts the WPF application and stops it again. On startup it logs the version and arguments,
 * parses the options and checks whether another instance is already running. If one is, it passes
 * the open URI to that instance and shuts down. Otherwise it sets the UI language, builds and
 * initialises the SimpleClient, binds it to a new MainWindow, starts it and handles any URI given
 * on the command line. On exit it disposes the client and removes the power event handler.
 * Unhandled UI-thread exceptions are logged and swallowed, so the application keeps running.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Ui.Services;
using ObleTor.Clients.Windows.Ui.Windows;
using ObleTor.Clients.Windows.Util.Api;
using Microsoft.Win32;
using NLog;
using NLog.Config;
using UiSettings = ObleTor.Clients.Windows.Ui.Properties.Settings;

namespace ObleTor.Clients.Windows.Ui
{
	/// <summary>
	///     Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		private MainWindow mainWindow;

		private SimpleClient client;
		private SingletonManager singletonManager;
		private UserActionWindowManager userActionWindowManager;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			var version = Assembly.GetExecutingAssembly().GetName().Version;
			logger.Info("Starting version {0}", version);

			var startupOptions = new StartupOptions(e.Args);
			logger.Info("Arguments were [ {0} ]", string.Join(", ", e.Args));

			var uiSettings = new UiSettings();

			// The application name and ToForeground are handed to SingletonManager. ToForeground
			// queues its work on the UI dispatcher, so it can be called from any thread.
			singletonManager = new SingletonManager(startupOptions.ApplicationName, ToForeground);
			if (!singletonManager.IsFirstInstance)
			{
				logger.Info("Sending open {0} to existing instance", startupOptions.OpenUri);
				singletonManager.ActivateOriginalInstance(startupOptions.OpenUri);
				logger.Info("Stopping as there is another instance running already");
				// Exit code 1 marks a second instance that handed off its work. The return skips
				// all further setup, which leaves client and mainWindow null; Application_Exit has
				// to allow for that.
				Shutdown(1);
				return;
			}

			// This replaces the default Language of every FrameworkElement with the current
			// culture, so WPF bindings format dates and numbers for the user's locale. It runs
			// before any window is created.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement),
				new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			client = new SimpleClient(startupOptions.ApplicationName);
			client.ShowDialog += ShowDialog;
			userActionWindowManager = new UserActionWindowManager(client);

			// Logging is set up before WipeAllFiles, Init and Start run, so their trace output
			// already passes through the extra channel rules.
			ConfigurePortableCoreLogging(client);

			if (startupOptions.WipeAll)
			{
				logger.Trace("Wiping application");
				client.WipeAllFiles();
			}

			client.Init();
			client.DefaultServer = startupOptions.Server != null ? startupOptions.Server : new Uri(uiSettings.DefaultServer);
			client.DefaultServerName = startupOptions.Server != null ? startupOptions.Server.Host : uiSettings.DefaultServerName;
			client.Dispatcher = Current.Dispatcher;
			client.MaximumHttpConnections = uiSettings.MaximumHttpConnections;

			mainWindow = new MainWindow();
			mainWindow.DocumentLauncher = new DocumentLauncher(Current.Dispatcher);

			// The client is the window's binding source. The window is shown before client.Start,
			// so it exists before the client starts.
			mainWindow.DataContext = client;
			mainWindow.Show();

			client.Start();

			logger.Info("Started");

			// The handler only logs power mode changes; it is removed again in Application_Exit.
			SystemEvents.PowerModeChanged += OnPowerModeChanged;

			if (startupOptions.OpenUri != null)
			{
				client.HandleUri(startupOptions.OpenUri);
			}
		}

		private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			logger.Info("Power mode {0}", e.Mode);
		}

		/// <summary>
		/// This reads Current.MainWindow rather than the mainWindow field. If no main window
		/// exists, the request is logged and dropped, including its URI.
		/// </summary>
		private void ToForeground(Uri openUri)
		{
			Current.Dispatcher.InvokeAsync(() =>
			{
				var mainWindow = Current.MainWindow;
				if (mainWindow == null)
				{
					logger.Error("Ignoring request to to come to foreground as don't have a main window");
					return;
				}

				mainWindow.Activate();
				if (openUri != null)
				{	
					logger.Info("Received request to open {0}", openUri);
					client.HandleUri(openUri);
				}
			});
		}

		/// <summary>
		/// For each channel named in DebugTraceChannels, this raises the client's threshold to
		/// Trace and adds a Debug-level NLog rule for every target that is not a wrapper. An empty
		/// list, which is the default, leaves the configuration unchanged. Assigning Configuration
		/// back makes NLog apply the added rules.
		/// </summary>
		private void ConfigurePortableCoreLogging(SimpleClient client)
		{
			var uiSettings = new UiSettings();
			var channelNames = uiSettings.DebugTraceChannels;
			if (channelNames.Count <= 0)
				return;

			var nlogConfig = LogManager.Configuration;
			var terminalTargets = nlogConfig.AllTargets
				.Where(target => !(target is NLog.Targets.Wrappers.WrapperTargetBase))
				.ToArray();

			foreach (var channelName in channelNames)
			{
				client.SetLoggingThreshold(channelName, MessageLevel.Trace);
				foreach (var terminalTarget in terminalTargets)
					nlogConfig.LoggingRules.Add(new LoggingRule(channelName, LogLevel.Debug, terminalTarget));
			}

			LogManager.Configuration = nlogConfig;
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			logger.Info("Exiting");
			// This is null when the process was a second instance that shut down before creating
			// the client.
			if (client != null)
			{
				client.Dispose();
				client = null;
			}

			if (mainWindow != null)
				mainWindow = null;

			SystemEvents.PowerModeChanged -= OnPowerModeChanged;
			logger.Info("Exited");
		}

		private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			logger.ErrorException("Unhandled exception caught", e.Exception);

			// Marking the exception handled stops WPF from terminating the process.
			e.Handled = true;
		}

		/// <summary>
		/// For modal requests the message box is owned by the main window; otherwise, or before
		/// that window exists, it has no owner. MessageBox.Show blocks in both cases, and
		/// resultCallback then runs on the same thread with the button the user chose.
		/// </summary>
		private void ShowDialog(bool modal, string text, string caption, MessageBoxButton buttons, MessageBoxImage image, DialogResultDelegate resultCallback)
		{
			var parent = modal ? mainWindow : null;

			var result = parent != null
				? MessageBox.Show(parent, text, caption, buttons, image)
				: MessageBox.Show(text, caption, buttons, image);
			resultCallback.Invoke(result);
		}
	}
}
