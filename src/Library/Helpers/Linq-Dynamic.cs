/*
 * Applies a Dynamic LINQ Where predicate after correcting the case of the member names it uses.
 * Where scans the predicate with MEMBER_PATH, leaves quoted literals as they are, and passes each
 * dotted path to ResolveMemberPath. That method looks up each segment through find_members,
 * starting from T and moving to each found member's type. The rewritten text then goes to
 * Core.DynamicQueryableExtensions.Where.
 */
#region Imports

using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

#endregion

namespace System.Linq.Dynamic
{
    public delegate MemberInfo[] FindMembersDelegate(Type type, MemberTypes memberType, BindingFlags bindingAttr, MemberFilter filter, object filterCriteria);

    public static class DynamicQueryable
    {
        // a quoted literal, or a member path that does not follow a '.' (a method result)
        private static readonly Regex MEMBER_PATH = new Regex(@"""(?:[^""\\]|\\.)*""|'(?:[^'\\]|\\.)*'|(?<![\w.])[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)*");

        /// <summary>
        /// Filters the items with a Dynamic LINQ predicate whose member names are looked up through find_members
        /// </summary>
        public static IQueryable<T> Where<T>(this IQueryable<T> source, FindMembersDelegate find_members, string predicate)
        {
            // For example, "taxnumber.Replace(...)" becomes "TaxNumber.Replace(...)": TaxNumber is
            // found on T, and the walk stops at Replace because it is not a property or field of
            // string.
            var member_predicate = MEMBER_PATH.Replace(predicate, match => ResolveMemberPath(typeof(T), find_members, match.Value));
            return Core.DynamicQueryableExtensions.Where(source, member_predicate);
        }

        private static string ResolveMemberPath(Type type, FindMembersDelegate find_members, string member_path)
        {
            if (member_path.StartsWith("\"") || member_path.StartsWith("'"))
                return member_path;

            var names = member_path.Split('.');
            for (var i = 0; i < names.Length; i++)
            {
                var members = find_members(type, MemberTypes.Property | MemberTypes.Field, BindingFlags.Instance | BindingFlags.Public, Type.FilterNameIgnoreCase, names[i]);
                // Words with no matching member, such as "and" or "NULL", are kept as written, and
                // so are the segments after them.
                if (members.Length == 0)
                    break;

                names[i] = members[0].Name;
                type = (members[0] as PropertyInfo)?.PropertyType ?? ((FieldInfo)members[0]).FieldType;
            }

            return string.Join(".", names);
        }
    }
}
