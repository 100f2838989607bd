/*
 * Static helpers that read values from XML nodes and return fallbacks instead of failing on
 * missing data. The string getters return the text of an element's first child, and the attribute
 * getter returns an attribute's value. The typed getters build on the named string getter,
 * converting its text. They return a caller's default when the node, name or text is missing or
 * the text does not convert.
 */
using System;
using System.Xml;

namespace XmlTools
{
    class XmlHelper
    {
        /// <summary>
        /// The name is an XPath relative to node: for &lt;a&gt;&lt;b&gt;5&lt;/b&gt;&lt;/a&gt; with
        /// node a and name b, the result is 5. If the matched element's first child is itself an
        /// element, its Value is null and null is returned. A null node throws here.
        /// </summary>
        public static string GetElementString(XmlNode node, string name)
        {
            string strValue = string.Empty;
            XmlNode valNode = node.SelectSingleNode(name);
            if ( (valNode != null) && (valNode.HasChildNodes) )
            {
                strValue = valNode.FirstChild.Value;
            }
            return strValue;
        }

        /// <summary>
        /// Same as above but reads the node itself, and a null node gives an empty string.
        /// </summary>
        public static string GetElementString(XmlNode node)
        {
            string strValue = string.Empty;
            if (node != null)
            {
                if (node.HasChildNodes)
                {
                    strValue = node.FirstChild.Value;
                }
            }
            return strValue;
        }

        public static string GetAttribute(XmlNode node, string name)
        {
            if (string.IsNullOrEmpty(name) || node == null)
            {
                return string.Empty;
            }
            // Attributes is null for nodes that are not elements, and the name indexer returns
            // null for a missing attribute. Both cases give an empty string.
            if ((node.Attributes != null) && (node.Attributes.Count > 0))
            {
                XmlAttribute attr = node.Attributes[name];
                if (attr != null)
                {
                    return attr.Value;
                }
            }
            return string.Empty;
        }

        public static float GetElementStringSingle(XmlNode node, string name, float defaultValue)
        {
            if (string.IsNullOrEmpty(name) || node == null)
            {
                return defaultValue;
            }
            string strValue = XmlHelper.GetElementString(node, name);
            if (!string.IsNullOrEmpty(strValue))
            {
                float value = defaultValue;
                try
                {
                    // Convert uses the current culture, so text like 1.5 may parse differently or
                    // fail under a culture with a comma decimal separator. Unparseable or
                    // out-of-range text leaves the default.
                    value = Convert.ToSingle(strValue);
                }
                catch (FormatException) { }
                catch (OverflowException) { }
                return value;
            }
            return defaultValue;
        }

        public static double GetElementStringDouble(XmlNode node, string name, double defaultValue)
        {
            if (string.IsNullOrEmpty(name) || node == null)
            {
                return defaultValue;
            }
            string strValue = XmlHelper.GetElementString(node, name);
            if (!string.IsNullOrEmpty(strValue))
            {
                double value = defaultValue;
                try
                {
                    value = Convert.ToDouble(strValue);
                }
                catch (FormatException) { }
                catch (OverflowException) { }
                return value;
            }
            return defaultValue;
        }

        public static int GetElementStringInt32(XmlNode node, string name, int defaultValue)
        {
            if (String.IsNullOrEmpty(name) || node == null)
            {
                return defaultValue;
            }
            string strValue = XmlHelper.GetElementString(node, name);
            if (!string.IsNullOrEmpty(strValue))
            {
                int value = defaultValue;
                try
                {
                    // Text such as 3000000000 overflows Int32 and 2.5 is a format error. Both fall
                    // back to defaultValue.
                    value = Convert.ToInt32(strValue);
                }
                catch (FormatException) { }
                catch (OverflowException) { }
                return value;
            }
            return defaultValue;
        }

        public static bool GetElementStringBool(XmlNode node, string name, bool defaultValue)
        {
            if (string.IsNullOrEmpty(name) || node == null)
            {
                return defaultValue;
            }
            string strValue = XmlHelper.GetElementString(node, name);
            if (!string.IsNullOrEmpty(strValue))
            {
                bool value = defaultValue;
                // TryParse accepts only true or false, ignoring case and surrounding spaces, so 1
                // or yes gives defaultValue.
                if (bool.TryParse(strValue, out value))
                {
                    return value;
                }
                return defaultValue;
            }
            return defaultValue;
        }

        public static uint GetElementStringUInt32(XmlNode node, string name, uint defaultValue)
        {
            if (string.IsNullOrEmpty(name) || node == null)
            {
                return defaultValue;
            }
            string strValue = XmlHelper.GetElementString(node, name);
            if (!string.IsNullOrEmpty(strValue))
            {
                uint value = defaultValue;
                try
                {
                    // Negative text such as -1 throws OverflowException and returns defaultValue.
                    value = Convert.ToUInt32(strValue);
                }
                catch (FormatException) { }
                catch (OverflowException) { }
                return value;
            }
            return defaultValue;
        }

        public static T GetElementStringValue<T>(XmlNode node, string name, T defaultValue)
        {
            if (string.IsNullOrEmpty(name) || node == null)
            {
                return defaultValue;
            }
            string strValue = XmlHelper.GetElementString(node, name);
            if (!string.IsNullOrEmpty(strValue))
            {
                T value = defaultValue;
                try
                {
                    // Only format and overflow errors are caught. If Convert.ChangeType cannot
                    // target T, such as a type without IConvertible, it throws
                    // InvalidCastException to the caller.
                    value = (T)Convert.ChangeType(strValue, typeof(T));
                }
                catch (FormatException) { }
                catch (OverflowException) { }
                return value;
            }
            return defaultValue;
        }
    }
}
