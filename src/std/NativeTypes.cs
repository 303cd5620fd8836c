using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// Size 28 pins the layout to the native buffer. Assignment and release both go through the
    /// native string routines.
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
    /// This struct and the ones below only forward to Module1 and add no logic of their own.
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
            Module1.AssignWideString(target, source);
        }
    }
}

/// <summary>
/// Twelve bytes, read by Module1 as three floats by index. Destruction does nothing.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct Vector3
{
    public static unsafe void DestructVector3(Vector3* vector)
    {
        Module1.ReleaseVector3(vector);
    }
}
