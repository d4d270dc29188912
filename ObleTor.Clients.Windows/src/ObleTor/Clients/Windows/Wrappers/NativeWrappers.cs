/*
 * Wraps native memory in managed handles and exposes sync and data-store state to WPF. Each of the
 * three handle classes keeps its own NativeHeap copy of the native value, copying its first word
 * and taking a NativeBoostCounter reference for a nonzero second word; Release undoes both, and
 * Dispose and the finalizer both go through Release. The boost structs offer the same copy and
 * release on caller-owned memory. SyncControllerWrapper hands out one RebuildNowCommand, whose
 * CanExecute follows IsSyncing through the controller's PropertyChanged event.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;

using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Assertions;
using ObleTor.Clients.Windows.Cli;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>A templated owned pointer</summary>
    /// <remarks>The namespace of the template instance is "boost"</remarks>
    internal class NativeAioHandle : IDisposable
    {
        /// <summary>
        /// Points to the copy this handle owns, allocated by Set; it is null after Release, and Get
        /// asserts against that.
        /// </summary>
        private unsafe boost.AioNativeStruct* pNative;

        /// <summary>Destructor wrapper</summary>
        ~NativeAioHandle() { Dispose(false); }

        /// <summary>
        /// The argument is copied, not adopted: the caller keeps its own native value, and this
        /// handle holds a separate block with its own counter reference.
        /// </summary>
        unsafe public NativeAioHandle(boost.AioNativeStruct* native)
        {
            Set(native);
        }

        unsafe public boost.AioNativeStruct* Get()
        {
            Assert.IsTrue(
                pNative != null,
                "Cannot call Get when pNative is NULL"
            );

            return pNative;
        }

        unsafe public void Release()
        {
            if (pNative != null)
            {
                var ptr = pNative;
                // The second 32-bit word holds the counter reference; zero means there is none, so
                // only the memory is freed.
                var use = (uint)(*(int*)((byte*)ptr + 4));
                if (use != 0)
                {
                    NativeBoostCounter.Release(use);
                }

                // The size given to Delete matches the one given to New in Set; clearing the field
                // makes a later Release, Dispose or finalizer run a no-op.
                NativeHeap.Delete(ptr, (uint)sizeof(boost.AioNativeStruct));
                pNative = null;
            }
        }

        unsafe public void Set(boost.AioNativeStruct* native)
        {
            // Any earlier copy and its counter reference are dropped first, so a handle never
            // holds more than one copy.
            Release();
            
            {
                var result = (boost.AioNativeStruct*)NativeHeap.New((uint)sizeof(boost.AioNativeStruct));

                // If New returns null nothing is copied, pNative stays null, and the assertion
                // below reports the failure.
                if (result != null)
                {
                    *(int*)result = *(int*)native;
                    // A nonzero second word is copied and then AddRef is called with that value
                    // plus 4, so both the source and this copy hold a reference that each must
                    // release.
                    int use = *(int*)((byte*)native + 4);
                    *(int*)((byte*)result + 4) = use;

                    if (use != 0)
                    {
                        NativeBoostCounter.AddRef(use + 4, 1, std.memory_order.memory_order_relaxed);
                    }
                }

                pNative = result;
            }

            Assert.IsTrue(
                pNative != null,
                "Allocation failed when copying native"
            );
        }

        /// <summary>
        /// The disposing flag is ignored because the memory is unmanaged, so the finalizer must
        /// free it just as explicit disposal does.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Release();
        }

        public void Dispose()
        {
            Dispose(true);
            // The memory is already freed at this point, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>A templated shared pointer</summary>
    /// <remarks>The namespace of the template instance is "boost"</remarks>
    internal class NativeAuwHandle : IDisposable
    {
        /// <summary>
        /// Follows the same ownership rules as NativeAioHandle, for a refcounted value of two
        /// 32-bit words.
        /// </summary>
        private unsafe boost.AuwRefCounted* pNative;

        /// <summary>Destructor wrapper</summary>
        ~NativeAuwHandle() { Dispose(false); }

        unsafe public NativeAuwHandle(boost.AuwRefCounted* native)
        {
            Set(native);
        }

        unsafe public void Set(boost.AuwRefCounted* native)
        {
            // Releasing first keeps one copy per handle; a failed allocation leaves pNative null
            // for the assertion below.
            Release();

            {
                var result = (boost.AuwRefCounted*)NativeHeap.New((uint)sizeof(boost.AuwRefCounted));

                if (result != null)
                {
                    *(int*)result = *(int*)native;
                    int use = *(int*)((byte*)native + 4);
                    *(int*)((byte*)result + 4) = use;

                    if (use != 0)
                    {
                        NativeBoostCounter.AddRef(use + 4, 1, std.memory_order.memory_order_relaxed);
                    }
                }

                pNative = result;
            }

            Assert.IsTrue(
                pNative != null,
                "Allocation failed when copying native"
            );
        }

        unsafe public boost.AuwRefCounted* Get()
        {
            Assert.IsTrue(
                pNative != null,
                "Cannot call Get when pNative is NULL"
            );

            return pNative;
        }

        unsafe public void Release()
        {
            if (pNative != null)
            {
                var ptr = pNative;
                // A zero second word means no reference to drop; the block is freed in either
                // case.
                var use = (uint)(*(int*)((byte*)ptr + 4));
                if (use != 0)
                {
                    NativeBoostCounter.Release(use);
                }

                NativeHeap.Delete(ptr, (uint)sizeof(boost.AuwRefCounted));
                pNative = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            Release();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace boost
{
    /// <summary>A templated wrapper class</summary>
    /// <remarks>The namespace of the template instance is "boost"</remarks>
    [StructLayout(LayoutKind.Sequential, Size=8)]
    [NativeCppClass]
    internal struct AuwRefCounted
    {

        /// <summary>
        /// Overwrites target without releasing what it held, so a target that already holds a
        /// reference must go through ReleaseRef first.
        /// </summary>
        [SpecialName]
        unsafe static public void CopyRef(AuwRefCounted* target, AuwRefCounted* source)
        {
            *(int*)target = *(int*)source;
            int use = *(int*)((byte*)source + 4);
            *(int*)((byte*)target + 4) = use;

            if (use != 0)
            {
                NativeBoostCounter.AddRef(use + 4, 1, std.memory_order.memory_order_relaxed);
            }
        }

        /// <summary>
        /// Drops the counter reference but neither frees nor clears target, so it should run once
        /// for each CopyRef on that memory.
        /// </summary>
        [SpecialName]
        unsafe static public void ReleaseRef(AuwRefCounted* target)
        {
            var use = (uint)(*(int*)((byte*)target + 4));
            if (use != 0)
            {
                NativeBoostCounter.Release(use);
            }
        }
    }
}

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>A templated shared pointer</summary>
    /// <remarks>The namespace of the template instance is "boost"</remarks>
    internal class NativeAvgHandle : IDisposable
    {
        /// <summary>
        /// Follows the same ownership rules as NativeAioHandle, for a refcounted value of two
        /// 32-bit words.
        /// </summary>
        private unsafe boost.AvgRefCounted* pNative;

        /// <summary>Destructor wrapper</summary>
        ~NativeAvgHandle() { Dispose(false); }

        unsafe public NativeAvgHandle(boost.AvgRefCounted* native)
        {
            Set(native);
        }

        unsafe public void Set(boost.AvgRefCounted* native)
        {
            // Releasing first keeps one copy per handle; a failed allocation leaves pNative null
            // for the assertion below.
            Release();

            {
                var result = (boost.AvgRefCounted*)NativeHeap.New((uint)sizeof(boost.AvgRefCounted));

                if (result != null)
                {
                    *(int*)result = *(int*)native;
                    int use = *(int*)((byte*)native + 4);
                    *(int*)((byte*)result + 4) = use;

                    if (use != 0)
                    {
                        NativeBoostCounter.AddRef(use + 4, 1, std.memory_order.memory_order_relaxed);
                    }
                }

                pNative = result;
            }

            Assert.IsTrue(
                pNative != null,
                "Allocation failed when copying native"
            );
        }

        unsafe public boost.AvgRefCounted* Get()
        {
            Assert.IsTrue(
                pNative != null,
                "Cannot call Get when pNative is NULL"
            );

            return pNative;
        }

        unsafe public void Release()
        {
            if (pNative != null)
            {
                var ptr = pNative;
                // A zero second word means no reference to drop; the block is freed in either
                // case.
                var use = (uint)(*(int*)((byte*)ptr + 4));
                if (use != 0)
                {
                    NativeBoostCounter.Release(use);
                }

                NativeHeap.Delete(ptr, (uint)sizeof(boost.AvgRefCounted));
                pNative = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            Release();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>An interface wrapper class</summary>
    internal class DisposableNativeHolder : IDisposable
    {
        /// <summary>
        /// Disposed only when Dispose is called explicitly; the finalizer path does not touch it,
        /// as it is a managed object with its own lifetime.
        /// </summary>
        protected readonly NativeResource native;

        protected DisposableNativeHolder(NativeResource native)
        {
            this.native = native;
        }

        public void OnDisposing()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            // Without this check a finalizer run would dispose a managed object that may already
            // have been finalized.
            if (disposing)
            {
                ((IDisposable)native).Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>A class wrapper</summary>
    internal partial class SyncControllerWrapper : DisposableNativeHolder, ISyncStatus
    {

        #region ISyncStatus implementation

        /// <summary>
        /// RebuildNowCommand subscribes here to learn when IsSyncing changes.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object value0, PropertyChangedEventArgs value1)
        {
            PropertyChangedEventHandler val = this.PropertyChanged;
            if (val != null)
            {
                val(value0, value1);
            }
        }

        public virtual ICommand Rebuild
        {
            get
            {
                // One command object, so handlers attached to its CanExecuteChanged keep hearing it.
                return rebuild ?? (rebuild = new RebuildNowCommand(this));
            }
        }

        private RebuildNowCommand rebuild;

        #endregion

        private EventBusWrapper eventBus;
        private EventSubscription syncStatusChangedSubscription;
        private EventSubscription progressTrackerChangedSubscription;
    }

    /// <summary>Command that asks the sync controller for a rebuild.</summary>
    internal class RebuildNowCommand : ICommand
    {

        /// <summary>Constructor</summary>
        public RebuildNowCommand(SyncControllerWrapper syncController)
        {
            this.syncController = syncController;
            // CanExecute follows IsSyncing, so its changes are announced.
            syncController.PropertyChanged += (sender, e) =>
            {
                // Only IsSyncing changes are forwarded, with the command as sender; the lambda
                // also keeps the command alive as long as the controller is.
                if (e.PropertyName == "IsSyncing")
                    raise_CanExecuteChanged(this, EventArgs.Empty);
            };
        }

        #region ICommand implementation

        public virtual event EventHandler CanExecuteChanged;

        protected virtual void raise_CanExecuteChanged(object value0, EventArgs value1)
        {
            // The handler is read once into a local so that a concurrent unsubscribe cannot cause
            // a null invocation.
            EventHandler val = this.CanExecuteChanged;
            if (val != null)
            {
                val(value0, value1);
            }
        }

        /// <summary>See: ICommand::CanExecute</summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool CanExecute(object parameter)
        {
            // The command is disabled while a sync runs and enabled otherwise.
            return !this.syncController.IsSyncing;
        }

        /// <summary>See: ICommand::Execute</summary>
        public virtual void Execute(object parameter)
        {
            // IsSyncing is not checked here, so a caller that skips CanExecute can still request a
            // rebuild during a sync.
            this.syncController.RequestRebuild();
        }

        #endregion

        private SyncControllerWrapper syncController;
    }
}

namespace boost
{
    /// <summary>A templated wrapper class</summary>
    /// <remarks>The namespace of the template instance is "boost"</remarks>
    [StructLayout(LayoutKind.Sequential, Size=8)]
    [NativeCppClass]
    internal struct AvgRefCounted
    {

        [SpecialName]
        unsafe static public void CopyRef(AvgRefCounted* target, AvgRefCounted* source)
        {
            *(int*)target = *(int*)source;
            int use = *(int*)((byte*)source + 4);
            *(int*)((byte*)target + 4) = use;

            if (use != 0)
            {
                NativeBoostCounter.AddRef(use + 4, 1, std.memory_order.memory_order_relaxed);
            }
        }

        [SpecialName]
        unsafe static public void ReleaseRef(AvgRefCounted* target)
        {
            var use = (uint)(*(int*)((byte*)target + 4));
            if (use != 0)
            {
                NativeBoostCounter.Release(use);
            }
        }
    }
}

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>Data access object (DAO) for C# UI code.</summary>
    internal partial class DataStoreWrapper : ServerWrapperBase, IDataStore, INotifyPropertyChanged
    {
        private ISyncStatus syncController;
        private INode rootNode = null;
        private INode browseSourceLocationsRoot = null;

        #region INotifyPropertyChanged implementation

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object value0, PropertyChangedEventArgs value1)
        {
            PropertyChangedEventHandler val = this.PropertyChanged;
            if (val != null)
            {
                val(value0, value1);
            }
        }

        #endregion

        #region Property READs

        /// <summary>
        /// A null node throws NullReferenceException, because Title is read without a check.
        /// </summary>
        private static string GetNodeTitle(INode node)
        {
            return node.Title;
        }

        #endregion
    }
}
