/*
 * Formats a reflection member as its kind followed by its qualified name, for diagnostic text. The
 * public extension returns a new string, while the internal method appends to a caller's
 * StringBuilder.
 */
using System;
using System.Reflection;
using System.Text;

namespace de.BrileTia.Core.Diagnostics
{
    public static class MemberHelper
    {
        public static string GetMemberTypeAndFullNameAsString(this MemberInfo memberInfo)
        {
            var builder = new StringBuilder();
            MemberHelper.AddMemberTypeAndFullName(memberInfo, builder);
            return builder.ToString();
        }

        internal static void AddMemberTypeAndFullName(MemberInfo memberInfo, StringBuilder sb)
        {
            // A Type gets only its own full name, with no declaring type in front.
            if (memberInfo is Type type)
            {
                sb.Append("Type ");
                sb.Append(type.FullName);
                return;
            }
            if (memberInfo is PropertyInfo property)
            {
                sb.Append("Property ");
                sb.Append(property.DeclaringType.FullName);
                sb.Append('.');
                sb.Append(property.Name);
                return;
            }
            if (memberInfo is FieldInfo field)
            {
                sb.Append("Field ");
                sb.Append(field.DeclaringType.FullName);
                sb.Append('.');
                sb.Append(field.Name);
                return;
            }
            if (memberInfo is MethodInfo method)
            {
                sb.Append("Method ");
                sb.Append(method.DeclaringType.FullName);
                sb.Append('.');
                sb.Append(method.Name);
                sb.Append('(');
                // Each parameter contributes its type's FullName. That is null for generic type
                // parameters, so the converter yields null for them.
                sb.Join(", ", method.GetParameters(), mp => mp.ParameterType.FullName);
                sb.Append(')');
                return;
            }
            if (memberInfo is EventInfo evtInfo)
            {
                sb.Append("Event ");
                sb.Append(evtInfo.DeclaringType.FullName);
                sb.Append('.');
                sb.Append(evtInfo.Name);
                return;
            }
            // Other members, such as constructors, fall through to the reflection object's runtime
            // class name followed by the member name.
            sb.Append(memberInfo.GetType().Name);
            sb.Append(' ');
            sb.Append(memberInfo.Name);
        }

    }
}
