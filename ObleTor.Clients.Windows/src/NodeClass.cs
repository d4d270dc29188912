/*
 * Declares a 24-byte sequential native value type with no managed fields, whose static Destroy
 * passes a pointer to NodeClassNative.Destructor.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ObleTor.Clients.Windows.Util.Api;

/// <summary>A sequentially laid out defined class</summary>
[StructLayout(LayoutKind.Sequential, Size=24)]
[UnsafeValueType]
[NativeCppClass]
internal struct NodeClass
{

    [SpecialName]
    unsafe static public void Destroy(NodeClass* node)
    {
        NodeClassNative.Destructor(node);
    }
}
