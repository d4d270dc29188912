using System;
using System.IO;

namespace ObleTor.Clients.Windows.Ui.Services
{
	/// <summary>
	/// Owns a node's content stream for a previewer, which disposes it with the adaptor.
	/// </summary>
	public class StreamAdaptor : IDisposable
	{
		public StreamAdaptor(Stream stream)
		{
			Stream = stream;
		}

		public Stream Stream { get; private set; }

		public void Dispose()
		{
			if (Stream != null)
				Stream.Dispose();
			Stream = null;
		}
	}
}
