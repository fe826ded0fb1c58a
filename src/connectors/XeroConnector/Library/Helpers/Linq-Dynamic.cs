#region Imports

using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace System.Linq.Dynamic
{
    public delegate MemberInfo[] FindMembersDelegate(Type type, MemberTypes memberType, BindingFlags bindingAttr, MemberFilter filter, object filterCriteria);
}
