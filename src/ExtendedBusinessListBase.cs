using System;
using System.Security.Principal;

namespace Csla
{
    /// <summary>
    /// This is a variation of the base class, BusinessListBase.
    /// It suports strong-typing of child objects.
    /// </summary>
    [Serializable()]
    public class ExtendedBusinessListBase<T, C> : BusinessListBase<T, C>
        where T : ExtendedBusinessListBase<T, C>
        where C : Core.IEditableBusinessObject
    {
        /// <summary>
        /// Allows child items to be edited, added and removed.
        /// </summary>
        protected override void Initialize()
        {
            // The base setup runs first so these three flags override whatever it assigns; moving
            // them above would let the base values win.
            base.Initialize();
            this.AllowEdit = true;
            this.AllowNew = true;
            this.AllowRemove = true;
        } 
    }
}
