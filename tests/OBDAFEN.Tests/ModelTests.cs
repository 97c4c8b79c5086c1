/*
 * Tests the model types on their own: Variable's parsing of a comma-separated line, its value
 * checks, byte sizes and value equality; ResponseNormalizer's treatment of PLC replies; and the
 * toolbox attribute's writing and removal of a registry key. For the registration test, Context
 * and Key keep keys and values in dictionaries instead of the registry. This lets the test see
 * what Register wrote and check that Unregister took it away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.Shell;
using OBDAFEN.KeyencePlc;
using Xunit;

namespace OBDAFEN.Tests
{
    public class ModelTests
    {
        [Fact]
        public void VariableParsesItsLineAndChecksItsValues()
        {
            // Field order: device, start address, name, type, a field that holds the encoding for
            // strings, size, and then the value.
            var v = new Variable("D,100,Temp,Int16,0,1,5");
            Assert.Equal(new object[] { "D", 100, "Temp", Variable.DataType.Int16, 1, "5" },
                new object[] { v.Device, v.StartAddr, v.Name, v.Type, v.Size, v.Value });

            // With only five fields, Name stays null and Type falls back to Bit.
            var shortLine = new Variable("D,100,Temp,Int16,0");
            Assert.Null(shortLine.Name);
            Assert.Equal(Variable.DataType.Bit, shortLine.Type);

            // A value that does not parse for Int16 sets ErrMsg, which starts with the variable's
            // name and then adds more text.
            v.Value = "abc";
            Assert.StartsWith("Temp", v.ErrMsg);
            Assert.True(v.ErrMsg.Length > "Temp".Length);

            // Eight bits fit in 1 byte, three Int16 take 3×2 = 6 and two Doubles take 2×8 = 16. A
            // String's size is measured for the given text: "ABC" gives 5 although 10 is declared.
            Assert.Equal(1, new Variable("D,0,b,Bit,0,8").SizeInBytes());
            Assert.Equal(6, new Variable("D,0,i,Int16,0,3").SizeInBytes());
            Assert.Equal(16, new Variable("D,0,d,Double,0,2").SizeInBytes());
            Assert.Equal(5, new Variable("D,0,s,String,ASCII,10").SizeInBytes("ABC"));

            // Equality ignores address and name: D1 "a" and D2 "b" holding 7 are equal, while 7
            // and 8 are not.
            Assert.True(new Variable("D,1,a,Int16,0,1,7").Equals(new Variable("D,2,b,Int16,0,1,7")));
            Assert.False(new Variable("D,1,a,Int16,0,1,7").Equals(new Variable("D,1,a,Int16,0,1,8")));

            // A String value is cut to its declared size, keeping 3 of the 5 characters.
            Assert.Equal("ABC", new Variable("D,0,s,String,ASCII,3,ABCDE").Value);

            // Every value of an array line is kept.
            var array = new Variable("D,0,a,Int16,0,3");
            array.Value = "1,2,3";
            Assert.True(array.Equals(new Variable("D,0,a,Int16,0,3,1,2,3")));

            // A value never set reads as "" and equals another one never set.
            Assert.Equal("", new Variable("D,0,b,Bit,0,1").Value);
            Assert.True(new Variable("D,0,b,Bit,0,1").Equals(new Variable("D,1,c,Bit,0,1")));

            // Byte values are parsed and refused like the other numbers.
            Assert.Equal("7", new Variable("D,0,n,Byte,0,1,7").Value);
            Assert.StartsWith("n", new Variable("D,0,n,Byte,0,1,300").ErrMsg);
        }

        [Fact]
        public void NormalizerKeepsErrorAndOkRepliesAndTurnsDataIntoOneMark()
        {
            var n = new ResponseNormalizer();
            // A data reply comes back as one fixed mark, and its text is kept for
            // GetSecondaryText. Error and OK replies pass through and clear that text.
            string data = n.Normalize("7 8");
            Assert.NotEqual("7 8", data);
            Assert.Equal("7 8", n.GetSecondaryText());

            Assert.Equal("E1", n.Normalize("E1"));
            Assert.Equal("", n.GetSecondaryText());
            Assert.Equal("OK", n.Normalize("OK"));

            // A lower-case "e1" and an empty reply are both treated as data, not as errors.
            Assert.Equal(data, n.Normalize("e1"));
            Assert.Equal(data, n.Normalize(""));
            Assert.Equal("", n.GetSecondaryText());
        }

        [Fact]
        public void ToolboxRegistrationWritesTheKeyThatUnregisterRemoves()
        {
            // The registration runs once for a plain control and once for WPF; the WPF case writes
            // one more value, 3 instead of 2.
            foreach (bool wpf in new[] { false, true })
            {
                var ctx = new Context();
                var attr = new ProvideToolboxControlAttribute("OBDAFEN Controls", wpf);
                attr.Register(ctx);
                // Exactly one key is created. Its default value "" holds the toolbox tab name, and
                // another value holds the code base.
                var key = Assert.Single(ctx.Keys).Value;
                Assert.Equal("OBDAFEN Controls", key[""]);
                Assert.Contains(ctx.CodeBase, key.Values);
                Assert.Equal(wpf ? 3 : 2, key.Count);
                attr.Unregister(ctx);
                Assert.Empty(ctx.Keys);
            }
            // Register refuses a null context with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new ProvideToolboxControlAttribute("OBDAFEN Controls", false).Register(null));
        }

        /// <summary>
        /// The host's part of a registration: keeps the keys in memory.
        /// </summary>
        class Context : RegistrationAttribute.RegistrationContext
        {
            /// <summary>
            /// Maps each key name to its values. CreateKey adds to it, so a second key of the same
            /// name would throw, and RemoveKey drops the name, which lets the test see that
            /// Unregister undoes Register.
            /// </summary>
            public readonly Dictionary<string, Dictionary<string, object>> Keys = new Dictionary<string, Dictionary<string, object>>();
            public override string ComponentPath { get { return ""; } }
            public override Type ComponentType { get { return typeof(vmKeyenceClient); } }
            public override string InprocServerPath { get { return ""; } }
            public override string CodeBase { get { return "file:///OBDAFEN.dll"; } }
            public override string RootFolder { get { return ""; } }
            public override RegistrationMethod RegistrationMethod { get { return RegistrationMethod.CodeBase; } }
            public override TextWriter Log { get { return TextWriter.Null; } }
            public override RegistrationAttribute.Key CreateKey(string name)
            {
                var values = new Dictionary<string, object>();
                Keys.Add(name, values);
                return new Key(values);
            }
            public override void RemoveKey(string name) { Keys.Remove(name); }
            /// <summary>
            /// Removing single values or empty keys does nothing here, so only RemoveKey can empty
            /// Keys.
            /// </summary>
            public override void RemoveValue(string keyname, string valuename) { }
            public override void RemoveKeyIfEmpty(string name) { }
            public override string EscapePath(string str) { return str; }
        }

        class Key : RegistrationAttribute.Key
        {
            readonly Dictionary<string, object> values;
            public Key(Dictionary<string, object> values) { this.values = values; }
            public override void Close() { }
            /// <summary>
            /// CreateSubkey throws, so this test passes only if the attribute writes its values on
            /// the top key alone.
            /// </summary>
            public override RegistrationAttribute.Key CreateSubkey(string name) { throw new NotSupportedException(); }
            public override void SetValue(string valueName, object value) { values[valueName] = value; }
        }
    }
}
