/*
 * Marks a class as having lockable properties and reads the lock group name from an instance.
 */
using System;
using System.Reflection;

namespace MiveLia.Modules.PropertiesTool.Api
{
    //Attribute class to tag a class has lockable property!
    [AttributeUsage(AttributeTargets.Class)]
    public class ShowLockablePropertyColumnAttribute : Attribute
    {
        public string LockGroupPropertyName { get; set; }

        public static string GetGroupName(object target)
        {
            var type = target.GetType();
            var attribute = type.GetCustomAttribute<ShowLockablePropertyColumnAttribute>();
            // Null results come from a missing attribute, no named group property, or no public
            // property of that name; a non-string value makes the cast throw.
            if (attribute == null) return null;
            if (attribute.LockGroupPropertyName == null) return null;
            var prop = type.GetProperty(attribute.LockGroupPropertyName);
            return (string)prop?.GetValue(target);
        }
    }
}
