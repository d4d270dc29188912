using System;
using System.Linq;
using System.DirectoryServices;
using System.Security.Principal;

namespace ObleTor.Clients.Windows.Cli
{
    class SecurityIdentifierUtil
    {
        public static SecurityIdentifier GetComputerSid()
        {
            // The WinNT provider binds to the local machine by name.
            using (DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer"))
            // Takes the SID of the first child account, less its relative identifier, as the
            // computer's; First throws when there are no children.
            using (DirectoryEntry account = localMachine.Children.Cast<DirectoryEntry>().First())
                return new SecurityIdentifier((byte[])account.InvokeGet("objectSID"), 0).AccountDomainSid;
        }
    }
}
