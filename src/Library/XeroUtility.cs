/*
 * Reads values from objects by a dotted property path. GetPropertyValue splits off the first
 * segment and finds a matching public property declared on the object's own type through
 * FindMembers. It then optionally indexes into a list and recurses on the rest of the path. Errors
 * are logged and give null, or an empty string from GetObjectPropertyValueString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Xero.Library
{
  internal static class XeroUtility
  {
    /// <summary>
    /// Collects the fields, methods and properties selected by member_type, in that order. It keeps
    /// a member whose DataMember name equals filter_criteria, or else one whose own name does; both
    /// comparisons ignore case.
    /// </summary>
    internal static MemberInfo[] FindMembers(Type type, MemberTypes member_type, BindingFlags binding_attr, MemberFilter filter, object filter_criteria)
    {
      var matches = new List<MemberInfo>();
      var all_members = new List<MemberInfo>();

      if (member_type.HasFlag(MemberTypes.Field))
        all_members.AddRange(type.GetFields(binding_attr));

      if (member_type.HasFlag(MemberTypes.Method))
        all_members.AddRange(type.GetMethods(binding_attr));

      if (member_type.HasFlag(MemberTypes.Property))
        all_members.AddRange(type.GetProperties(binding_attr));

      foreach (MemberInfo member in all_members)
      {
        var data_member_attributes = member.GetCustomAttributes(typeof(DataMemberAttribute), false) as DataMemberAttribute[];
        var matches_data_member = false;

        foreach (var data_member in data_member_attributes)
        {
          if (string.Equals(data_member.Name, (string)filter_criteria, StringComparison.CurrentCultureIgnoreCase))
          {
            matches.Add(member);
            matches_data_member = true;
            break;
          }
        }

        // The member's own name is checked only when no DataMember name matched, so a member is
        // never added twice.
        if(matches_data_member == false)
        {
          if (string.Equals(member.Name, (string)filter_criteria, StringComparison.CurrentCultureIgnoreCase))
            matches.Add(member);
        }       
      }

      return matches.ToArray();
    }

    internal static string GetObjectPropertyValueString(IContextBase context, object input_object, string property_name)
    {
      try
      {
        var value = GetPropertyValue(context, input_object, property_name);
        if (value != null)
        {
          return value.ToString();
        }
      }
      catch (Exception ex)
      {
        context.LogException(LogLevel.Error, ex, false);
      }

      // A null value and a failed lookup both give an empty string.
      return "";
    }

    internal static object GetPropertyValue(IContextBase context, object input_object, string property_path)
    {
      if (input_object == null)
      {
        return null;
      }

      try
      {
        // For example, "Lines[2].Amount" gives name "Lines[2]", name_part "Lines", array_index "2"
        // and a remaining path of "Amount".
        string[] property_parts = property_path.Split(PROPERTY_DELIMITER);
        var name = property_parts[0];
        var name_part = Regex.Match(name, "^[^\\[]+").Value;
        // A failed match has an empty Value, so a segment without a trailing [n] skips the
        // indexing step.
        var array_index = Regex.Match(name, @"(?<=\[)\d+(?=\]$)")?.Value;
        var path = property_path.Substring(name.Length);
        path = path.TrimStart(PROPERTY_DELIMITER);

        var target_type = input_object.GetType();
        // DeclaredOnly means a property inherited from a base class is not found, and the lookup
        // returns null.
        var binding_flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
        var matches = FindMembers(target_type, MemberTypes.Property, binding_flags, Type.FilterNameIgnoreCase, name_part);
        if (matches != null && matches.Length > 0)
        {
          // Only the first match is used; a DataMember name match can come before a plain name
          // match on another property.
          var instance_value = ((PropertyInfo)matches[0]).GetValue(input_object, null);

          if(instance_value != null && !string.IsNullOrEmpty(array_index))
          {
            var index = int.Parse(array_index);
            // An index past the end of the list gives null, which ends the walk and returns null.
            instance_value = ((IEnumerable<object>)instance_value).ElementAtOrDefault(index);
          }

          if (instance_value != null && !string.IsNullOrEmpty(path))
          {
            // Each later segment is resolved against the value found so far, one level per
            // recursive call.
            instance_value = GetPropertyValue(context, instance_value, path);
          }

          return instance_value;
        }
      }
      catch (Exception ex)
      {
        // Any failure on the way, such as a bad cast or a throwing getter, is logged and results
        // in null.
        context.LogException(LogLevel.Error, ex, false);
      }

      return null;
    }

    private static readonly char[] PROPERTY_DELIMITER = new char[] { '.' };
  }
}
