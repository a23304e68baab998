using System;

namespace Csla
{
    /// <summary>
    /// Base class for editable business objects that start out as child objects.
    /// </summary>
    [Serializable]
    public abstract class ExtendedBusinessBase<T> : BusinessBase<T>
        where T : ExtendedBusinessBase<T>
    {
        /// <summary>
        /// Every instance, including ones created by the data portal, begins as a child object.
        /// </summary>
        public ExtendedBusinessBase()
            : base()
        {
            MarkAsChild();
        }
        /// <summary>
        /// Marks an object as a child object.
        /// </summary>
        public void MarkAsChildObject()
        {
            // Exposes the protected MarkAsChild so code outside the class hierarchy can set child
            // status.
            MarkAsChild();
        }

        /// <summary>
        /// Marks an object as a persistant (old) object.
        /// </summary>
        public void MarkAsOldObject()
        {
            // Marking old means a later save updates rather than inserts.
            MarkOld();
        }
    }
}
