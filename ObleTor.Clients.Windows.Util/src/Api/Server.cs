/*
 * Holds settable connection details for a server: its address, display name, user names and tenant
 * name. ToString joins the name, address and user name with spaces.
 */
using System;

namespace ObleTor.Clients.Windows.Util.Api
{
    public class Server
    {
        public Server()
        {
        }

        public Server(Uri address)
        {
            Address = address;
        }

        public Uri Address { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string TenantName { get; set; }
        public string RememberedUsername { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Name, Address, UserName);
        }
    }
}
