/*
 * Reads, writes and reports the type of a member through one MemberInfo, whether that member is a
 * property or a field. Any other kind of member throws ArgumentException. The generic and typed
 * overloads require the given type to equal the member type exactly, so base types and Nullable
 * wrappers are refused.
 */
using System;
using System.Reflection;

#nullable enable

namespace Dornenor.Utils;

public static class MemberInfoExtensions
{
    public static Type GetPropOrFieldType(this MemberInfo self)
    {
        if (self is PropertyInfo pinfo)
        {
            return pinfo.PropertyType;
        }

        if (self is FieldInfo finfo)
        {
            return finfo.FieldType;
        }

        throw new ArgumentException("MemberInfo must be one of Property or Field", nameof(self));
    }

    /// <summary>
    /// A null baseObject is passed on to reflection, which is how static members are read.
    /// </summary>
    public static object? GetPropOrFieldValue(this MemberInfo self, object? baseObject)
    {
        if (self is PropertyInfo pinfo)
        {
            return pinfo.GetValue(baseObject);
        }

        if (self is FieldInfo finfo)
        {
            return finfo.GetValue(baseObject);
        }

        throw new ArgumentException("MemberInfo must be one of Property or Field", nameof(self));
    }

    public static T? GetPropOrFieldValue<T>(this MemberInfo self, object? baseObject)
    {
        // The match is exact equality, so reading a string member as object, or an int? member as
        // int, throws.
        if (typeof(T) != self.GetPropOrFieldType())
        {
            throw new ArgumentException("T does not match member type", nameof(T));
        }

        if (self is PropertyInfo pinfo)
        {
            return (T?)pinfo.GetValue(baseObject);
        }

        if (self is FieldInfo finfo)
        {
            return (T?)finfo.GetValue(baseObject);
        }

        throw new ArgumentException("MemberInfo must be one of Property or Field", nameof(self));
    }

    /// <summary>
    /// T is the static type at the call site, so a value typed as object is checked against
    /// typeof(object) and fails for any non-object member.
    /// </summary>
    public static void SetPropOrFieldValue<T>(this MemberInfo self, object? baseObject, T? value)
    {
        self.SetPropOrFieldValue(baseObject, value, typeof(T));
    }

    public static void SetPropOrFieldValue(this MemberInfo self, object? baseObject, object? value, Type valueType)
    {
        if (valueType != self.GetPropOrFieldType())
        {
            throw new ArgumentException("Value type does not match member type", nameof(valueType));
        }

        if (self is PropertyInfo pinfo)
        {
            pinfo.SetValue(baseObject, value, null);
        }
        else if (self is FieldInfo finfo)
        {
            finfo.SetValue(baseObject, value);
        }
        else
        {
            throw new ArgumentException("MemberInfo must be one of Property or Field", nameof(self));
        }
    }
}
