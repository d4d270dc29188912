/*
 * Helpers that read and write native objects directly as raw memory, treating every pointer as a
 * 4-byte word at a fixed byte offset. Many handles are two words: an object pointer at offset 0
 * and a count block pointer at offset 4. Copying one of these copies both words and atomically
 * increments a counter inside the block. Releasing one calls ReleaseSharedCount only when the
 * block word is non-zero. Waiter helpers keep a ManualResetEvent alive through a GCHandle stored
 * in a word; they must be created, then waited on, then freed, in that order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using NLog;
using NLog.Config;
using NLog.Targets;
using boost;

unsafe partial class Module1
{
/// <summary>
/// Returns the address 8 bytes past a. GetBoostSlotAlt, GetStdSlot, GetStdSlotFromU and
/// GetStdSlotFromS all compute the same offset, so they name one sub-object under different types.
/// </summary>
internal static boost._bi.aiq *GetBoostSlot(std.ajp *a)
{
return (boost._bi.aiq *)((byte *)a + 8);
}

internal static boost._bi.aiq *GetBoostSlotAlt(std.ajp *a)
{
return GetBoostSlot(a);
}

internal static AjmNode *GetStdSlot(std.ajp *a)
{
return (AjmNode *)((byte *)a + 8);
}

/// <summary>
/// Only the first byte is cleared; the rest of the object is left as it was.
/// </summary>
internal static boost.detail.ajl *ResetFlagByte(boost.detail.ajl *a)
{
*(sbyte *)a = 0;
return a;
}

[System.Runtime.CompilerServices.SpecialName]
internal static std.hv *AssignFrom(std.hv *a, std.hv *other)
{
return a;
}

internal static boost._bi.aiu *CastToBoostAiu(std.ajt *a)
{
return (boost._bi.aiu *)a;
}

internal static boost._bi.aiu *CastToBoostAiuAlt(std.ajt *a)
{
return CastToBoostAiu(a);
}

internal static AjmNode *CastToStdFromT(std.ajt *a)
{
return (AjmNode *)a;
}

/// <summary>
/// Passes the constant 24 to DeallocateElements along with _Count, as DeallocateWBuffer does;
/// DeallocateAobBuffer passes 32 instead.
/// </summary>
internal static void DeallocateUBuffer(std.aju *a, std.ajo *_Ptr, uint _Count)
{
DeallocateElements(_Ptr, _Count, 24u);
}

internal static boost._bi.aiq *CastToBoostAiqFromV(std.ajv *a)
{
return (boost._bi.aiq *)a;
}

internal static boost._bi.aiq *CastToBoostAiqFromVAlt(std.ajv *a)
{
return CastToBoostAiqFromV(a);
}

internal static AjmNode *CastToStdFromV(std.ajv *a)
{
return (AjmNode *)a;
}

internal static void DeallocateWBuffer(std.ajw *a, std.ajp *_Ptr, uint _Count)
{
DeallocateElements(_Ptr, _Count, 24u);
}

/// <summary>
/// The first word is copied as-is. The weak count at offset 4 of a is then built from the shared
/// count at offset 4 of r, so both objects refer to one count block.
/// </summary>
internal static boost.ajk *CopyWeakCount(boost.ajk *a, AioNativeStruct *r)
{
*(int *)a = *(int *)r;
ConstructWeakCount((boost.detail.weak_count *)((byte *)a + 4), (boost.detail.shared_count *)((byte *)r + 4));
return a;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsValidAiq(boost._bi.aiq *_Arg)
{
return true;
}

internal static std.ajs *AssignSFromStd(std.ajs *a, AjmNode *_Right)
{
return a;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsValidAiu(boost._bi.aiu *_Arg)
{
return true;
}

internal static std.ajr *AssignRFromStd(std.ajr *a, AjmNode *_Right)
{
return a;
}

/// <summary>
/// Writes the address of _This_arg into the first word; GetTupleHandle reads that same word back as
/// a KeyValue pointer.
/// </summary>
internal static std.ajn *StoreHandle(std.ajn *a, KeyValue *_This_arg)
{
*(int *)a = (int)_This_arg;
return a;
}

internal static std.ajn *ReturnTupleRef(std.ajn *_Arg)
{
return _Arg;
}

internal static std.ajr *MoveAssignRFromStd(std.ajr *a, AjmNode *_Right)
{
return a;
}

/// <summary>
/// Only _Ptr is passed on; the node is handed to DestroyElement with 0 as the second argument.
/// </summary>
internal static void DestroyRNode(std.ajr *a, std.ajo *_Ptr)
{
DestroyElement(_Ptr, 0u);
}

internal static boost._bi.aiu *IdentityAiuArg(boost._bi.aiu *_Val)
{
return _Val;
}

internal static AjmNode *IdentityStdArg(AjmNode *_Arg)
{
return _Arg;
}

internal static std.ajs *AssignSFromStdAlt(std.ajs *a, AjmNode *_Right)
{
return a;
}

internal static void DestroySNode(std.ajs *a, std.ajp *_Ptr)
{
DestroyElement(_Ptr, 0u);
}

internal static boost._bi.aiq *IdentityAiqArg(boost._bi.aiq *_Val)
{
return _Val;
}

internal static AjmNode *GetStdSlotFromU(std.ajo *a)
{
return (AjmNode *)((byte *)a + 8);
}

internal static AjmNode *GetStdSlotFromS(std.ajp *a)
{
return (AjmNode *)((byte *)a + 8);
}

internal static void *AsVoidPointer(std.ajh *a)
{
return a;
}

internal static AjmNode *CastToStdFromTAlt(std.ajt *a)
{
return (AjmNode *)a;
}

internal static AjmNode *CastToStdFromVAlt(std.ajv *a)
{
return (AjmNode *)a;
}

internal static boost._bi.aiq *IdentityAiqPass(boost._bi.aiq *_Arg)
{
return _Arg;
}

internal static boost._bi.aiu *IdentityAiuPass(boost._bi.aiu *_Arg)
{
return _Arg;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsValidAiqWithTag(boost._bi.aiq *arg, std.bg tag)
{
return true;
}

internal static AjmNode *IdentityStdPass(AjmNode *_Arg)
{
return _Arg;
}

internal static std.ajw *AssignWFromStd(std.ajw *a, AjmNode *right)
{
return a;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsValidAiuWithTag(boost._bi.aiu *arg, std.bg tag)
{
return true;
}

internal static std.aju *AssignUFromStd(std.aju *a, AjmNode *right)
{
return a;
}

internal static std.ajx *StoreXHandle(std.ajx *a, KeyValue *_Arg)
{
*(int *)a = (int)_Arg;
return a;
}

internal static void ConstructPairAt(std.hr *a, std.hi *_Ptr, std.piecewise_construct_t *b, std.ajn *c, NoArgs *d)
{
AllocatorConstruct((std.hv *)a, _Ptr, b, c, d);
}

internal static AjmNode *IdentityStdPassAlt(AjmNode *_Arg)
{
return _Arg;
}

internal static void DestroyUNode(std.aju *_Al, std.ajo *_Ptr)
{
DestroyElement(_Ptr, 0u);
}

internal static AjmNode *IdentityStdPassB(AjmNode *_Arg)
{
return _Arg;
}

internal static void DestroyWNode(std.ajw *_Al, std.ajp *_Ptr)
{
DestroyElement(_Ptr, 0u);
}

internal static void ConstructPairInPlace(std.hv *_Al, std.hi *_Ptr, std.piecewise_construct_t *a, std.ajn *b, NoArgs *c)
{
AllocatorConstruct(_Al, _Ptr, a, b, c);
}

internal static void DestroyUNodeAlt(std.aju *a, std.ajo *_Ptr)
{
DestroyElement(_Ptr, 0u);
}

internal static boost._bi.aiu *IdentityAiuPassAlt(boost._bi.aiu *_Arg)
{
return _Arg;
}

internal static void DestroyWNodeAlt(std.ajw *a, std.ajp *_Ptr)
{
DestroyElement(_Ptr, 0u);
}

internal static boost._bi.aiq *IdentityAiqPassAlt(boost._bi.aiq *_Arg)
{
return _Arg;
}

/// <summary>
/// The word at offset 4 of the inner part is a count block address. Zero means there is no block,
/// and ReleaseSharedCount is not called.
/// </summary>
internal static void FreeIfAllocated(std.ajt *a)
{
// The inner part starts 8 bytes into a, so the block word read here sits at byte 12 of a (8 + 4).
boost._bi.aiv *t = (boost._bi.aiv *)((byte *)a + 8);
uint countBlock = (uint)(*(int *)((byte *)t + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void FreeIfAllocatedV(std.ajv *a)
{
// Same layout as FreeIfAllocated, but the inner part is viewed as air: the block word is at byte
// 12 of a.
boost._bi.air *t = (boost._bi.air *)((byte *)a + 8);
uint countBlock = (uint)(*(int *)((byte *)t + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

/// <summary>
/// The int argument is ignored and f comes back unchanged; ReturnFunctorG does the same for aih.
/// </summary>
internal static boost._mfi.aig *ReturnFunctorF(boost._mfi.aig *f, int unused)
{
return f;
}

internal static boost._mfi.aih *ReturnFunctorG(boost._mfi.aih *f, int unused)
{
return f;
}

/// <summary>
/// Two default tag values are built locally and passed with both tuples to ConstructPairFromTuples,
/// which fills the pair at a. The piecewise tag itself is not forwarded.
/// </summary>
internal static std.hi *ConstructPairValue(std.hi *a, std.piecewise_construct_t unused, std.ajn *_Val1, NoArgs *_Val2)
{
std.bt sequenceTag = default(std.bt);
std.bu indexTag = default(std.bu);
ConstructPairFromTuples(a, _Val1, _Val2, indexTag, sequenceTag);
return a;
}

/// <summary>
/// _Val1 is not read. The target a is reinterpreted as aiu and passed with b to pca.
/// ConstructOneThenArgsTAlt does the same, while ConstructOneThenArgsTB calls jak instead.
/// </summary>
internal static std.ajt *ConstructOneThenArgsT(std.ajt *a, std._One_then_variadic_args_t unused, AjmNode *_Val1, boost._bi.aiu *b)
{
pca((boost._bi.aiu *)a, b);
return a;
}

/// <summary>
/// Same shape as ConstructOneThenArgsT, for aiq: this and the VAlt variant call pbw, and
/// ConstructOneThenArgsVB calls izn.
/// </summary>
internal static std.ajv *ConstructOneThenArgsV(std.ajv *a, std._One_then_variadic_args_t unused, AjmNode *_Val1, boost._bi.aiq *b)
{
pbw((boost._bi.aiq *)a, b);
return a;
}

internal static AioNativeStruct *CastListNodeToAio(boost._bi.list0 *a, boost._bi.aix *v)
{
return (AioNativeStruct *)v;
}

internal static boost.aip *CastListNodeToAip(boost._bi.list0 *a, boost._bi.ait *v)
{
return (boost.aip *)v;
}

[System.Runtime.CompilerServices.SpecialName]
internal static AjmNode *AssignStdOperator(AjmNode *a, AjmNode *other)
{
return a;
}

internal static AioNativeStruct *CastAixToAio(boost._bi.aix *a)
{
return (AioNativeStruct *)a;
}

internal static boost.aip *CastAitToAip(boost._bi.ait *a)
{
return (boost.aip *)a;
}

internal static std.ajv *ConstructOneThenArgsVAlt(std.ajv *a, std._One_then_variadic_args_t unused, AjmNode *_Val1, boost._bi.aiq *b)
{
pbw((boost._bi.aiq *)a, b);
return a;
}

internal static std.ajt *ConstructOneThenArgsTAlt(std.ajt *a, std._One_then_variadic_args_t unused, AjmNode *_Val1, boost._bi.aiu *b)
{
pca((boost._bi.aiu *)a, b);
return a;
}

internal static std.ajt *ConstructOneThenArgsTB(std.ajt *a, std._One_then_variadic_args_t unused, AjmNode *_Val1, boost._bi.aiu *b)
{
jak((boost._bi.aiu *)a, b);
return a;
}

internal static std.ajv *ConstructOneThenArgsVB(std.ajv *a, std._One_then_variadic_args_t unused, AjmNode *_Val1, boost._bi.aiq *b)
{
izn((boost._bi.aiq *)a, b);
return a;
}

internal static std.ajn *IdentityTuple(std.ajn *_Arg)
{
return _Arg;
}

internal static KeyValue *GetTupleHandle(std.ajn *_Tuple)
{
return (KeyValue *)(*(int *)_Tuple);
}

/// <summary>
/// The first word of the handle is taken as the object pointer, so this reads the pointer half of a
/// two-word handle.
/// </summary>
internal static Request *GetRequestPointer(AioNativeStruct *p)
{
return (Request *)(*(int *)p);
}

internal static RequestWindowsWebRequest *GetWindowsRequestPointer(boost.aip *p)
{
return (RequestWindowsWebRequest *)(*(int *)p);
}

internal static boost._bi.list0 *IdentityListNode(boost._bi.list0 *a)
{
return a;
}

internal static void NoOpException(std.exception *ignored)
{}

/// <summary>
/// The first word of x is passed to AdoptPointer; a is filled from that pointer value only.
/// </summary>
internal static boost.exception_detail.mm *CopyExceptionDetail(boost.exception_detail.mm *a, boost.exception_detail.mm *x)
{
AdoptPointer(a, *(int *)x);
return a;
}

/// <summary>
/// The block pointer is copied and the counter at block + 8 is incremented. Strong copies such as
/// AssignAmeFromAme increment block + 4 instead, so the block holds two separate counts. A relaxed
/// increment is enough here because the source handle already keeps the block alive.
/// </summary>
internal static boost.detail.weak_count *CopyWeakFromShared(boost.detail.weak_count *a, boost.detail.shared_count *r)
{
int countBlock = *(int *)r;
*(int *)a = countBlock;
if (countBlock != 0)
{
AtomicFetchAdd(countBlock + 8, 1, std.memory_order.memory_order_relaxed);
}
return a;
}

internal static ulong GetPathLength(boost.filesystem.path *p)
{
return nzj(p, 0);
}

/// <summary>
/// The length is found by scanning to the terminating zero byte. For the bytes 'a', 'b', 0 the loop
/// stops with _Ptr_1 two bytes ahead, giving _Count = 2. A zero first byte skips the loop and gives
/// 0.
/// </summary>
internal static KeyValue *AssignFromCString(KeyValue *a, sbyte *_Ptr)
{
uint _Count;
if (*_Ptr != 0)
{
sbyte *_Ptr_1 = _Ptr;
do
{
_Ptr_1 += 1;
} while (*_Ptr_1 != 0);
_Count = (uint)(int)(_Ptr_1 - _Ptr);
}
else
{
_Count = 0;
}
return StringAssign(a, _Ptr, _Count);
}

internal static void SwapRangeWithTag(std.hz *left, std.hz *right, std.bg tag)
{}

internal static void SwapRange(std.hz *left, std.hz *right)
{}

internal static void ConstructFromAllocator(std.ic *a, std.hz *allocator)
{}

/// <summary>
/// Position 0 with a count of uint.MaxValue selects the whole of _Right, however long it is.
/// </summary>
internal static KeyValue *AssignString(KeyValue *a, KeyValue *_Right)
{
return StringAssign(a, _Right, 0u, uint.MaxValue);
}

/// <summary>
/// When both pointers are the same object, StringAssign is not called at all, so a string is never
/// assigned over itself.
/// </summary>
internal static KeyValue *AssignStringIfDifferent(KeyValue *a, KeyValue *_Right)
{
if (a != _Right)
{
StringAssign(a, _Right, 0u, uint.MaxValue);
}
return a;
}

internal static AlaPointer *AssignHandleFromAlu(AlaPointer *a, std.alu *b)
{
*(int *)a = (int)b;
return a;
}

/// <summary>
/// Same rule as FreeIfAllocated: ReleaseSharedCount is called only for a non-zero block word at offset 4.
/// </summary>
internal static void ReleaseSharedCount(NotifyArg *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool ReleaseValidationInfo(q.ServerStub *a, boost.agp *requestValidationInfo)
{
uint countBlock = (uint)(*(int *)((byte *)requestValidationInfo + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
return true;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsStubReady(q.ServerStub *a)
{
return false;
}

internal static void SetStubReady(q.ServerStub *a, [MarshalAs(UnmanagedType.U1)] bool ready)
{}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsStubClosed(q.ServerStub *a)
{
return false;
}

internal static void ReleaseRequest(q.ServerStub *a, AioNativeStruct *request, RequestPriority priority)
{
uint countBlock = (uint)(*(int *)((byte *)request + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void ReleaseAesCount(boost.aes *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void ReleaseAmeCount(boost.ame *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void ThrowStubNotImplemented(q.StubNotImplementedException *a)
{
oag((VALDENIX.ExceptionBase *)a);
}

/// <summary>
/// The event starts unsignaled. The GCHandle keeps it reachable from native memory until
/// DisposeWaiterEvent frees that handle.
/// </summary>
internal static q.Waiter *CreateWaiterEvent(q.Waiter *a)
{
IntPtr another = (IntPtr)GCHandle.Alloc(new ManualResetEvent(false));
*(int *)a = (int)another.ToPointer();
return a;
}

/// <summary>
/// WaitOne returns false when the timeout passes without a signal, and that case becomes a
/// TimeoutException carrying the caller's message.
/// </summary>
internal static void WaitOrThrow(q.Waiter *a, TimeSpan timeout, string message)
{
if (!GetWaiterEvent((GcHandleBox *)a).WaitOne(timeout))
{
throw new System.TimeoutException(message);
}
}

internal static void ReleaseAmfCount(ServerHandle *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void DisposeWaiterEvent(q.Waiter *a)
{
FreeWaiterHandle((GcHandleBox *)a);
}

internal static void DestroySlotBase(boost.signals2.slot_base *a)
{
Destruct((HandleRange *)a);
}

internal static void DestroyAmh(ZeroHandleBase *a)
{
Destruct((SlotHolder *)a);
}

[SecuritySafeCritical]
internal static ManualResetEvent GetWaiterEvent(GcHandleBox *a)
{
// The stored word is turned back into a GCHandle. It must be a handle made by CreateWaiterEvent or
// SetWaiterEvent that has not been freed yet.
IntPtr intPtrValue = new IntPtr(*(int *)a);
GCHandle handle = (GCHandle)intPtrValue;
return (ManualResetEvent)handle.Target;
}

[SecurityCritical]
[DebuggerStepThrough]
internal static void FreeWaiterHandle(GcHandleBox *a)
{
// After Free the word is set to 0, so the waiter no longer holds the number of a released handle.
IntPtr intPtrValue = new IntPtr(*(int *)a);
GCHandle handle = (GCHandle)intPtrValue;
handle.Free();
*(int *)a = 0;
}

/// <summary>
/// Works like CreateWaiterEvent, but wraps an event supplied by the caller rather than a new one.
/// </summary>
internal static GcHandleBox *SetWaiterEvent(GcHandleBox *a, ManualResetEvent t)
{
IntPtr another = (IntPtr)GCHandle.Alloc(t);
*(int *)a = (int)another.ToPointer();
return a;
}

internal static void DestroyAma(std.ama *a)
{
Destruct((std.amu *)a);
}

internal static void DestroyAlv(std.alv *a)
{
Destruct((std.amv *)a);
}

/// <summary>
/// Both words are zeroed, which gives an empty handle that the release helpers skip. The nullPtr
/// argument is not read.
/// </summary>
internal static boost.aip *ResetAipCounts(boost.aip *a, void *nullPtr)
{
*(int *)a = 0;
*(int *)((byte *)a + 4) = 0;
return a;
}

internal static void DestroyAmn(SlotHolder *a)
{
Destruct(a);
}

internal static void DestroyAek(HandleRange *a)
{
Destruct(a);
}

/// <summary>
/// Copies the object word and the block word, then increments the counter at block + 4 when a block
/// exists. For example, a source holding block B leaves a with B and B's count at +4 one higher.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
internal static boost.ame *AssignAmeFromAme(boost.ame *a, boost.ame *r)
{
*(int *)a = *(int *)r;
int countBlock = *(int *)((byte *)r + 4);
*(int *)((byte *)a + 4) = countBlock;
if (countBlock != 0)
{
AtomicFetchAdd(countBlock + 4, 1, std.memory_order.memory_order_relaxed);
}
return a;
}

internal static boost.ame *ResetAmeCounts(boost.ame *a, void *nullPtr)
{
*(int *)a = 0;
*(int *)((byte *)a + 4) = 0;
return a;
}

[System.Runtime.CompilerServices.SpecialName]
internal static boost.aes *AssignAesFromAes(boost.aes *a, boost.aes *r)
{
*(int *)a = *(int *)r;
int countBlock = *(int *)((byte *)r + 4);
*(int *)((byte *)a + 4) = countBlock;
if (countBlock != 0)
{
AtomicFetchAdd(countBlock + 4, 1, std.memory_order.memory_order_relaxed);
}
return a;
}

internal static std.amo *GetAmoFromAlu(std.alu *a)
{
return (std.amo *)((byte *)a + 16);
}

internal static void DestroyAmu(std.amu *a)
{
Destruct(a);
}

internal static void DestroyAmv(std.amv *a)
{
Destruct(a);
}

/// <summary>
/// The word at offset 36 is the target pointer that SetAmvTarget, GetAmvTarget, IsAmvTargetNull and
/// IsAmvSelf use; zeroing it makes IsAmvTargetNull true.
/// </summary>
internal static std.amv *ResetAmvLink(std.amv *a)
{
*(int *)((byte *)a + 36) = 0;
return a;
}

/// <summary>
/// The count block is handed to ReleaseSharedCount first, and only then may the 8-byte object itself be deleted,
/// because deleting frees the memory that holds the block pointer. When bit 0 of flags is set, the
/// returned pointer is no longer usable.
/// </summary>
internal static void *ReleaseAipAndFree(boost.aip *a, uint flags)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
if ((flags & 1u) != 0u)
{
delete(a, 8u);
}
return a;
}

/// <summary>
/// Reads the mutex pointer that EnterLockGuard stored in the guard's first word. It must run only
/// after EnterLockGuard on the same guard.
/// </summary>
internal static void LeaveCriticalSectionGuard(boost.signals2.detail.zp *a)
{
LeaveCriticalSection((boost.signals2.critical_section *)(*(int *)a));
}

internal static void *AsVoidPointerAmv(std.amv *a)
{
return a;
}

internal static void SetAmvTarget(std.amv *a, std.amy *_Ptr)
{
*(int *)((byte *)a + 36) = (int)_Ptr;
}

internal static std.amy *GetAmvTarget(std.amv *a)
{
return (std.amy *)(*(int *)((byte *)a + 36));
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsAmvTargetNull(std.amv *a)
{
return *(int *)((byte *)a + 36) == 0;
}

/// <summary>
/// ANDing with -2 clears bit 0 only, so a stored word of 13 gives the pointer 12. Even words pass
/// through unchanged.
/// </summary>
internal static boost.detail.function.ana *GetFunctionPointerMasked(SlotHolder *a)
{
return (boost.detail.function.ana *)(*(int *)a & -2);
}

internal static void ReleaseAnbCount(SharedCountRef *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

/// <summary>
/// The mutex pointer is stored before the critical section is entered, so LeaveCriticalSectionGuard
/// can later find the same section from the guard alone.
/// </summary>
internal static boost.signals2.detail.zp *EnterLockGuard(boost.signals2.detail.zp *a, boost.signals2.mutex *m)
{
*(int *)a = (int)m;
EnterCriticalSection((boost.signals2.critical_section *)m);
return a;
}

internal static void SetAmuTarget(std.amu *a, std.anc *_Ptr)
{
*(int *)((byte *)a + 36) = (int)_Ptr;
}

internal static std.anc *GetAmuTarget(std.amu *a)
{
return (std.anc *)(*(int *)((byte *)a + 36));
}

/// <summary>
/// True when the word at offset 36 holds a's own address, meaning the target is stored inside the
/// object itself. IsAmvSelf applies the same test to amv.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsAmuSelf(std.amu *a)
{
return *(int *)((byte *)a + 36) == (int)((byte *)a);
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsAmuTargetNull(std.amu *a)
{
return *(int *)((byte *)a + 36) == 0;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsAmvSelf(std.amv *a)
{
return *(int *)((byte *)a + 36) == (int)((byte *)a);
}

/// <summary>
/// The target pair lives 36 bytes into a, the same place GetZlFromAni returns. Its first word is
/// copied directly, and the optional value at +4 is copied through AssignOptionalFrom so its
/// engaged flag is kept correct.
/// </summary>
internal static void CopyKeyValue(AniTag *a, KeyValuePair *key)
{
KeyValuePair *target = (KeyValuePair *)((byte *)a + 36);
*(int *)target = *(int *)key;
AssignOptionalFrom((OptionalIntSlot *)((byte *)target + 4), (OptionalIntSlot *)((byte *)key + 4));
}

internal static void ReleaseAnjCount(PtrHolder *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void ReleaseXxCount(boost.xx *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void *AsVoidPointerAmu(std.amu *a)
{
return a;
}

internal static void *AsVoidPointerAmvAlt(std.amv *a)
{
return a;
}

internal static NodeBase *ResetAnoToNull(NodeBase *a)
{
*(int *)a = 0;
return a;
}

/// <summary>
/// The result of jwe is written into the first word of b, and b is returned. FindAnoByKeyAlt does
/// the same with jwf.
/// </summary>
internal static NodeBase *FindAnoByKey(TreeAllocator *a, NodeBase *b, KeyValuePair *_Keyval)
{
*(int *)b = jwe(a, _Keyval);
return b;
}

internal static NodeBase *FindAnoByKeyAlt(TreeAllocator *a, NodeBase *b, KeyValuePair *_Keyval)
{
*(int *)b = jwf(a, _Keyval);
return b;
}

/// <summary>
/// Copies the word at offset 4 of the allocator, the same word GetAlrNodeRef, GetAlrLeftRef and
/// GetAlrRightRef read, into b.
/// </summary>
internal static NodeBase *GetAnoFromAlr(TreeAllocator *a, NodeBase *b)
{
*(int *)b = *(int *)((byte *)a + 4);
return b;
}

internal static KeyValuePair *AssignZlFromZl(KeyValuePair *a, KeyValuePair *_Right)
{
*(int *)a = *(int *)_Right;
AssignOptionalFrom((OptionalIntSlot *)((byte *)a + 4), (OptionalIntSlot *)((byte *)_Right + 4));
return a;
}

internal static OutputIterator *IdentityIterator(OutputIterator *a)
{
return a;
}

/// <summary>
/// The flag is the byte at offset 4 of the node, and it is written only when it is not already
/// zero.
/// </summary>
internal static void ClearAnpFlag(ValueNode *a)
{
FlagByte *flag = (FlagByte *)((byte *)a + 4);
if (*(byte *)flag != 0)
{
*(sbyte *)flag = 0;
}
}

[System.Runtime.CompilerServices.SpecialName]
internal static boost.signals2.slot_base *AssignSlotBase(boost.signals2.slot_base *a, boost.signals2.slot_base *other)
{
AssignHandleRange((HandleRange *)a, (HandleRange *)other);
return a;
}

/// <summary>
/// Swaps both words between a and other. No counter changes, because each count block still has the
/// same number of holders.
/// </summary>
internal static void SwapAnj(PtrHolder *a, PtrHolder *other)
{
ConnectionSlot *temp0 = (ConnectionSlot *)(*(int *)a);
*(int *)a = *(int *)other;
*(int *)other = (int)temp0;
boost.detail.sp_counted_base *temp1 = (boost.detail.sp_counted_base *)(*(int *)((byte *)other + 4));
*(int *)((byte *)other + 4) = *(int *)((byte *)a + 4);
*(int *)((byte *)a + 4) = (int)temp1;
}

internal static PtrHolder *ResetAnjCounts(PtrHolder *a)
{
*(int *)a = 0;
*(int *)((byte *)a + 4) = 0;
return a;
}

[System.Runtime.CompilerServices.SpecialName]
internal static boost.xx *AssignXxFromXx(boost.xx *a, boost.xx *r)
{
*(int *)a = *(int *)r;
int countBlock = *(int *)((byte *)r + 4);
*(int *)((byte *)a + 4) = countBlock;
if (countBlock != 0)
{
AtomicFetchAdd(countBlock + 4, 1, std.memory_order.memory_order_relaxed);
}
return a;
}

/// <summary>
/// The shared count starts 4 bytes into the pair, after the object pointer word.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsSharedCountUnique(SharedPointerPair *a)
{
return IsCountUnique((boost.detail.shared_count *)((byte *)a + 4));
}

/// <summary>
/// The value part of a node starts 16 bytes into it, matching GetAnpFromNode, so this adds 16 to
/// the stored node pointer.
/// </summary>
internal static ValueNode *GetAnpFromAno(NodeBase *a)
{
return (ValueNode *)(*(int *)a + 16);
}

internal static NodeBase *InitAnoFromNode(NodeBase *a, TreeNode2 *_Pnode, NodeList *_Plist)
{
*(int *)a = (int)_Pnode;
return a;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool NotEqualAlh(NodeCount *a, NodeCount *_Right)
{
return *(int *)a != *(int *)_Right;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool EqualAlh(NodeCount *a, NodeCount *_Right)
{
return *(int *)a == *(int *)_Right;
}

internal static NodeCount *ResetAlhToNull(NodeCount *a)
{
*(int *)a = 0;
return a;
}

internal static TreeNode2 **GetAntNodeRef(NodeCore *a)
{
return (TreeNode2 **)((byte *)a + 4);
}

internal static NodeList *GetAntListRef(NodeCore *a)
{
return (NodeList *)((byte *)a + 4);
}

/// <summary>
/// Unlike GetAntNodeRef, this reads the word at offset 4 and returns its contents as an address
/// rather than the address of the word.
/// </summary>
internal static TreeNode2 **GetAlrNodeRef(TreeAllocator *a)
{
return (TreeNode2 **)(*(int *)((byte *)a + 4));
}

/// <summary>
/// Returns true only when KeyLess is false in both argument orders, so two equivalent keys give true
/// and any ordered pair gives false.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool AreKeysEquivalent(AnhTag *a, KeyValuePair *arg1, KeyValuePair *arg2)
{
// The comparison object sits 20 bytes into a.
SignalImpl *compare = (SignalImpl *)((byte *)a + 20);
return !KeyLess(compare, arg1, arg2) && !KeyLess(compare, arg2, arg1);
}

internal static NodeLinkHolder *AssignAnvFromAnh(AnhTag *a, NodeLinkHolder *b)
{
jta((NodeKeyInfo *)a, b);
return b;
}

internal static FlagByte *AssignZoFromZo(FlagByte *a, FlagByte *rhs)
{
AssignOptionalFrom((OptionalIntSlot *)a, (OptionalIntSlot *)rhs);
return a;
}

/// <summary>
/// The first word is zeroed before AssignFunction runs, so AssignFunction always starts from an empty target word.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
internal static ZeroHandleBase *AssignAmhFromAmh(ZeroHandleBase *a, ZeroHandleBase *f)
{
*(int *)a = 0;
AssignFunction((SlotHolder *)a, (SlotHolder *)f);
return a;
}

internal static void ReleaseAnkCount(AnkTag *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static void ReleaseYqCount(boost.yq *a)
{
uint countBlock = (uint)(*(int *)((byte *)a + 4));
if (countBlock != 0)
{
ReleaseSharedCount(countBlock);
}
}

internal static ValueNode *IdentityAnp(ValueNode *_Val)
{
return _Val;
}

internal static TreeNode2 *GetAnxNode(TreeNodeBase *a)
{
return (TreeNode2 *)(*(int *)a);
}

internal static TreeNodeBase *ResetAnxToNull(TreeNodeBase *a)
{
*(int *)a = 0;
return a;
}

[System.Runtime.CompilerServices.SpecialName]
internal static boost.yq *AssignYqFromYq(boost.yq *a, boost.yq *r)
{
*(int *)a = *(int *)r;
int countBlock = *(int *)((byte *)r + 4);
*(int *)((byte *)a + 4) = countBlock;
if (countBlock != 0)
{
AtomicFetchAdd(countBlock + 4, 1, std.memory_order.memory_order_relaxed);
}
return a;
}

/// <summary>
/// Layout: byte 0 is an engaged flag and the int value is at offset 4. If both sides are engaged,
/// only the value is copied. If a is engaged and rhs is empty, only the flag is cleared. If a is
/// empty and rhs is engaged, the value is copied and then the flag is set. If both are empty,
/// nothing changes.
/// </summary>
internal static void AssignOptionalFrom(OptionalIntSlot *a, OptionalIntSlot *rhs)
{
if (*(sbyte *)a != 0)
{
if (*(sbyte *)rhs != 0)
{
*(int *)((byte *)a + 4) = *(int *)((byte *)rhs + 4);
}
else
{
*(sbyte *)a = 0;
}
}
else if (*(sbyte *)rhs != 0)
{
OptionalIntSlot *ptr = (OptionalIntSlot *)((byte *)a + 4);
if (ptr != null)
{
*(int *)ptr = *(int *)((byte *)rhs + 4);
}
*(sbyte *)a = 1;
}
}

internal static NodeIterator *GetAoaFromAnz(NodeAllocBase *a)
{
return (NodeIterator *)((byte *)a + 4);
}

internal static NodeList *GetAnsFromAoa(NodeIterator *a)
{
return (NodeList *)a;
}

internal static ValueNode *GetAnpFromAnoAlt(NodeBase *a)
{
return (ValueNode *)(*(int *)a + 16);
}

internal static NodeCount *ClearAlhLink(NodeCount *a)
{
jtl((TreeNodeBase *)a);
return a;
}

internal static ValueNode *GetAnpFromAlh(NodeCount *a)
{
return (ValueNode *)(*(int *)a + 16);
}

internal static NodeCount *InitAlhFromNode(NodeCount *a, TreeNode2 *_Pnode, NodeList *_Plist)
{
*(int *)a = (int)_Pnode;
return a;
}

/// <summary>
/// Passes 32 rather than the 24 used by the U and W buffers, along with _Count.
/// </summary>
internal static void DeallocateAobBuffer(NodeRef *a, TreeNode2 *_Ptr, uint _Count)
{
DeallocateElements(_Ptr, _Count, 32u);
}

internal static uint *GetAntSizeRef(NodeCore *a)
{
return (uint *)((byte *)a + 8);
}

internal static TreeNode2 **GetAntNodeRefAlt(NodeCore *a)
{
return (TreeNode2 **)((byte *)a + 4);
}

internal static NodeRef *GetAobFromAnt(NodeCore *a)
{
return (NodeRef *)((byte *)a + 4);
}

/// <summary>
/// Node layout used by the accessors below: a word at 0, words at 4 and 8, single bytes at 12 and
/// 13, and the value from byte 16.
/// </summary>
internal static ValueNode *GetAnpFromNode(TreeNode2 *_Pnode)
{
return (ValueNode *)((byte *)_Pnode + 16);
}

internal static TreeNode2 **GetNodeRightLink(TreeNode2 *_Pnode)
{
return (TreeNode2 **)((byte *)_Pnode + 8);
}

internal static TreeNode2 **GetNodeLeftLink(TreeNode2 *_Pnode)
{
return (TreeNode2 **)((byte *)_Pnode + 4);
}

internal static TreeNode2 **GetNodeSelfRef(TreeNode2 *_Pnode)
{
return (TreeNode2 **)_Pnode;
}

internal static sbyte *GetNodeColorFlag(TreeNode2 *_Pnode)
{
return (sbyte *)((byte *)_Pnode + 13);
}

internal static sbyte *GetNodeFlag(TreeNode2 *_Pnode)
{
return (sbyte *)((byte *)_Pnode + 12);
}

/// <summary>
/// Both this and GetAlrRightRef follow the word at offset 4 of the allocator to a node, then return
/// the address of that node's field at +4 or +8.
/// </summary>
internal static TreeNode2 **GetAlrLeftRef(TreeAllocator *a)
{
return (TreeNode2 **)(*(int *)((byte *)a + 4) + 4);
}

internal static TreeNode2 **GetAlrRightRef(TreeAllocator *a)
{
return (TreeNode2 **)(*(int *)((byte *)a + 4) + 8);
}

/// <summary>
/// Adds 8 to the stored pointer, so the result points inside the object it names rather than at the
/// holder.
/// </summary>
internal static SharedCountRef *GetAnbFromAnv(NodeLinkHolder *a)
{
return (SharedCountRef *)(*(int *)a + 8);
}

internal static NodeLinkHolder *ResetAnvToNull(NodeLinkHolder *a)
{
*(int *)a = 0;
return a;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool NotEqualAlg(NodeCursor *a, NodeCursor *_Right)
{
return *(int *)a != *(int *)_Right;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool EqualAlg(NodeCursor *a, NodeCursor *_Right)
{
return *(int *)a == *(int *)_Right;
}

/// <summary>
/// Only the first word is copied, which is all the cursor holds.
/// </summary>
internal static NodeHeadRef *AssignAljFromAlg(NodeCursor *a, NodeHeadRef *b)
{
*(int *)b = *(int *)a;
return b;
}

internal static NodeLinkHolder *AssignAnvFromAnu(NodeKeyInfo *a, NodeLinkHolder *b)
{
*(int *)b = *(int *)a;
return b;
}

internal static NodeLinkHolder *CopyAnvFromAnh(AnhTag *a, NodeLinkHolder *b)
{
AssignAnvFromAnu((NodeKeyInfo *)a, b);
return b;
}

/// <summary>
/// Returns the same offset-36 pair that CopyKeyValue writes into.
/// </summary>
internal static KeyValuePair *GetZlFromAni(AniTag *a)
{
return (KeyValuePair *)((byte *)a + 36);
}

}
