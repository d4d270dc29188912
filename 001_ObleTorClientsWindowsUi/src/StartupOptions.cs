using System;

namespace ObleTor.Clients.Windows.Ui
{
	/// <summary>
	/// The command line: "--server URL" (the server to log in to), "--wipe" (remove all local
	/// data first), "--name NAME" (the application name: data folder and single instance; default
	/// "ObleTor"), and a URI to open.
	/// </summary>
	public class StartupOptions
	{
		public const string DefaultApplicationName = "ObleTor";

		public StartupOptions(string[] args)
		{
			ApplicationName = DefaultApplicationName;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--server":
						Server = new Uri(Value(args, ++i, "--server"));
						break;
					case "--wipe":
						WipeAll = true;
						break;
					case "--name":
						ApplicationName = Value(args, ++i, "--name");
						break;
					default:
						Uri uri;
						if (!Uri.TryCreate(args[i], UriKind.Absolute, out uri))
							throw new ArgumentException("Unknown argument: " + args[i]);
						OpenUri = uri;
						break;
				}
			}
		}

		public string ApplicationName { get; private set; }
		public Uri OpenUri { get; private set; }
		public bool WipeAll { get; private set; }
		public Uri Server { get; private set; }

		private static string Value(string[] args, int index, string option)
		{
			if (index >= args.Length)
				throw new ArgumentException(option + " needs a value");
			return args[index];
		}
	}
}
