// Stand-in for Fasterflect (not served): the reflection extension methods the product calls,
// done with plain System.Reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fasterflect
{
    /// <summary>Binding flags as Fasterflect names them.</summary>
    public struct Flags
    {
        readonly BindingFlags value;

        Flags(BindingFlags value)
        {
            this.value = value;
        }

        public static readonly Flags InstancePublic = new Flags(BindingFlags.Instance | BindingFlags.Public);
        public static readonly Flags AllMembers = new Flags(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        public static implicit operator BindingFlags(Flags flags) => flags.value;
    }

    public static class ReflectionExtensions
    {
        /// <summary>The attributes of the given types (all attributes when none is given), inherited ones included.</summary>
        public static IList<Attribute> Attributes(this MemberInfo member, params Type[] attributeTypes)
        {
            return member.GetCustomAttributes(true).Cast<Attribute>()
                .Where(a => attributeTypes == null || attributeTypes.Length == 0 || attributeTypes.Any(t => t.IsInstanceOfType(a)))
                .ToList();
        }

        /// <summary>The first attribute of the type, inherited ones included, or null.</summary>
        public static T Attribute<T>(this MemberInfo member) where T : Attribute
        {
            return member.Attributes(typeof(T)).OfType<T>().FirstOrDefault();
        }

        /// <summary>The properties that carry at least one of the given attributes.</summary>
        public static IList<PropertyInfo> PropertiesWith(this Type type, Flags flags, params Type[] attributeTypes)
        {
            return type.GetProperties(flags)
                .Where(p => attributeTypes == null || attributeTypes.Length == 0 || attributeTypes.Any(t => p.IsDefined(t, true)))
                .ToList();
        }

        public static IList<PropertyInfo> Properties(this Type type)
        {
            return type.GetProperties(Flags.InstancePublic).ToList();
        }

        public static PropertyInfo Property(this Type type, string name)
        {
            return type.GetProperty(name, Flags.AllMembers);
        }

        /// <summary>
        /// Sets the named property when the object has a writable one the value fits; false
        /// otherwise.
        /// </summary>
        public static bool TrySetPropertyValue(this object obj, string name, object value)
        {
            var property = obj.GetType().GetProperty(name, Flags.AllMembers);
            if (property == null || !property.CanWrite)
                return false;
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
                return false;
            if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
                return false;
            property.SetValue(obj, value, null);
            return true;
        }

        /// <summary>The type of a field, property, event or method's return; a type gives itself.</summary>
        public static Type Type(this MemberInfo member)
        {
            switch (member)
            {
                case FieldInfo f: return f.FieldType;
                case PropertyInfo p: return p.PropertyType;
                case EventInfo e: return e.EventHandlerType;
                case MethodInfo m: return m.ReturnType;
                case Type t: return t;
                default: return null;
            }
        }
    }
}
