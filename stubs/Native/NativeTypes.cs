// Stand-in for the native C++ runtime that the decompiled core (Module1, NodeClass, the Native*Handle
// classes) was built against: the std, boost, fmt, json_spirit and other native types it names,
// as opaque structs. They are only used behind pointers; no job runs through them.
namespace VALDENIX
{
    internal struct ExceptionBase { }
}
namespace boost
{
    /// <summary>
    /// Only this struct is given a size, eight bytes; every other struct here is empty and so has
    /// sizeof 1 in C#, whatever the size of the native type it names, so pointer steps over them do
    /// not match native layouts.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
    internal struct AioNativeStruct { }
    internal struct FlagByte { }
    internal struct FormatArgument { }
    internal struct LibraryHolder { }
    internal struct NodePointer { }
    internal struct RefCountedHandle { }
    internal struct VariantIntHolder { }
    internal struct VariantStorage
    {
        internal struct assigner { }
        internal struct has_fallback_type_ { }
        internal struct move_assigner { }
    }
    internal struct VariantStringHolder { }
    namespace _bi
    {
        internal struct aiq { }
        internal struct air { }
        internal struct ait { }
        internal struct aiu { }
        internal struct aiv { }
        internal struct aix { }
        internal struct list0 { }
    }
    namespace _mfi
    {
        internal struct aig { }
        internal struct aih { }
    }
    internal struct aes { }
    internal struct agp { }
    internal struct aip { }
    internal struct ajk { }
    internal struct ame { }
    namespace detail
    {
        internal struct ajl { }
        namespace function
        {
            internal struct ana { }
        }
        internal struct shared_count { }
        internal struct sp_counted_base { }
        namespace variant
        {
            internal struct move_into { }
            internal struct move_storage { }
        }
        internal struct weak_count { }
    }
    namespace exception_detail
    {
        internal struct mm { }
    }
    namespace filesystem
    {
        internal struct path { }
    }
    namespace mpl
    {
        internal struct VariantNoArg { }
    }
    namespace optional_detail
    {
        internal struct OptionalIntSlot { }
        internal struct OptionalRawSlot { }
    }
    namespace signals2
    {
        internal struct critical_section { }
        namespace detail
        {
            internal struct zp { }
        }
        internal struct mutex { }
        internal struct slot_base { }
    }
    internal struct xx { }
    internal struct yq { }
}
namespace fmt
{
    namespace @internal
    {
        internal struct CustomArgument { }
    }
    internal struct BufferWriter { }
    internal struct FormatSpec { }
}
namespace json_spirit
{
    internal struct Null { }
}
namespace q
{
    internal struct ServerStub { }
    internal struct StubNotImplementedException { }
    internal struct Waiter { }
}
namespace std
{
    internal struct DestroyRangeTag { }
    internal struct EmptyArgs { }
    internal struct HeldArray { }
    internal struct KeyValue { }
    internal struct KeyValueArgs { }
    internal struct KeyValuePointerArgs { }
    internal struct KeyValueRef { }
    internal struct LongAllocator { }
    internal struct LongAllocatorRef { }
    internal struct LongPointerIterator { }
    internal struct MoveRangeTag { }
    internal struct NativeChannelState { }
    internal struct NodeAllocator { }
    internal struct NodeAllocatorRef { }
    internal struct NodeHandle { }
    internal struct NodeHolder { }
    internal struct NodeIteratorBase { }
    internal struct NodeValue { }
    internal struct NodeValueAllocator { }
    internal struct NodeValueSlot { }
    internal struct NodeVector { }
    internal struct NodeVectorIterator { }
    internal struct NodeVectorSlots { }
    internal struct OutputStream { }
    internal struct PointerIterator { }
    internal struct PointerIteratorCursor { }
    internal struct PointerSlots { }
    internal struct PointerVector { }
    internal struct PointerVectorSlots { }
    internal struct TreeBase { }
    internal struct TreeHeader { }
    internal struct TreeHeaderRef { }
    internal struct TreeInsertHelper { }
    internal struct TreeMap { }
    internal struct TreeNode { }
    internal struct TreeNodeAllocator { }
    internal struct VectorOfPointers { }
    internal struct _Container_base0 { }
    internal struct _Iterator_base0 { }
    internal struct _Nil { }
    internal struct _One_then_variadic_args_t { }
    internal struct _Really_trivial_ptr_iterator_tag { }
    internal struct _Zero_then_variadic_args_t { }
    internal struct ajh { }
    internal struct ajn { }
    internal struct ajo { }
    internal struct ajp { }
    internal struct ajr { }
    internal struct ajs { }
    internal struct ajt { }
    internal struct aju { }
    internal struct ajv { }
    internal struct ajw { }
    internal struct ajx { }
    internal struct alu { }
    internal struct alv { }
    internal struct ama { }
    internal struct amo { }
    internal struct amu { }
    internal struct amv { }
    internal struct amy { }
    internal struct anc { }
    internal struct bg { }
    internal struct bt { }
    internal struct bu { }
    /// <summary>
    /// Empty here, so it carries no what() text, unlike the native std::exception.
    /// </summary>
    internal struct exception { }
    internal struct hi { }
    internal struct hr { }
    internal struct hv { }
    internal struct hz { }
    internal struct ic { }
    /// <summary>
    /// Only memory_order_relaxed is defined; the native std::memory_order also has consume,
    /// acquire, release, acq_rel and seq_cst.
    /// </summary>
    internal enum memory_order { memory_order_relaxed }
    internal struct piecewise_construct_t { }
}
internal struct AjmNode { }
internal struct AlaPointer { }
internal struct AnhTag { }
internal struct AniTag { }
internal struct AnkTag { }
internal struct GcHandleBox { }
internal struct HandleRange { }
internal struct KeyValue { }
internal struct Library { }
internal struct NoArgs { }
internal struct NodeAllocBase { }
internal struct NodeBase { }
internal struct NodeCore { }
internal struct NodeCount { }
internal struct NodeCursor { }
internal struct NodeHeadRef { }
internal struct NodeIterator { }
internal struct NodeKeyInfo { }
internal struct NodeLinkHolder { }
internal struct NodeList { }
internal struct NodeRef { }
internal struct NotifyArg { }
internal struct OptionalIntSlot { }
internal struct OutputIterator { }
internal struct PtrHolder { }
internal struct RequestWindowsWebRequest { }
internal struct ServerHandle { }
internal struct ServerModel
{
    internal struct UserOrGroup { }
}
internal struct SharedCountRef { }
internal struct SharedPointerPair { }
internal struct SlotHolder { }
internal struct TreeAllocator { }
internal struct TreeNode2 { }
internal struct TreeNodeBase { }
internal struct ValueNode { }
internal struct ZeroHandleBase { }
internal enum RequestPriority { Normal }
internal struct SignalImpl { }
internal struct ConnectionSlot { }
internal struct KeyValuePair { }
