using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ObleTor.Clients.Windows.Ui
{
	/// <summary>
	/// One running copy per application name: the first copy listens on a named pipe; a later
	/// copy hands it the URI it was started with (or none) and the first copy's callback runs.
	/// </summary>
	public class SingletonManager : IDisposable
	{
		private readonly string pipeName;
		private readonly Action<Uri> toForeground;
		private readonly NamedPipeServerStream server;
		private volatile bool disposed;

		public SingletonManager(string applicationName, Action<Uri> toForeground)
		{
			pipeName = "ObleTor.Singleton." + applicationName;
			this.toForeground = toForeground;
			try
			{
				server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None);
			}
			catch (IOException)
			{
				return;
			}
			IsFirstInstance = true;
			new Thread(Listen) { IsBackground = true, Name = "Singleton listener" }.Start();
		}

		public bool IsFirstInstance { get; private set; }

		/// <summary>
		/// Hands the URI (may be null) to the first copy.
		/// </summary>
		public void ActivateOriginalInstance(Uri openUri)
		{
			using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
			{
				client.Connect(5000);
				using (var writer = new StreamWriter(client))
					writer.WriteLine(openUri == null ? "" : openUri.ToString());
			}
		}

		private void Listen()
		{
			while (!disposed)
			{
				try
				{
					server.WaitForConnection();
					string line;
					using (var reader = new StreamReader(server, System.Text.Encoding.UTF8, false, 1024, true))
						line = reader.ReadLine();
					server.Disconnect();
					toForeground(string.IsNullOrEmpty(line) ? null : new Uri(line));
				}
				catch (Exception)
				{
					if (disposed)
						return;
				}
			}
		}

		public void Dispose()
		{
			disposed = true;
			if (server != null)
				server.Dispose();
		}
	}
}
