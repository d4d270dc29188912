// Stand-in for the native C++ runtime functions that the decompiled core (Module1, NodeClass, the
// Native*Handle classes) calls: heap, atomic and memory primitives do their plain work; the
// internals of std/boost containers, strings and formatting are not available and throw. No job
// of the program runs through any of them.
using System;
using System.Runtime.InteropServices;
using System.Threading;

internal static class NativeHeap
{
    public static unsafe void* New(uint size) => (void*)Marshal.AllocHGlobal((int)size);

    public static unsafe void Delete(void* pointer, uint size) => Marshal.FreeHGlobal((IntPtr)pointer);
}

internal static class NativeBoostCounter
{
    /// <summary>
    /// The order argument is ignored: Interlocked.Add is always a full memory barrier, stronger
    /// than a native atomic add with memory_order_relaxed.
    /// </summary>
    public static unsafe void AddRef(int counter, int amount, std.memory_order order) => Interlocked.Add(ref *(int*)counter, amount);

    public static void Release(uint counter) => Module1.ReleaseSharedCount(counter);
}

internal static class NodeClassNative
{
    public static unsafe void Destructor(NodeClass* node)
    {
    }
}

unsafe partial class Module1
{
    private static Exception Unavailable() => new NotSupportedException("The native container internals are not available");

    internal static int CustomFormatCallback => 0;

    /// <summary>
    /// checkOverflow is ignored and count * size is an unchecked uint product that wraps, whereas
    /// the native std allocator throws when that product overflows.
    /// </summary>
    internal static void* AllocateElements(uint count, uint size, bool checkOverflow) => NativeHeap.New(count * size);
    internal static void DeallocateElements(void* pointer, uint count, uint size) => NativeHeap.Delete(pointer, count * size);
    internal static void delete(void* pointer, uint size) => NativeHeap.Delete(pointer, size);
    internal static void memmove(void* destination, void* source, uint byteCount) => Buffer.MemoryCopy(source, destination, byteCount, byteCount);
    internal static void AtomicFetchAdd(int counter, int amount, std.memory_order order) => Interlocked.Add(ref *(int*)counter, amount);
    /// <summary>
    /// A native boost shared count disposes of the owned object when its use count reaches zero;
    /// this only decrements the int four bytes past the given address and disposes or frees
    /// nothing.
    /// </summary>
    internal static void ReleaseSharedCount(uint counter) => Interlocked.Decrement(ref *(int*)(counter + 4));
    /// <summary>
    /// A Windows critical section blocks until the calling thread owns it; here entering, like
    /// leaving, throws NotSupportedException, so no lock is ever held.
    /// </summary>
    internal static void EnterCriticalSection(boost.signals2.critical_section* section) => throw Unavailable();
    internal static void LeaveCriticalSection(boost.signals2.critical_section* section) => throw Unavailable();
    internal static void WriteInt32(std.OutputStream* stream, int value) => throw Unavailable();

    internal static void AssignVariantContent(boost.VariantStorage* self, boost.VariantStorage* rhs) => throw Unavailable();
    internal static std.TreeNode* BuildTreeNode(std.TreeBase* tree, std.piecewise_construct_t* construct, std.KeyValueArgs* keyArgs, std.EmptyArgs* valueArgs) => throw Unavailable();
    internal static int CompareKeys(std.KeyValue* left, std.KeyValue* right) => throw Unavailable();
    internal static void ConstructNodeValue(void* allocator, std.NodeValue* pointer, std.piecewise_construct_t* construct, std.KeyValueArgs* keyArgs, std.EmptyArgs* valueArgs) => throw Unavailable();
    internal static void DestroyNodeValue(std.NodeValue* value, uint flags) => throw Unavailable();
    internal static void DispatchMoveAssigner(int which, int logicalWhich, boost.VariantStorage.move_assigner* visitor, void* storage, boost.mpl.VariantNoArg tag, boost.VariantStorage.has_fallback_type_ fallback, int a, int b) => throw Unavailable();
    internal static void DispatchMoveInto(int which, int logicalWhich, boost.detail.variant.move_into* visitor, void* storage, boost.mpl.VariantNoArg tag, boost.VariantStorage.has_fallback_type_ fallback, int a, int b) => throw Unavailable();
    internal static void DispatchMoveStorage(int which, int logicalWhich, boost.detail.variant.move_storage* visitor, void* storage, boost.mpl.VariantNoArg tag, boost.VariantStorage.has_fallback_type_ fallback, int a, int b) => throw Unavailable();
    internal static void EmplaceKeyValueHint(std.TreeInsertHelper* helper, std.KeyValueRef* result, std.KeyValue* keyValue) => throw Unavailable();
    internal static void FormatCustomArgument(fmt.BufferWriter* writer, fmt.FormatSpec* spec, boost.FormatArgument* argument) => throw Unavailable();
    internal static void InsertBuiltNode(std.TreeMap* tree, std.NodeValueSlot* result, std.NodeHandle where, std.NodeValue* value, std.TreeNode* node) => throw Unavailable();
    internal static std.TreeNode* LookupTreeNode(std.TreeMap* tree, std.KeyValue* keyValue) => throw Unavailable();
    internal static void MoveIntoIntHolder(boost.detail.variant.move_into* visitor, boost.VariantIntHolder* holder, int which) => throw Unavailable();
    internal static void MoveIntoStringHolder(boost.detail.variant.move_into* visitor, boost.VariantStringHolder* holder, int which) => throw Unavailable();
    internal static void ReleaseNodeHolder(std.NodeHolder* holder) => throw Unavailable();
    internal static int StoreKeyValue(void* storage, std.KeyValue* operand) => throw Unavailable();
    internal static void SwapKeyValues(std.KeyValue* left, std.KeyValue* right) => throw Unavailable();
    internal static KeyValue* StringAssign(KeyValue* self, sbyte* text, uint count) => throw Unavailable();
    internal static KeyValue* StringAssign(KeyValue* self, KeyValue* right, uint offset, uint count) => throw Unavailable();
    internal static void AdoptPointer(boost.exception_detail.mm* self, int value) => throw Unavailable();
    internal static void ConstructWeakCount(boost.detail.weak_count* weak, boost.detail.shared_count* shared) => throw Unavailable();
    internal static void izn(boost._bi.aiq* self, boost._bi.aiq* other) => throw Unavailable();
    internal static void pbw(boost._bi.aiq* self, boost._bi.aiq* other) => throw Unavailable();
    internal static void jak(boost._bi.aiu* self, boost._bi.aiu* other) => throw Unavailable();
    internal static void pca(boost._bi.aiu* self, boost._bi.aiu* other) => throw Unavailable();
    internal static void DestroyElement(std.ajo* pointer, uint flags) => throw Unavailable();
    internal static void DestroyElement(std.ajp* pointer, uint flags) => throw Unavailable();
    internal static void AllocatorConstruct(std.hv* allocator, std.hi* pointer, std.piecewise_construct_t* construct, std.ajn* keyArgs, NoArgs* valueArgs) => throw Unavailable();
    internal static void ConstructPairFromTuples(std.hi* self, std.ajn* keyArgs, NoArgs* valueArgs, std.bu indexTag, std.bt sequenceTag) => throw Unavailable();
    internal static void Destruct(SlotHolder* holder) => throw Unavailable();
    internal static void Destruct(HandleRange* range) => throw Unavailable();
    internal static void Destruct(std.amu* pointer) => throw Unavailable();
    internal static void Destruct(std.amv* pointer) => throw Unavailable();
    internal static void AssignHandleRange(HandleRange* self, HandleRange* other) => throw Unavailable();
    internal static void jta(NodeKeyInfo* self, NodeLinkHolder* link) => throw Unavailable();
    internal static bool KeyLess(SignalImpl* compare, KeyValuePair* left, KeyValuePair* right) => throw Unavailable();
    internal static void jtl(TreeNodeBase* node) => throw Unavailable();
    internal static void AssignFunction(SlotHolder* self, SlotHolder* other) => throw Unavailable();
    internal static int jwe(TreeAllocator* tree, KeyValuePair* keyValue) => throw Unavailable();
    internal static int jwf(TreeAllocator* tree, KeyValuePair* keyValue) => throw Unavailable();
    internal static bool IsCountUnique(boost.detail.shared_count* count) => throw Unavailable();
    internal static ulong nzj(boost.filesystem.path* path, int flags) => throw Unavailable();
    internal static void oag(VALDENIX.ExceptionBase* exception) => throw Unavailable();
}
