using System;

namespace MiveLia.Modules.PropertiesTool.Api
{
    //Attribute class to tag a property can be locked!
    [AttributeUsage(AttributeTargets.Property)]
    public class LockablePropertyAttribute : Attribute
    {
        /// <summary>
        /// Name of the property that this property's lock is tied to, as given at the tag site.
        /// </summary>
        public string LockedPropertyName { get; }
        public LockablePropertyAttribute(string lockedPropertyName)
        {
            LockedPropertyName = lockedPropertyName;
        }
    }
}
