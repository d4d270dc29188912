using System;
using NLog;

namespace ObleTor.Clients.Windows.Ui
{
	/// <summary>
	/// The command line: "--server URL" (the server to log in to), "--wipe" (remove all local
	/// data first), "--name NAME" (the application name: data folder and single instance; default
	/// "ObleTor"), and a URI to open.
	/// </summary>
	public class StartupOptions
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public const string DefaultApplicationName = "ObleTor";

		/// <summary>
		/// An argument that is not known, or an option without its value, is logged and left out.
		/// </summary>
		public StartupOptions(string[] args)
		{
			ApplicationName = DefaultApplicationName;
			for (int i = 0; i < args.Length; i++)
			{
				Uri uri;
				switch (args[i])
				{
					case "--server":
						if (Uri.TryCreate(Value(args, ++i), UriKind.Absolute, out uri))
							Server = uri;
						else
							logger.Warn("Ignoring --server without a server address");
						break;
					case "--wipe":
						WipeAll = true;
						break;
					case "--name":
						ApplicationName = Value(args, ++i) ?? ApplicationName;
						break;
					default:
						if (Uri.TryCreate(args[i], UriKind.Absolute, out uri))
							OpenUri = uri;
						else
							logger.Warn("Ignoring unknown argument {0}", args[i]);
						break;
				}
			}
		}

		public string ApplicationName { get; private set; }
		public Uri OpenUri { get; private set; }
		public bool WipeAll { get; private set; }
		public Uri Server { get; private set; }

		private static string Value(string[] args, int index)
		{
			if (index < args.Length)
				return args[index];
			logger.Warn("Ignoring {0} without a value", args[index - 1]);
			return null;
		}
	}
}
