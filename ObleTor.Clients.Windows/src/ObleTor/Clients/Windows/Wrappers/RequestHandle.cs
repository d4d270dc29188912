using System;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The request a RequestTester follows; it holds nothing that needs releasing.
    /// </summary>
    internal class RequestHandle : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
