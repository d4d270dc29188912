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
            DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer");
            // Takes the SID of the first child account and uses it as the computer's; First throws
            // when there are no children.
            return new SecurityIdentifier((byte[])localMachine.Children.Cast<DirectoryEntry>().First().InvokeGet("objectSID"), 0);
        }
    }
}
