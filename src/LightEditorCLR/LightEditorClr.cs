/*
 * Plain managed records that callers fill and hand to AddPointLight, AddSpotLight and AddDecal,
 * which copy each field into a native struct at a fixed byte offset. The constructors size the
 * arrays to what those methods read: pos and direction hold 3 floats, col holds 4 and angles holds
 * 2. DecalTypeStruct only holds a list of names. The Dispose pattern is present on every class,
 * but no class owns anything unmanaged, so disposing frees nothing.
 */
using System;
using System.Collections.Generic;

namespace LightEditorCLR
{

    /// <summary>
    /// AddPointLight reads pos[0..2] and col[0..3], so replacing either array with a shorter one
    /// makes that call throw IndexOutOfRangeException while it holds the editor's busy flag.
    /// </summary>
    public class PointLightStruct : IDisposable
    {
        public float falloff;
        public float[] pos;
        public float[] col;

        public PointLightStruct() { pos = new float[3]; col = new float[4]; }
        #region IDisposable Members

        /// <summary>
        /// Nothing is released here because every field is a managed array or number, and
        /// SuppressFinalize has no effect since no finalizer is declared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose any managed objects
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// AddSpotLight writes angles to offset 4 of the native light and direction into the third row
    /// of its matrix.
    /// </summary>
    public class SpotLightStruct : IDisposable
    {
        public float falloff;
        public float[] pos;
        public float[] col;
        public float[] direction;
        public float[] angles;

        /// <summary>
        /// angles has two entries because AddSpotLight packs them into one Vector2.
        /// </summary>
        public SpotLightStruct() { pos = new float[3]; col = new float[4]; direction = new float[3]; angles = new float[2]; }
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose any managed objects
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// AddDecal copies size, pos, col, direction and depth by offset and marshals decalID to a
    /// native ANSI copy.
    /// </summary>
    public class DecalStruct : IDisposable
    {
        public float size;
        public float[] pos;
        public float[] col;
        public float[] direction;
        public string decalID;
        public float depth;
        public DecalStruct() { pos = new float[3]; col = new float[4]; direction = new float[3]; }
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose any managed objects
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    public class DecalTypeStruct : IDisposable
    {
        public List<string> decalTypes;
        
        /// <summary>
        /// The list starts empty, so a new DecalTypeStruct holds no names.
        /// </summary>
        public DecalTypeStruct() { decalTypes = new List<string>(); }
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose any managed objects
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
