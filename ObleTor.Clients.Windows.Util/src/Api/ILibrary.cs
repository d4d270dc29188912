using System.Collections.Generic;

namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// A library is a managable device library of files in the user's Data Store.
    /// </summary>
    public interface ILibrary : IDeviceLibrary
    {
        bool AllowNonOwnerToManage { get; set; }
        string Owner { get; }
        bool IsThisUserIsOwner { get; }
        /// <summary>
        /// Per-user rights that can differ from IsEditable, which comes from IDeviceLibrary.
        /// </summary>
        bool IsThisUserCanSetForcedSync{ get; }
        bool IsThisUserCanEdit { get;}
        /// <summary>
        /// Settable list of users and groups that can use the library.
        /// </summary>
        IList<IUserOrGroup> Shares { get; set; }
    }
}
