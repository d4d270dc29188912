/*
 * Imports the Windows shell COM interface, identified by its GUID, that lets a data object carry
 * out a drop or paste asynchronously.
 */
namespace ObleTor.Clients.Windows.Util.Clipboard
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport]
    [Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAsyncOperation
    {
        /// <summary>
        /// Keep the member order, since COM binds each method by its vtable position.
        /// </summary>
        void SetAsyncMode([In] int fDoOpAsync);

        void GetAsyncMode(out int pfIsOpAsync);

        void StartOperation([In] IBindCtx pbcReserved);

        void InOperation(out int pfInAsyncOp);

        void EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects);
    }
}
