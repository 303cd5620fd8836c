/*
 * Native types that managed code only reaches through pointers: most are empty structs whose
 * memory is whatever the native side holds. The value structs copy only their first pointer slot
 * through Module1, ValueBuffer hands assignment and destruction to Module1 string calls, and
 * Vector3 fixes the 12-byte size the offset code relies on.
 */
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// Size 28 reserves the native object's bytes so default values and pointer arithmetic use the
    /// right size, even though no field is declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct ValueBuffer
    {
        public static unsafe void AssignBuffer(ValueBuffer* target, ValueBuffer* source)
        {
            Module1.AssignString(target, source);
        }

        public static unsafe void ReleaseBuffer(ValueBuffer* buffer)
        {
            Module1.DestroyString(buffer);
        }
    }

    /// <summary>
    /// Each Assign helper below copies one pointer-sized slot from source to target.
    /// </summary>
    internal struct ValueHolder
    {
        public static unsafe void AssignHolder(ValueHolder* target, ValueHolder* source)
        {
            Module1.AssignHolderValue(target, source);
        }
    }

    internal struct BoxedValue
    {
        public static unsafe void AssignBoxed(BoxedValue* target, BoxedValue* source)
        {
            Module1.AssignBoxedValue(target, source);
        }
    }

    internal struct ValueRef
    {
        public static unsafe void AssignRef(ValueRef* target, ValueRef* source)
        {
            Module1.AssignRefValue(target, source);
        }
    }

    internal struct ValueSlot
    {
        public static unsafe void AssignSlot(ValueSlot* target, ValueSlot* source)
        {
            Module1.AssignSlotValue(target, source);
        }
    }

    internal struct HandleBase
    {
        public static unsafe void AssignHandleBase(HandleBase* target, HandleBase* source)
        {
            Module1.AssignHandleValue(target, source);
        }
    }

    /// <summary>
    /// Empty structs serve only as pointer targets; their size and contents come from native
    /// memory.
    /// </summary>
    internal struct Allocator { }
    internal struct _Aux_cont { }
    internal struct _Container_base_aux { }
    internal struct _Iterator_base_aux { }
    internal struct BoxedInserter { }
    internal struct BoxedIterator { }
    internal struct RefInserter { }
    internal struct RefIterator { }
    internal struct SlotInserter { }
    internal struct SlotIterator { }
    internal struct FvValue { }
    internal struct ExValue { }
    internal struct EyValue { }
    internal struct EntityStatesArray { }
    internal struct ShadowCasterStatesArray { }
    internal struct DecalTypeArray { }

    internal struct FvList
    {
        internal struct _Node { }
    }

    internal struct ExList
    {
        internal struct _Node { }
    }

    internal struct EyList
    {
        internal struct _Node { }
    }

    internal struct OutputStream
    {
        internal struct sentry { }
    }
}

/// <summary>
/// Size 12 is three floats, the step the offset code uses: a point light's position at 4 ends at
/// 16, where its colour begins.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct Vector3
{
    /// <summary>
    /// ReleaseVector3 does nothing, so destroying a Vector3 frees nothing.
    /// </summary>
    public static unsafe void DestructVector3(Vector3* vector)
    {
        Module1.ReleaseVector3(vector);
    }
}
