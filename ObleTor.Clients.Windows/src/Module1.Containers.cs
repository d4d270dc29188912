internal partial class Module1
{
    /// <summary>
    /// Copies an optional int laid out as a flag byte at offset 0 and an int at offset 4. The flag
    /// is cleared first. When rhs is empty, self ends up empty with its old int bytes left in
    /// place. When rhs is set, the int is copied and the flag is raised last. Returns self so
    /// assignments can chain.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.FlagByte* AssignOptionalInt(boost.FlagByte* self, boost.FlagByte* rhs)
    {
        *(sbyte*)self = 0;
        // Any non-zero flag byte counts as holding a value, not only 1.
        var hasValue = *(byte*)rhs != 0;
        if (hasValue)
        {
            // The payload sits at offset 4, the same offset GetOptionalValuePointer returns.
            var target = (int*)((nint)self + 4);
            if (target != null)
            {
                *target = *(int*)((nint)rhs + 4);
            }
            *(sbyte*)self = 1;
        }
        return self;
    }

    /// <summary>
    /// Same clear-flag, copy-value, set-flag sequence as AssignOptionalInt, typed for
    /// OptionalIntSlot. It must agree with HasOptionalValue and SetOptionalValue on the flag-at-0,
    /// int-at-4 layout.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.optional_detail.OptionalIntSlot* AssignOptionalSlot(boost.optional_detail.OptionalIntSlot* self, boost.optional_detail.OptionalIntSlot* rhs)
    {
        *(sbyte*)self = 0;
        if (*(byte*)rhs != 0)
        {
            var target = (boost.optional_detail.OptionalIntSlot*)((nint)self + 4);
            if (target != null)
            {
                *(int*)target = *(int*)((nint)rhs + 4);
            }
            *(sbyte*)self = 1;
        }
        return self;
    }

    /// <summary>
    /// Returns the payload address whether or not the flag is set. Read it only after
    /// HasOptionalValue returns true, because an empty slot may still hold old bytes.
    /// </summary>
    internal static unsafe int* GetOptionalValuePointer(boost.optional_detail.OptionalIntSlot* self) => (int*)((nint)self + 4);

    /// <summary>
    /// Writes the int and then sets the flag to 1, overwriting any earlier value. Calling it on a
    /// slot that already holds a value simply replaces that value.
    /// </summary>
    internal static unsafe void SetOptionalValue(boost.optional_detail.OptionalIntSlot* self, int* val)
    {
        var target = (boost.optional_detail.OptionalIntSlot*)((nint)self + 4);
        if (target != null)
        {
            *(int*)target = *val;
        }
        *(sbyte*)self = 1;
    }

    /// <summary>
    /// Tests the flag byte at offset 0. The result is marshalled as a one-byte bool.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasOptionalValue(boost.optional_detail.OptionalIntSlot* self) => *(byte*)self != 0;

    /// <summary>
    /// Reinterprets the raw slot's own address as the payload, with no offset, unlike
    /// OptionalIntSlot where the value sits 4 bytes in.
    /// </summary>
    internal static unsafe int* AsIntPointer(boost.optional_detail.OptionalRawSlot* self) => (int*)self;
    internal static unsafe int* AsIntPointerAlt(boost.optional_detail.OptionalRawSlot* self) => (int*)self;

    internal static unsafe void* AsVoidPointer(boost.optional_detail.OptionalRawSlot* self) => self;

    /// <summary>
    /// Returns null for every input, so a caller using the result as a container owner gets no
    /// owner.
    /// </summary>
    internal static unsafe std._Container_base0* NullContainerBase(std._Iterator_base0* self) => null;

    /// <summary>
    /// Copies a two-word handle: the object pointer at offset 0 and a counter pointer at offset 4.
    /// When a counter is present, its count is incremented by one so the copy holds its own
    /// reference. A zero counter word means nothing is shared, and nothing is incremented.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost.RefCountedHandle* CopyRefCountedHandle(boost.RefCountedHandle* self, boost.RefCountedHandle* r)
    {
        *(int*)self = *(int*)r;
        var counterSlot = (nint)self + 4;
        var counter = *(int*)((nint)r + 4);
        *(int*)counterSlot = counter;
        if (counter != 0)
        {
            // The count field is 4 bytes into the counter block. The counter variable holds an
            // address as an int, so + 4 here is in bytes.
            AtomicFetchAdd(counter + 4, 1, std.memory_order.memory_order_relaxed);
        }
        return self;
    }

    /// <summary>
    /// Fills a custom format argument with three fields: tag 10 at offset 0, the value pointer at
    /// offset 8 and CustomFormatCallback at offset 12. Pointers are stored as 32-bit ints, so this
    /// layout relies on 32-bit addresses.
    /// </summary>
    internal static unsafe fmt.@internal.CustomArgument* InitFormatArgument(fmt.@internal.CustomArgument* self, boost.FormatArgument* value)
    {
        *(int*)self = 10;
        *(int*)((nint)self + 8) = (int)value;
        *(int*)((nint)self + 12) = CustomFormatCallback;
        return self;
    }

    /// <summary>
    /// Callback shape taking untyped writer and argument pointers. It casts them back and forwards
    /// to FormatCustomArgument, with the spec moved to the second position.
    /// </summary>
    internal static unsafe void FormatArgumentCallback(void* writer, void* arg, fmt.FormatSpec* spec)
    {
        FormatCustomArgument((fmt.BufferWriter*)writer, spec, (boost.FormatArgument*)arg);
    }

    /// <summary>
    /// Streams a FormatArgument by writing its first 32-bit field as an integer, then returns the
    /// stream for chaining.
    /// </summary>
    internal static unsafe std.OutputStream* WriteFormatArgument(std.OutputStream* os, boost.FormatArgument* p)
    {
        var value = *(int*)p;
        WriteInt32(os, value);
        return os;
    }

    /// <summary>
    /// Frees a pointer vector's buffer without touching its elements. See FreeVector.
    /// </summary>
    internal static unsafe void DestroyVector(std.VectorOfPointers* vector) => FreeVector(vector);

    /// <summary>
    /// Zeroes the first, last and end words. This gives the empty state that FreeVector and
    /// DestroyAndFreeVector detect through a zero first word. Any buffer held before this call is
    /// not freed here.
    /// </summary>
    internal static unsafe std.VectorOfPointers* ResetVector(std.VectorOfPointers* vector)
    {
        *(int*)vector = 0;
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        return vector;
    }

    /// <summary>
    /// An iterator is a single address word, so inequality is a plain word comparison.
    /// EqualIterator is its complement.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool NotEqualIterator(std.PointerIterator* self, std.PointerIterator* _Right)
    {
        var equal = *(int*)self == *(int*)_Right;
        return !equal;
    }

    /// <summary>
    /// Steps past one 8-byte element, with no check against the vector's end.
    /// </summary>
    internal static unsafe std.PointerIteratorCursor* IncrementCursor(std.PointerIteratorCursor* cursor)
    {
        *(int*)cursor = *(int*)cursor + 8;
        return cursor;
    }

    /// <summary>
    /// The cursor word is the element's address, cast back to a node pointer.
    /// </summary>
    internal static unsafe boost.NodePointer* DereferenceCursor(std.PointerIteratorCursor* cursor) => (boost.NodePointer*)(*(int*)cursor);

    /// <summary>
    /// Copies the vector's word at offset 4, one past the last used element, into result. This
    /// forms the end cursor for loops built from IncrementCursor and NotEqualIterator.
    /// </summary>
    internal static unsafe std.PointerIteratorCursor* GetLastPointer(std.NodeVector* vector, std.PointerIteratorCursor* result)
    {
        *(int*)result = *(int*)((nint)vector + 4);
        return result;
    }

    /// <summary>
    /// Copies the first-element word, so a loop from here to GetLastPointer visits each used
    /// element. For a reset vector both cursors are zero and the loop body never runs.
    /// </summary>
    internal static unsafe std.PointerIteratorCursor* GetFirstPointer(std.NodeVector* vector, std.PointerIteratorCursor* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    internal static unsafe void DestroyAndFreeNodes(std.NodeVector* vector) => DestroyAndFreeVector(vector);

    /// <summary>
    /// Returns source and ignores self, so a copied container takes the source's allocator.
    /// </summary>
    internal static unsafe std.LongAllocator* SelectSourceAllocator(std.LongAllocator* self, std.LongAllocator* source, std._Nil nil) => source;

    /// <summary>
    /// In a pointer-slot triple, offsets 0, 4 and 8 hold the first, last and end pointers. These
    /// accessors return the address of each word so callers can update it in place.
    /// </summary>
    internal static unsafe long** GetEndPointerSlot(std.PointerSlots* slots) => (long**)((nint)slots + 8);
    internal static unsafe long** GetLastPointerSlot(std.PointerSlots* slots) => (long**)((nint)slots + 4);
    internal static unsafe long** GetFirstPointerSlot(std.PointerSlots* slots) => (long**)slots;

    internal static unsafe std.LongAllocator* AsPointerIterator(std.PointerSlots* slots) => (std.LongAllocator*)slots;
    internal static unsafe std.LongAllocator* AsPointerIteratorAlt(std.PointerSlots* slots) => (std.LongAllocator*)slots;

    /// <summary>
    /// Zeroes all three pointer words, the same empty state ResetVector produces.
    /// </summary>
    internal static unsafe std.PointerSlots* ResetPointers(std.PointerSlots* slots)
    {
        *(int*)slots = 0;
        *(int*)((nint)slots + 4) = 0;
        *(int*)((nint)slots + 8) = 0;
        return slots;
    }

    /// <summary>
    /// Reads the node address stored in the slot and adds 16 to reach the node's value part.
    /// GetTreeKeyValue and FreeTreeNode use the same offset. A slot holding 0x2000 gives 0x2010.
    /// </summary>
    internal static unsafe std.NodeValue* GetNodeValuePointer(std.NodeValueSlot* slot) => (std.NodeValue*)(*(int*)slot + 16);

    /// <summary>
    /// Empty body: any range is accepted without checking.
    /// </summary>
    internal static unsafe void ValidateRange(std.VectorOfPointers* vector, long* first, long* last)
    {
    }

    /// <summary>
    /// Frees the buffer only when the first word is non-zero. The count passed to
    /// DeallocateElements is (end - first) / 8: first 0x1000 and end 0x1040 give 8. Elements are
    /// not released, so vectors of node entries go through DestroyAndFreeVector instead. The words
    /// are zeroed afterwards, so a second call does nothing.
    /// </summary>
    internal static unsafe void FreeVector(std.VectorOfPointers* vector)
    {
        var first = (uint)*(int*)vector;
        if (first != 0u)
        {
            var end = (uint)*(int*)((nint)vector + 8);
            // The byte span is shifted as a signed int before becoming unsigned, so the invariant
            // first <= end must hold for the count to make sense.
            var capacity = (uint)((int)(end - first) >> 3);
            DeallocateElements((void*)first, capacity, 8u);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// True when first &lt;= _Ptr &lt; last, comparing unsigned 32-bit addresses, so a pointer
    /// equal to last is out of range. With a reset vector, first and last are both 0 and every
    /// pointer is rejected.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsInRange(std.VectorOfPointers* vector, long* _Ptr)
    {
        var address = (nuint)(nint)_Ptr;
        // Example: _Ptr 0x1000 with first 0x1000 and last 0x1010 passes both tests, while 0x1010
        // fails this one.
        var beforeLast = !(address >= (uint)*(int*)((nint)vector + 4));
        var notBeforeFirst = !((uint)*(int*)vector > address);
        return beforeLast && notBeforeFirst;
    }

    /// <summary>
    /// Counts the used elements as (last - first) / 8. For example, last 0x1018 and first 0x1000
    /// give 3.
    /// </summary>
    internal static unsafe uint GetCapacity(std.VectorOfPointers* vector)
    {
        var last = *(int*)((nint)vector + 4);
        var first = *(int*)vector;
        return (uint)((last - first) >> 3);
    }

    /// <summary>
    /// Builds an iterator from the last word at offset 4, the end position for loops starting at
    /// GetBeginIterator.
    /// </summary>
    internal static unsafe std.LongPointerIterator* GetEndIterator(std.VectorOfPointers* vector, std.LongPointerIterator* result)
    {
        *(int*)result = *(int*)((nint)vector + 4);
        return result;
    }

    /// <summary>
    /// Builds an iterator from the first word; on an empty vector it equals the end iterator.
    /// </summary>
    internal static unsafe std.LongPointerIterator* GetBeginIterator(std.VectorOfPointers* vector, std.LongPointerIterator* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool EqualIterator(std.PointerIterator* self, std.PointerIterator* _Right) => *(int*)self == *(int*)_Right;

    /// <summary>
    /// Same 8-byte step as IncrementCursor, applied to a PointerIterator.
    /// </summary>
    internal static unsafe std.PointerIterator* AdvanceIterator(std.PointerIterator* iterator)
    {
        *(int*)iterator = *(int*)iterator + 8;
        return iterator;
    }

    internal static unsafe boost.NodePointer* DereferenceIterator(std.PointerIterator* iterator) => (boost.NodePointer*)(*(int*)iterator);

    /// <summary>
    /// Stores only the element address; _Pvector is accepted but not kept, so the cursor carries no
    /// owner.
    /// </summary>
    internal static unsafe std.PointerIteratorCursor* ConstructCursor(std.PointerIteratorCursor* cursor, boost.NodePointer* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)cursor = (int)_Parg;
        return cursor;
    }

    /// <summary>
    /// Node-vector triples use the same 0/4/8 first, last and end layout as PointerSlots, holding
    /// node pointers instead of long pointers.
    /// </summary>
    internal static unsafe boost.NodePointer** GetNodeSlotNext(std.NodeVectorSlots* slots) => (boost.NodePointer**)((nint)slots + 4);
    internal static unsafe boost.NodePointer** GetNodeSlotFirst(std.NodeVectorSlots* slots) => (boost.NodePointer**)slots;

    internal static unsafe std.NodeVectorIterator* AsNodeVectorIterator(std.NodeVectorSlots* slots) => (std.NodeVectorIterator*)slots;

    /// <summary>
    /// Destroys a vector of 8-byte node entries and frees its buffer. Walking from first to last,
    /// it releases each entry's counter at +4 when that counter is non-zero. It then frees the
    /// buffer, sized as (end - first) / 8, and zeroes all three words. A zero first word means the
    /// vector is empty and everything is skipped.
    /// </summary>
    internal static unsafe void DestroyAndFreeVector(std.NodeVector* vector)
    {
        var first = (uint)*(int*)vector;
        if (first != 0u)
        {
            var last = (boost.NodePointer*)(*(int*)((nint)vector + 4));
            var current = (boost.NodePointer*)first;
            // Guards an empty range, since the do-while below would otherwise run once with
            // current equal to last.
            if ((nint)current != (nint)last)
            {
                do
                {
                    // A zero counter marks an entry with no shared owner, so nothing is released
                    // for it.
                    var counter = (uint)*(int*)((nint)current + 4);
                    if (counter != 0u)
                    {
                        ReleaseSharedCount(counter);
                    }
                    current = (boost.NodePointer*)((nint)current + 8);
                } while ((nint)current != (nint)last);
            }
            first = (uint)*(int*)vector;
            var end = (uint)*(int*)((nint)vector + 8);
            // The size uses end at offset 8, not last, so the whole allocation is freed even when
            // fewer entries were in use.
            var capacity = (uint)((int)(end - first) >> 3);
            DeallocateElements((void*)first, capacity, 8u);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Reads the object address from the node entry's first word. The counter word at +4 is not
    /// consulted.
    /// </summary>
    internal static unsafe ServerModel.UserOrGroup* GetUserOrGroup(boost.NodePointer* pointer) => (ServerModel.UserOrGroup*)(*(int*)pointer);

    internal static unsafe Library* GetLibrary(boost.LibraryHolder* holder) => (Library*)(*(int*)holder);

    internal static unsafe std.NodeValue* ForwardValue(std.NodeValue* _Val) => _Val;

    internal static unsafe std.LongAllocator* AsLongAllocator(std.PointerVectorSlots* slots) => (std.LongAllocator*)slots;
    internal static unsafe std.LongAllocator* AsLongAllocatorAlt(std.PointerVectorSlots* slots) => (std.LongAllocator*)slots;

    /// <summary>
    /// Stores _Parg as the iterator word; the vector argument is not used.
    /// </summary>
    internal static unsafe std.LongPointerIterator* ConstructAtPointer(std.LongPointerIterator* iterator, long* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)_Parg;
        return iterator;
    }

    /// <summary>
    /// Returns self and leaves _Al unused.
    /// </summary>
    internal static unsafe std.LongAllocatorRef* ReturnSelfAllocator(std.LongAllocatorRef* self, std.LongAllocatorRef* _Al) => self;

    /// <summary>
    /// Frees _Count 8-byte elements at _Ptr, using the same element size that AllocateLongBuffer
    /// passes when allocating.
    /// </summary>
    internal static unsafe void FreeLongBuffer(std.LongAllocator* allocator, long* _Ptr, uint _Count)
    {
        DeallocateElements(_Ptr, _Count, 8u);
    }

    /// <summary>
    /// Requests _Count elements of 8 bytes from AllocateElements, passing the third argument true
    /// through unchanged.
    /// </summary>
    internal static unsafe long* AllocateLongBuffer(std.LongAllocator* allocator, uint _Count)
    {
        return (long*)AllocateElements(_Count, 8u, true);
    }

    internal static unsafe long** GetPointerSlotNext(std.PointerSlots* slots) => (long**)((nint)slots + 4);
    internal static unsafe long** GetPointerSlotFirst(std.PointerSlots* slots) => (long**)slots;

    internal static unsafe std.PointerVector* AsPointerVector(std.PointerSlots* slots) => (std.PointerVector*)slots;
    internal static unsafe std.PointerVector* AsPointerVectorAlt(std.PointerSlots* slots) => (std.PointerVector*)slots;

    internal static unsafe void NoOpPointerSlots(std.PointerSlots* slots)
    {
    }

    /// <summary>
    /// Same +16 step from node address to value as GetNodeValuePointer.
    /// </summary>
    internal static unsafe std.NodeValue* GetValueSlot(std.NodeValueSlot* slot) => (std.NodeValue*)(*(int*)slot + 16);

    /// <summary>
    /// Picks the new element count for growth: the current allocation plus half of it, or _Count if
    /// that is larger. With end - first of 10 elements, half is 5 and the proposal is 15. A request
    /// for 12 then returns 15, and a request for 20 returns 20. When capacity + half would pass
    /// 536870911, the proposal drops to 0 and _Count is returned.
    /// </summary>
    internal static unsafe uint GrowCapacity(std.VectorOfPointers* vector, uint _Count)
    {
        var capacity = (uint)((*(int*)((nint)vector + 8) - *(int*)vector) >> 3);
        // Halving uses a right shift, so odd sizes round down: 7 grows to 7 + 3 = 10.
        var half = capacity >> 1;

        uint grown;
        // Comparing cap - half with capacity tests whether capacity + half exceeds the cap,
        // without computing the sum.
        if (536870911u - half < capacity)
        {
            grown = 0u;
        }
        else
        {
            grown = half + capacity;
        }

        uint result;
        if (grown >= _Count)
        {
            result = grown;
        }
        else
        {
            result = _Count;
        }
        return result;
    }

    internal static unsafe void NoOpRange(std.VectorOfPointers* vector, long* _First, long* _Last)
    {
    }

    /// <summary>
    /// Fixed element limit, the same constant that GrowCapacity tests against and GetMaxLongCount
    /// returns.
    /// </summary>
    internal static unsafe uint GetMaxSize(std.VectorOfPointers* vector) => 536870911u;

    /// <summary>
    /// Counts the free slots after the used ones as (end - last) / 8. For example, end 0x1040 and
    /// last 0x1018 give 5.
    /// </summary>
    internal static unsafe uint GetSize(std.VectorOfPointers* vector)
    {
        var end = *(int*)((nint)vector + 8);
        var last = *(int*)((nint)vector + 4);
        return (uint)((end - last) >> 3);
    }

    internal static unsafe std.NodeVectorIterator* AsNodeVectorIteratorAlt(std.NodeIteratorBase* iterator) => (std.NodeVectorIterator*)iterator;

    internal static unsafe void NoOpIterator(std.PointerIterator* self, std.PointerIterator* other)
    {
    }

    internal static unsafe std.PointerIterator* ConstructIterator(std.PointerIterator* iterator, boost.NodePointer* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)_Parg;
        return iterator;
    }

    /// <summary>
    /// Frees _Count 8-byte node entries. The entries' counters are not released here.
    /// </summary>
    internal static unsafe void FreeNodeBuffer(std.NodeAllocator* allocator, boost.NodePointer* _Ptr, uint _Count)
    {
        DeallocateElements(_Ptr, _Count, 8u);
    }

    internal static unsafe boost.NodePointer** GetNodeSlotEnd(std.NodeVectorSlots* slots) => (boost.NodePointer**)((nint)slots + 8);
    internal static unsafe std.NodeAllocator* AsNodeAllocator(std.NodeVectorSlots* slots) => (std.NodeAllocator*)slots;

    internal static unsafe void NoOpNodeSlots(std.NodeVectorSlots* slots)
    {
    }

    /// <summary>
    /// Releases the shared count of each 8-byte entry in [_First, _Last) without freeing the
    /// buffer. The vector argument is not read. Entries stay in memory with their counter words
    /// unchanged, so the same range must not be released again.
    /// </summary>
    internal static unsafe void DestroyNodeRange(std.NodeVector* vector, boost.NodePointer* _First, boost.NodePointer* _Last)
    {
        var current = _First;
        // Guards an empty range before the do-while body runs.
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                var counter = (uint)*(int*)((nint)current + 4);
                if (counter != 0u)
                {
                    ReleaseSharedCount(counter);
                }
                current = (boost.NodePointer*)((nint)current + 8);
            }
            while ((nint)current != (nint)_Last);
        }
    }

    internal static unsafe std.PointerVector* AsPointerVectorSlots(std.PointerVectorSlots* slots) => (std.PointerVector*)slots;
    internal static unsafe std.PointerVector* AsPointerVectorSlotsAlt(std.PointerVectorSlots* slots) => (std.PointerVector*)slots;

    internal static unsafe uint GetMaxLongCount(std.LongAllocator* allocator, std._Nil nil) => 536870911u;

    internal static unsafe long** GetPointerSlotEnd(std.PointerSlots* slots) => (long**)((nint)slots + 8);

    /// <summary>
    /// Same +16 value offset, reached from a node handle whose first word is the node address.
    /// </summary>
    internal static unsafe std.NodeValue* GetNodeHandleValue(std.NodeHandle* handle) => (std.NodeValue*)(*(int*)handle + 16);

    /// <summary>
    /// Counts the whole allocation as (end - first) / 8, unlike GetCapacity, which stops at last.
    /// </summary>
    internal static unsafe uint GetVectorSize(std.VectorOfPointers* vector)
    {
        var end = *(int*)((nint)vector + 8);
        var first = *(int*)vector;
        return (uint)((end - first) >> 3);
    }

    /// <summary>
    /// Same 8-byte allocation request as AllocateLongBuffer, made through the reference allocator
    /// type.
    /// </summary>
    internal static unsafe long* AllocateLongs(std.LongAllocatorRef* allocator, uint _Count)
    {
        return (long*)AllocateElements(_Count, 8u, true);
    }

    internal static unsafe void FreeLongs(std.LongAllocatorRef* allocator, long* _Ptr, uint _Count)
    {
        DeallocateElements(_Ptr, _Count, 8u);
    }

    /// <summary>
    /// Returns self and leaves other untouched.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.LongAllocatorRef* MoveAllocator(std.LongAllocatorRef* self, std.LongAllocatorRef* other) => self;

    internal static unsafe std.NodeAllocator* AsNodeAllocatorAlt(std.NodeIteratorBase* iterator) => (std.NodeAllocator*)iterator;

    /// <summary>
    /// Frees _Count 8-byte node entries at _Ptr.
    /// </summary>
    internal static unsafe void FreeNodes(std.NodeAllocatorRef* allocator, boost.NodePointer* _Ptr, uint _Count)
    {
        DeallocateElements(_Ptr, _Count, 8u);
    }

    internal static unsafe uint GetMaxAllocatorCount(std.LongAllocatorRef* _Al) => 536870911u;

    internal static unsafe uint GetMaxAllocatorSize(std.LongAllocatorRef* allocator) => 536870911u;

    internal static unsafe long* IdentityLongPointer(long* _Val) => _Val;

    internal static unsafe long* IdentityLongPointerAlt(long* _Ptr) => _Ptr;

    /// <summary>
    /// Copies one long into _Ptr and skips the write when _Ptr is null. The allocator is not used,
    /// and the other CopyLongValue variants behave the same way.
    /// </summary>
    internal static unsafe void CopyLongValue(std.LongAllocator* allocator, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe void CopyLongValueAlt(std.LongAllocator* allocator, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe long* ForwardLongPointer(long* _Val) => _Val;

    internal static unsafe long* ForwardLongArg(long* _Arg) => _Arg;

    internal static unsafe void CopyLongValueThird(std.LongAllocator* allocator, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    /// <summary>
    /// Zeroes the three words; _Al is not stored.
    /// </summary>
    internal static unsafe std.PointerSlots* ResetPointerSlots(std.PointerSlots* slots, std.LongAllocator* _Al)
    {
        *(int*)slots = 0;
        *(int*)((nint)slots + 4) = 0;
        *(int*)((nint)slots + 8) = 0;
        return slots;
    }

    /// <summary>
    /// Forwards to EmplaceKeyValueHint, which fills result, then returns result so the call can be
    /// used as an expression.
    /// </summary>
    internal static unsafe std.KeyValueRef* InsertKeyValue(std.TreeInsertHelper* helper, std.KeyValueRef* result, std.KeyValue* _Keyval)
    {
        EmplaceKeyValueHint(helper, result, _Keyval);
        return result;
    }

    internal static unsafe std.LongAllocator* ReturnLongAllocator(std.LongAllocator* self, std.LongAllocatorRef* _Right) => self;

    /// <summary>
    /// The tag only selects this overload. The three words are zeroed as in ResetPointers.
    /// </summary>
    internal static unsafe std.PointerVectorSlots* ResetPointerVectorSlots(std.PointerVectorSlots* slots, std._Zero_then_variadic_args_t tag)
    {
        *(int*)slots = 0;
        *(int*)((nint)slots + 4) = 0;
        *(int*)((nint)slots + 8) = 0;
        return slots;
    }

    /// <summary>
    /// Moves [_First, _Last) to _Ptr with memmove, which copes with overlapping ranges, and returns
    /// the address just past the copied bytes. For _First 0x100, _Last 0x118 and _Ptr 0x200, 24
    /// bytes (3 longs) move and 0x218 is returned. The longs are copied bitwise, with no
    /// per-element work.
    /// </summary>
    internal static unsafe long* MoveRangeForward(std.VectorOfPointers* vector, long* _First, long* _Last, long* _Ptr)
    {
        // The byte span is narrowed to 32 bits, so the range must be ordered with _First <= _Last.
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Ptr, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Ptr);
    }

    internal static unsafe void NoOpLongRange(long* _First, long* _Last, std.LongAllocator* _Al)
    {
    }

    /// <summary>
    /// Same release loop as DestroyNodeRange, taking the allocator last instead of the vector
    /// first.
    /// </summary>
    internal static unsafe void DestroyNodeRangeAlt(boost.NodePointer* _First, boost.NodePointer* _Last, std.NodeAllocator* _Al)
    {
        var current = _First;
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                var counter = (uint)*(int*)((nint)current + 4);
                if (counter != 0u)
                {
                    ReleaseSharedCount(counter);
                }
                current = (boost.NodePointer*)((nint)current + 8);
            }
            while ((nint)current != (nint)_Last);
        }
    }

    /// <summary>
    /// Zeroes first, last and end, leaving an empty vector without freeing any buffer.
    /// </summary>
    internal static unsafe std.PointerVector* ResetPointerVector(std.PointerVector* vector)
    {
        *(int*)vector = 0;
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        return vector;
    }

    internal static unsafe std.LongAllocator* ReturnLongAllocatorAlt(std.LongAllocator* self) => self;

    internal static unsafe std.LongAllocatorRef* ReturnAllocator(std.LongAllocatorRef* self) => self;

    internal static unsafe long* ForwardLongArgAlt(long* _Arg) => _Arg;

    internal static unsafe void CopyLongValueFourth(std.LongAllocatorRef* _Al, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe long* ForwardLongArgThird(long* _Arg) => _Arg;

    internal static unsafe void CopyLongValueFifth(std.LongAllocatorRef* _Al, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe void CopyLongValueSixth(std.LongAllocatorRef* _Al, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe std.LongAllocator* ForwardLongAllocator(std.LongAllocator* _Arg) => _Arg;

    /// <summary>
    /// Zeroes the three words; _Val1 is accepted but not stored.
    /// </summary>
    internal static unsafe std.PointerVectorSlots* ResetPointerVectorWithValue(std.PointerVectorSlots* slots, std._One_then_variadic_args_t tag, std.LongAllocator* _Val1)
    {
        *(int*)slots = 0;
        *(int*)((nint)slots + 4) = 0;
        *(int*)((nint)slots + 8) = 0;
        return slots;
    }

    internal static unsafe std.LongAllocatorRef* ForwardAllocator(std.LongAllocatorRef* _Arg) => _Arg;

    /// <summary>
    /// Same bitwise memmove as MoveRangeForward, returning _Dest plus the moved byte count.
    /// </summary>
    internal static unsafe long* MoveLongRange(long* _First, long* _Last, long* _Dest, std.LongAllocator* _Al)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe void NoOpLongRangeAlt(long* first, long* last, std.LongAllocator* allocator, std.MoveRangeTag tag)
    {
    }

    /// <summary>
    /// Walks _First forward in 8-byte steps up to _Last, releasing each non-zero count at +4. The
    /// tag parameter only selects this overload.
    /// </summary>
    internal static unsafe void DestroyNodeRangeWithTag(boost.NodePointer* _First, boost.NodePointer* _Last, std.NodeAllocator* _Al, std.DestroyRangeTag tag)
    {
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                var counter = (uint)*(int*)((nint)_First + 4);
                if (counter != 0u)
                {
                    ReleaseSharedCount(counter);
                }
                _First = (boost.NodePointer*)((nint)_First + 8);
            }
            while ((nint)_First != (nint)_Last);
        }
    }

    internal static unsafe std.LongAllocator* ReturnLongAllocatorPair(std.LongAllocator* self, std.LongAllocator* _Right) => self;

    /// <summary>
    /// Delegates the whole variant copy to AssignVariantContent and returns self for chaining.
    /// </summary>
    internal static unsafe boost.VariantStorage* AssignVariant(boost.VariantStorage* self, boost.VariantStorage* rhs)
    {
        AssignVariantContent(self, rhs);
        return self;
    }

    internal static unsafe std.TreeHeader* AsTreeHeader(std.TreeBase* tree) => (std.TreeHeader*)tree;

    /// <summary>
    /// A tree node's key/value pair starts 16 bytes into the node.
    /// </summary>
    internal static unsafe std.KeyValue* GetTreeKeyValue(std.TreeMap* tree, std.TreeNode* _Pnode) => (std.KeyValue*)((nint)_Pnode + 16);

    /// <summary>
    /// Stores the node found by LookupTreeNode into the result slot as a 32-bit address.
    /// </summary>
    internal static unsafe std.NodeValueSlot* InsertTreeNode(std.TreeMap* tree, std.NodeValueSlot* result, std.KeyValue* _Keyval)
    {
        *(int*)result = (int)LookupTreeNode(tree, _Keyval);
        return result;
    }

    internal static unsafe std.TreeHeader* AsTreeHeaderAlt(std.TreeHeaderRef* tree) => (std.TreeHeader*)tree;

    internal static unsafe std.KeyValue* CastToKeyValue(std.TreeMap* tree, std.NodeValue* _Val) => (std.KeyValue*)_Val;

    /// <summary>
    /// Packs the target variant's address at offset 0 and the source's which index at offset 4, for
    /// the move visitor.
    /// </summary>
    internal static unsafe boost.VariantStorage.move_assigner* InitVariantMoveAssigner(boost.VariantStorage.move_assigner* self, boost.VariantStorage* lhs, int rhs_which)
    {
        *(int*)self = (int)lhs;
        *(int*)((nint)self + 4) = rhs_which;
        return self;
    }

    /// <summary>
    /// Same two-word layout as InitVariantMoveAssigner, for the copying assigner.
    /// </summary>
    internal static unsafe boost.VariantStorage.assigner* InitVariantAssigner(boost.VariantStorage.assigner* self, boost.VariantStorage* lhs, int rhs_which)
    {
        *(int*)self = (int)lhs;
        *(int*)((nint)self + 4) = rhs_which;
        return self;
    }

    /// <summary>
    /// Stores the bool byte in the payload at offset 8 and writes 3 into the which word.
    /// AssignBoolVariant also returns 3 for a bool payload.
    /// </summary>
    internal static unsafe void AssignVariantBool(boost.VariantStorage* self, bool* operand, int which, boost.mpl.VariantNoArg tag)
    {
        var storage = (boost.VariantStorage*)((nint)self + 8);
        if (storage != null)
        {
            *(byte*)storage = *(byte*)operand;
        }
        *(int*)self = 3;
    }

    /// <summary>
    /// StoreKeyValue builds the value in the payload area at offset 8, and its return value becomes
    /// the which word.
    /// </summary>
    internal static unsafe void AssignVariantKeyValue(boost.VariantStorage* self, std.KeyValue* operand, int which, boost.mpl.VariantNoArg tag)
    {
        var storage = (void*)((nint)self + 8);
        *(int*)self = StoreKeyValue(storage, operand);
    }

    internal static unsafe boost.VariantStorage* ForwardVariant(boost.VariantStorage* _Arg) => _Arg;

    internal static unsafe void CopyLongValueSeventh(std.LongAllocatorRef* allocator, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe void CopyLongValueEighth(std.LongAllocatorRef* allocator, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe void CopyLongValueNinth(std.LongAllocatorRef* allocator, long* _Ptr, long* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe long* ForwardLongSource(long* _Src) => _Src;

    internal static unsafe long* MoveLongRangeAlt(long* _First, long* _Last, long* _Dest, std.LongAllocator* _Al)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    /// <summary>
    /// Writes _Src as a 32-bit word into *_Dest and returns _Dest.
    /// </summary>
    internal static unsafe long** AssignLongPointer(long** _Dest, long* _Src)
    {
        *(int*)_Dest = (int)_Src;
        return _Dest;
    }

    /// <summary>
    /// The args block holds only the address of the key/value, not a copy, so value must remain
    /// valid while the args are in use.
    /// </summary>
    internal static unsafe std.KeyValueArgs* AssignKeyValueArgs(std.KeyValueArgs* args, std.KeyValue* value)
    {
        *(int*)args = (int)value;
        return args;
    }

    /// <summary>
    /// Builds a node from the piecewise key arguments, then links it at the hint _Where through
    /// InsertBuiltNode. It passes both the value address (node + 16) and the node itself. The
    /// result slot is filled by InsertBuiltNode.
    /// </summary>
    internal static unsafe std.NodeValueSlot* EmplaceTreeNode(std.TreeMap* tree, std.NodeValueSlot* result, std.NodeHandle _Where, std.piecewise_construct_t* construct, std.KeyValueArgs* keyArgs, std.EmptyArgs* valueArgs)
    {
        var node = BuildTreeNode((std.TreeBase*)tree, construct, keyArgs, valueArgs);
        var value = (std.NodeValue*)((nint)node + 16);
        InsertBuiltNode(tree, result, _Where, value, node);
        return result;
    }

    internal static unsafe long* MoveLongRangeThird(long* _First, long* _Last, long* _Dest, std.LongAllocator* _Al)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe boost.NodePointer* ForwardNodePointer(boost.NodePointer* _Ptr) => _Ptr;

    /// <summary>
    /// Releases the shared count at offset 4 of one entry when it is non-zero. No memory is freed.
    /// </summary>
    internal static unsafe void FreeNodeValue(std.NodeAllocator* allocator, boost.NodePointer* _Ptr)
    {
        var counter = (uint)*(int*)((nint)_Ptr + 4);
        if (counter != 0u)
        {
            ReleaseSharedCount(counter);
        }
    }

    internal static unsafe std.LongAllocator* ForwardLongAllocatorAlt(std.LongAllocator* _Arg) => _Arg;

    internal static unsafe boost.VariantStorage* ForwardVariantAlt(boost.VariantStorage* t) => t;

    /// <summary>
    /// The which word at offset 0 may be negative. Then -1 - which maps it back to the logical
    /// index, so -3 becomes 2 while 2 stays 2. Both forms, plus the payload address at offset 8, go
    /// to DispatchMoveInto.
    /// </summary>
    internal static unsafe void VisitMoveInto(boost.VariantStorage* variant, boost.detail.variant.move_into* visitor)
    {
        var which = *(int*)variant;
        var logicalWhich = which < 0 ? -1 - which : which;
        var storage = (void*)((nint)variant + 8);
        DispatchMoveInto(which, logicalWhich, visitor, storage, default(boost.mpl.VariantNoArg), default(boost.VariantStorage.has_fallback_type_), 0, 0);
    }

    /// <summary>
    /// Same which decoding as VisitMoveInto, dispatching to the storage-swap visitor.
    /// </summary>
    internal static unsafe void VisitMoveStorage(boost.VariantStorage* variant, boost.detail.variant.move_storage* visitor)
    {
        var which = *(int*)variant;
        var logicalWhich = which < 0 ? -1 - which : which;
        var storage = (void*)((nint)variant + 8);
        DispatchMoveStorage(which, logicalWhich, visitor, storage, default(boost.mpl.VariantNoArg), default(boost.VariantStorage.has_fallback_type_), 0, 0);
    }

    /// <summary>
    /// Same which decoding, dispatching to the move-assign visitor built by
    /// InitVariantMoveAssigner.
    /// </summary>
    internal static unsafe void VisitMoveAssigner(boost.VariantStorage* variant, boost.VariantStorage.move_assigner* visitor)
    {
        var which = *(int*)variant;
        var logicalWhich = which < 0 ? -1 - which : which;
        var storage = (void*)((nint)variant + 8);
        DispatchMoveAssigner(which, logicalWhich, visitor, storage, default(boost.mpl.VariantNoArg), default(boost.VariantStorage.has_fallback_type_), 0, 0);
    }

    internal static unsafe std.KeyValue* CastToKeyValueAlt(std.NodeValue* _Val) => (std.KeyValue*)_Val;

    /// <summary>
    /// Copies the bool byte into dest when dest is non-null, and returns 3 for the caller to record
    /// as the which index.
    /// </summary>
    internal static unsafe int AssignBoolVariant(void* dest, bool* operand)
    {
        if (dest != null)
        {
            *(byte*)dest = *(byte*)operand;
        }
        return 3;
    }

    internal static unsafe long* GetLongPointer(std.LongPointerIterator* iterator) => (long*)(*(int*)iterator);

    /// <summary>
    /// Strict ordering for the tree: true only when CompareKeys returns a negative value, so two
    /// equal keys compare false in both directions.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsKeyLess(std.TreeMap* tree, std.KeyValue* _Left, std.KeyValue* _Right)
    {
        return CompareKeys(_Left, _Right) < 0;
    }

    internal static unsafe std._Really_trivial_ptr_iterator_tag* ReturnIteratorTag(std._Really_trivial_ptr_iterator_tag* tag, long** first, long** last) => tag;

    /// <summary>
    /// Same memmove copy as MoveRangeForward; the two tag parameters only select the overload.
    /// </summary>
    internal static unsafe long* MoveLongRangeFourth(long* _First, long* _Last, long* _Dest, std.LongAllocator* allocator, std._Really_trivial_ptr_iterator_tag iteratorTag, std.MoveRangeTag moveTag)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe std.KeyValueArgs* AssignKeyValueRef(std.KeyValueArgs* args, std.KeyValue* _This_arg)
    {
        *(int*)args = (int)_This_arg;
        return args;
    }

    internal static unsafe std.KeyValueArgs* ForwardKeyValueArgs(std.KeyValueArgs* _Arg) => _Arg;

    internal static unsafe std.NodeValueSlot* ForwardNodeValueSlot(std.NodeValueSlot* _Arg) => _Arg;
    internal static unsafe std.NodeValueSlot* ForwardNodeValueSlotAlt(std.NodeValueSlot* _Arg) => _Arg;

    internal static unsafe std._Really_trivial_ptr_iterator_tag* ReturnIteratorTagAlt(std._Really_trivial_ptr_iterator_tag* tag, long** first, long** last) => tag;

    internal static unsafe long* MoveLongRangeFifth(long* _First, long* _Last, long* _Dest, std.LongAllocator* allocator, std._Really_trivial_ptr_iterator_tag iteratorTag, std.MoveRangeTag moveTag)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe void FreeNodeValueAlt(std.NodeAllocatorRef* _Al, boost.NodePointer* _Ptr)
    {
        var counter = (uint)*(int*)((nint)_Ptr + 4);
        if (counter != 0u)
        {
            ReleaseSharedCount(counter);
        }
    }

    /// <summary>
    /// Form of VisitMoveInto for callers that already hold both indexes and the payload address.
    /// </summary>
    internal static unsafe void VisitMoveIntoStorage(int internal_which, int logical_which, boost.detail.variant.move_into* visitor, void* storage)
    {
        DispatchMoveInto(internal_which, logical_which, visitor, storage, default(boost.mpl.VariantNoArg), default(boost.VariantStorage.has_fallback_type_), 0, 0);
    }

    internal static unsafe void VisitMoveStorageStorage(int internal_which, int logical_which, boost.detail.variant.move_storage* visitor, void* storage)
    {
        DispatchMoveStorage(internal_which, logical_which, visitor, storage, default(boost.mpl.VariantNoArg), default(boost.VariantStorage.has_fallback_type_), 0, 0);
    }

    internal static unsafe void VisitMoveAssignerStorage(int internal_which, int logical_which, boost.VariantStorage.move_assigner* visitor, void* storage)
    {
        DispatchMoveAssigner(internal_which, logical_which, visitor, storage, default(boost.mpl.VariantNoArg), default(boost.VariantStorage.has_fallback_type_), 0, 0);
    }

    /// <summary>
    /// Releases whatever node the handle holds through ReleaseNodeHolder, then returns the handle.
    /// </summary>
    internal static unsafe std.NodeHandle* ClearNodeHandle(std.NodeHandle* handle)
    {
        ReleaseNodeHolder((std.NodeHolder*)handle);
        return handle;
    }

    /// <summary>
    /// Clears the stored node address without releasing it, unlike ClearNodeHandle.
    /// </summary>
    internal static unsafe std.NodeHandle* ResetNodeHandle(std.NodeHandle* handle)
    {
        *(int*)handle = 0;
        return handle;
    }

    /// <summary>
    /// Destroys the node's value at +16 first, because it lives inside the block being freed, then
    /// frees the node as one 72-byte element.
    /// </summary>
    internal static unsafe void FreeTreeNode(std.TreeMap* tree, std.TreeNode* _Newnode)
    {
        DestroyNodeValue((std.NodeValue*)((nint)_Newnode + 16), 0u);
        DeallocateElements(_Newnode, 1u, 72u);
    }

    internal static unsafe std.NodeHolder* ResetNodeCount(std.NodeHolder* holder)
    {
        *(int*)holder = 0;
        return holder;
    }

    internal static unsafe long* MoveLongRangeSixth(long* _First, long* _Last, long* _Dest)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe std.KeyValuePointerArgs* AssignKeyValuePtr(std.KeyValuePointerArgs* args, std.KeyValue* _Arg)
    {
        *(int*)args = (int)_Arg;
        return args;
    }

    /// <summary>
    /// Casts the tree-node allocator to the value allocator and forwards to ConstructNodeValue.
    /// </summary>
    internal static unsafe void EmplaceNodeValue(std.TreeNodeAllocator* allocator, std.NodeValue* _Ptr, std.piecewise_construct_t* construct, std.KeyValueArgs* keyArgs, std.EmptyArgs* valueArgs) => ConstructNodeValue((std.NodeValueAllocator*)allocator, _Ptr, construct, keyArgs, valueArgs);

    internal static unsafe long* MoveLongRangeSeventh(long* _First, long* _Last, long* _Dest)
    {
        var byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, byteCount);
        return (long*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe void FreeNodeValueThird(std.NodeAllocatorRef* allocator, boost.NodePointer* _Ptr)
    {
        var counter = (uint)*(int*)((nint)_Ptr + 4);
        if (counter != 0u)
        {
            ReleaseSharedCount(counter);
        }
    }

    /// <summary>
    /// Same release as ClearNodeHandle, applied to a value slot.
    /// </summary>
    internal static unsafe std.NodeValueSlot* ClearNodeValueSlot(std.NodeValueSlot* slot)
    {
        ReleaseNodeHolder((std.NodeHolder*)slot);
        return slot;
    }

    /// <summary>
    /// Fixed node limit. The max-size helpers below return the same constant.
    /// </summary>
    internal static unsafe uint GetTreeMaxSize(std.TreeMap* tree) => 59652323u;

    internal static unsafe uint GetMaxNodeCount(std.TreeNodeAllocator* allocator, std._Nil nil) => 59652323u;

    internal static unsafe uint GetMaxAllocatorSizeAlt(std.NodeValueAllocator* _Al) => 59652323u;

    internal static unsafe uint GetMaxAllocatorSizeThird(std.NodeValueAllocator* allocator) => 59652323u;

    internal static unsafe void EmplaceNodeValueAlt(std.NodeValueAllocator* _Al, std.NodeValue* _Ptr, std.piecewise_construct_t* construct, std.KeyValueArgs* keyArgs, std.EmptyArgs* valueArgs)
    {
        ConstructNodeValue(_Al, _Ptr, construct, keyArgs, valueArgs);
    }

    /// <summary>
    /// Returns _Node and ignores value.
    /// </summary>
    internal static unsafe std.TreeNode* ReturnTreeNode(std.TreeMap* tree, std.TreeNode* _Node, std.NodeValue* value) => _Node;

    /// <summary>
    /// Passes the payload to MoveIntoIntHolder with the flag 1. internal_which, t and the trailing
    /// parameters are not read.
    /// </summary>
    internal static unsafe void MoveIntoIntVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, boost.VariantIntHolder* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        MoveIntoIntHolder(visitor, (boost.VariantIntHolder*)storage, 1);
    }

    internal static unsafe void MoveIntoStringVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, boost.VariantStringHolder* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        MoveIntoStringHolder(visitor, (boost.VariantStringHolder*)storage, 1);
    }

    /// <summary>
    /// The visitor's first word is the destination address. The bool byte is copied there unless
    /// that address is null.
    /// </summary>
    internal static unsafe void MoveIntoBoolVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, bool* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var target = (bool*)(*(int*)visitor);
        if (target != null)
        {
            *(byte*)target = *(byte*)storage;
        }
    }

    /// <summary>
    /// Same pattern for an 8-byte long payload.
    /// </summary>
    internal static unsafe void MoveIntoLongVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, long* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var target = (long*)(*(int*)visitor);
        if (target != null)
        {
            *target = *(long*)storage;
        }
    }

    internal static unsafe void MoveIntoDoubleVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, double* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var target = (double*)(*(int*)visitor);
        if (target != null)
        {
            *target = *(double*)storage;
        }
    }

    /// <summary>
    /// A null payload carries no data, so there is nothing to move.
    /// </summary>
    internal static unsafe void MoveIntoNullVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, json_spirit.Null* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
    }

    /// <summary>
    /// Copies the 8 bytes as a long, which leaves the ulong's bit pattern unchanged.
    /// </summary>
    internal static unsafe void MoveIntoULongVariant(int internal_which, boost.detail.variant.move_into* visitor, void* storage, ulong* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var target = (ulong*)(*(int*)visitor);
        if (target != null)
        {
            *(long*)target = *(long*)storage;
        }
    }

    /// <summary>
    /// Exchanges the single pointer word in the visitor's holder with the payload word, so each
    /// side ends up with the other's pointer and nothing is copied deeply. For example, holder 0xA0
    /// and payload 0xB0 become 0xB0 and 0xA0.
    /// </summary>
    internal static unsafe void SwapIntVariant(int internal_which, boost.detail.variant.move_storage* visitor, void* storage, boost.VariantIntHolder* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var holder = (boost.VariantIntHolder*)(*(int*)visitor);
        var held = (std.TreeInsertHelper*)(*(int*)holder);
        *(int*)holder = *(int*)storage;
        *(int*)storage = (int)held;
    }

    /// <summary>
    /// Same one-word swap, for a string holder.
    /// </summary>
    internal static unsafe void SwapStringVariant(int internal_which, boost.detail.variant.move_storage* visitor, void* storage, boost.VariantStringHolder* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var holder = (boost.VariantStringHolder*)(*(int*)visitor);
        var held = (std.HeldArray*)(*(int*)holder);
        *(int*)holder = *(int*)storage;
        *(int*)storage = (int)held;
    }

    /// <summary>
    /// Hands the payload and the visitor's target to SwapKeyValues, which exchanges their contents.
    /// </summary>
    internal static unsafe void SwapKeyValueVariant(int internal_which, boost.detail.variant.move_storage* visitor, void* storage, std.KeyValue* t, boost.VariantStorage.has_fallback_type_ fallback, int unused)
    {
        var other = (std.KeyValue*)(*(int*)visitor);
        SwapKeyValues((std.KeyValue*)storage, other);
    }
}
