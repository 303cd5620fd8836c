/*
 * Frees native strings made for a call once that call is over: marshal_context collects marshalers
 * in _clean_up_list and disposes them all when it is disposed, as AddDecal does with a using
 * block. AnsiStringMarshaler copies a string's encoded bytes into a native heap block and frees it
 * through DeallocateRaw, while UnicodeStringMarshaler uses HGlobal memory and Marshal.FreeHGlobal.
 * Each marshaler writes its pointer into a caller's variable, and the pointer stays valid until
 * its marshaler is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        /// <summary>
        /// NoContextNode hides this with its own false value; static fields are not virtual, so
        /// which value is read depends on the class named in the code.
        /// </summary>
        public static bool _Needs_Context = true;

        public context_node_base()
        {
        }
    }

    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// Items are disposed in the order they were added; items that are not IDisposable are
        /// skipped.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void CleanUp()
        {
            // The list is cleared afterward, so a second Dispose disposes nothing again.
            foreach (object node in _clean_up_list)
            {
                IDisposable disposable = node as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            _clean_up_list.Clear();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class ContextNodeStub
        {
            public ContextNodeStub()
            {
            }
        }
    }

    internal class AnsiStringMarshaler : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        public unsafe AnsiStringMarshaler(sbyte** _to_object, string _from_object)
        {
            // Makes an unmanaged NUL-terminated ANSI copy on the native heap, since Dispose frees it
            // through DeallocateRaw. The pointer handed back stays valid until then.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(_from_object);
            // One extra byte holds the terminator, which the zeroed block already supplies: "abc"
            // takes 4 bytes, the last one 0. A null string makes GetBytes throw before anything is
            // allocated.
            _ptr = (sbyte*)Module1.AllocateHeapBlock((uint)bytes.Length + 1);
            Marshal.Copy(bytes, 0, (IntPtr)_ptr, bytes.Length);
            *_to_object = _ptr;
        }

        /// <summary>
        /// Frees only a non-null pointer and resets it, so a second call frees nothing.
        /// </summary>
        private unsafe void ReleasePointer()
        {
            if (_ptr != null)
            {
                Module1.DeallocateRaw(_ptr);
                _ptr = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleasePointer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
        {
            // A null string gives IntPtr.Zero, which ReleasePointer then skips.
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }

        private void ReleasePointer()
        {
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleasePointer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class NoContextNode : context_node_base
    {
        public static new bool _Needs_Context = false;

        public NoContextNode()
        {
        }
    }
}
