/*
 * Checks that each XmlHelper reader returns the typed text of a child element or an attribute. It
 * also checks that a missing element, an empty element, an unparsable or out-of-range value, or a
 * null node gives back the caller's default.
 */
using System.Globalization;
using System.Xml;
using XmlTools;
using Xunit;

namespace ReleaseTools.Tests
{
    public class XmlHelperTests
    {
        static XmlNode Node(string xml)
        {
            // The invariant culture makes "1.5" and "2.25" parse with a dot on any machine. It is
            // set on the current thread before every parse.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void TypedValuesAreRead()
        {
            XmlNode node = Node("<T kind='k'><S>text</S><F>1.5</F><D>2.25</D><I>-3</I><U>4</U><B> true </B><G>5</G></T>");

            Assert.Equal("text", XmlHelper.GetElementString(node, "S"));
            Assert.Equal("text", XmlHelper.GetElementString(node.SelectSingleNode("S")));
            Assert.Equal("k", XmlHelper.GetAttribute(node, "kind"));
            Assert.Equal(1.5f, XmlHelper.GetElementStringSingle(node, "F", 0f));
            Assert.Equal(2.25, XmlHelper.GetElementStringDouble(node, "D", 0.0));
            Assert.Equal(-3, XmlHelper.GetElementStringInt32(node, "I", 0));
            Assert.Equal(4u, XmlHelper.GetElementStringUInt32(node, "U", 0u));
            // " true " with its surrounding spaces still reads as true.
            Assert.True(XmlHelper.GetElementStringBool(node, "B", false));
            Assert.Equal(5L, XmlHelper.GetElementStringValue(node, "G", 0L));
        }

        [Fact]
        public void MissingOrUnreadableValuesGiveTheDefault()
        {
            // 99999999999 is outside the Int32 range, -1 is not a valid UInt32, "1" is not a bool
            // word, and E is empty. Each of these falls back to its default.
            XmlNode node = Node("<T><E/><F>x</F><I>99999999999</I><U>-1</U><B>1</B></T>");

            Assert.Equal(string.Empty, XmlHelper.GetElementString(node, "Missing"));
            Assert.Equal(string.Empty, XmlHelper.GetElementString(null));
            Assert.Equal(string.Empty, XmlHelper.GetAttribute(node, "missing"));
            Assert.Equal(7f, XmlHelper.GetElementStringSingle(node, "F", 7f));
            Assert.Equal(7.0, XmlHelper.GetElementStringDouble(node, "E", 7.0));
            Assert.Equal(7, XmlHelper.GetElementStringInt32(node, "I", 7));
            Assert.Equal(7u, XmlHelper.GetElementStringUInt32(node, "U", 7u));
            Assert.False(XmlHelper.GetElementStringBool(node, "B", false));
            Assert.Equal(7L, XmlHelper.GetElementStringValue(node, "F", 7L));
            // A null node gives the default instead of throwing.
            Assert.Equal(7, XmlHelper.GetElementStringInt32(null, "I", 7));
        }
    }
}
