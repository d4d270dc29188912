/*
 * Holds a request handle and a test timeout that can be read and set, and lists the states a
 * request can pass through. Disposing the tester disposes the request handle.
 */
using System;
using ObleTor.Clients.Windows.Wrappers;

namespace ObleTor.Clients.Windows.Testing
{
    public class RequestTester : IDisposable
    {
        /// <summary>
        /// The states run from a new request through queuing and start to a good or error response,
        /// then to a good or bad close.
        /// </summary>
        public enum RequestStatus
        {
            newRequest,
            enqueued,
            started,
            goodResponse,
            errorResponse,
            goodClosed,
            badClosed
        }

        TimeSpan timeout;
        readonly RequestHandle request;

        public TimeSpan TestTimeout { get { return timeout; } set { timeout = value; } }

        public void DoNothing()
        {
        }

        protected virtual void Dispose(bool explicitCall)
        {
            if (explicitCall)
                ((IDisposable)request).Dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
