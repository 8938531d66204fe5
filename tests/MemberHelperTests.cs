/*
 * Checks GetMemberTypeAndFullNameAsString on each kind of reflected member. The text is the member
 * kind, then the declaring type's full name and the member name.
 */
using System;
using System.Text;
using de.BrileTia.Core.Diagnostics;
using Xunit;

namespace de.BrileTia.Tests
{
    public class MemberHelperTests
    {
        [Fact]
        public void FormatsEachKindOfMember()
        {
            Type type = typeof(StringBuilder);
            Assert.Equal("Type System.Text.StringBuilder", type.GetMemberTypeAndFullNameAsString());
            Assert.Equal("Property System.Text.StringBuilder.Length", type.GetProperty("Length").GetMemberTypeAndFullNameAsString());
            Assert.Equal("Field System.String.Empty", typeof(string).GetField("Empty").GetMemberTypeAndFullNameAsString());
            // Methods list their parameters by full type name, separated by ", ".
            Assert.Equal("Method System.Text.StringBuilder.Insert(System.Int32, System.String, System.Int32)",
                type.GetMethod("Insert", new[] { typeof(int), typeof(string), typeof(int) }).GetMemberTypeAndFullNameAsString());
            // A method without parameters ends in "()".
            Assert.Equal("Method System.Text.StringBuilder.Clear()", type.GetMethod("Clear").GetMemberTypeAndFullNameAsString());
            Assert.Equal("Event System.AppDomain.ProcessExit", typeof(AppDomain).GetEvent("ProcessExit").GetMemberTypeAndFullNameAsString());
            // Constructors give a text ending in "ConstructorInfo .ctor", with no declaring type
            // and no parameters, so only that ending is checked.
            Assert.EndsWith("ConstructorInfo .ctor", type.GetConstructor(Type.EmptyTypes).GetMemberTypeAndFullNameAsString());
        }
    }
}
