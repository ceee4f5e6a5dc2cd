using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace eDoctor.Common
{
    // These members stand in Utils.3.cs in the first commit; they are kept here, unchanged, so
    // that their callers build while Utils.3.cs waits for the web-service client.
    static partial class Utils
    {
        /// <summary>
        /// Replaces only &amp;, &lt; and " with their entity forms. &amp; is replaced first so the
        /// &amp; inside "&amp;lt;" and "&amp;quot;" is not escaped a second time. Example: a&lt;"b
        /// becomes a&amp;lt;&amp;quot;b. A null strText throws.
        /// </summary>
        public static string GetEscapedCharactersString(string strText)
        {
            strText = strText.Replace("&", "&amp;");
            strText = strText.Replace("<", "&lt;");
            strText = strText.Replace("\"", "&quot;");

            return strText;
        }

        /// <summary>
        /// Returns the XmlEnum name declared on the enum member, or "" when the member has no such
        /// attribute. A value that matches no single member, such as a combined flags value, also
        /// gives "" because GetMember returns an empty array and the index throws.
        /// </summary>
        public static string GetXmlEnumAttribute(Enum value)
        {
            try
            {
                XmlEnumAttribute attr =
                    value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]
                        as XmlEnumAttribute;
                return attr.Name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the Description attribute text, or "" when it is absent. The empty result is
        /// what NavigateToManual appends to the base address.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            try
            {
                DescriptionAttribute attr =
                    value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0]
                        as DescriptionAttribute;
                return attr.Description;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Adds file lengths in bytes through every subdirectory by recursion. Any folder that
        /// cannot be listed throws out of the whole call. The result is a double, so very large
        /// totals lose exactness rather than overflow.
        /// </summary>
        public static double DirSize(DirectoryInfo d)
        {
            double size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();

            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();

            foreach (DirectoryInfo di in dis)
            {
                size += DirSize(di);
            }
            return size;
        }
    }
}
