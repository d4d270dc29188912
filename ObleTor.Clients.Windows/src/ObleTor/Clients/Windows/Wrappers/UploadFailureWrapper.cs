/*
 * Keeps the parent, client-side and server-side paths and the item name of a failed upload behind
 * read-only properties, and releases its failure signal through the dispose pattern.
 */
using ObleTor.Clients.Windows.Util.Api;
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
namespace ObleTor.Clients.Windows.Wrappers {
	partial class UploadFailureWrapper : IUploadFailure {
		private NodePath clientSidePath;
		private EventBusWrapper eventBus;
		private NodePath parentPath;
		private NodePath serverSidePath;
		private readonly FailureSignal uploadFailed;
		String itemName;

		public virtual NodePath ParentPath { get { return parentPath;  } }
		public virtual NodePath ClientSidePath { get { return clientSidePath; } }
		public virtual NodePath ServerSidePath { get { return serverSidePath; } }
		public virtual String ItemName { get { return itemName;  } }

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				// The finally block disposes the failure signal even when Cleanup throws, and the
				// exception still propagates after that.
				try {
					Cleanup();
				} finally {
					((IDisposable)uploadFailed).Dispose();
				}
			}
		}
		
		public void Dispose() {
			// Passing true runs the managed cleanup, so the finalizer is no longer needed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
