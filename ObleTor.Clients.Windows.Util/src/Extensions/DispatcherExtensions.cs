/*
 * Lets code on a dispatcher's thread process that dispatcher's pending work synchronously before
 * continuing.
 */
namespace ObleTor.Clients.Windows.Util.Extensions
{
	using NLog;
	using System.Runtime.ExceptionServices;
	using System.Threading;
	using System.Windows;
	using System.Windows.Threading;
    using Util.Assertions;

    public static class DispatcherExtensions
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public static void DoEvents(this Dispatcher dispatcher)
		{
			// PushFrame runs a nested message loop on the calling thread, so this must be the
			// dispatcher's own thread.
			Assert.AreEqual(Thread.CurrentThread, dispatcher.Thread, "Can only call DoEvents on thread that is associated with the dispatcher");

			DispatcherFrame dispatcherFrame = new DispatcherFrame();
			DispatcherOperationCallback callback = f =>
			{
				((DispatcherFrame) f).Continue = false;
				return null;
			};
			// At Background priority, the callback runs after queued higher-priority work and then
			// ends the nested frame.
			dispatcher.BeginInvoke(DispatcherPriority.Background, callback, dispatcherFrame);
			logger.Debug("Running frames on dispatcher {0}", dispatcher);
			Dispatcher.PushFrame(dispatcherFrame);
			logger.Debug("Run frames on dispatcher {0}", dispatcher);
		}
	}
}
