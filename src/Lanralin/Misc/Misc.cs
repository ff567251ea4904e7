using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Lanralin.Misc
{
    /// <summary>
    /// Small helpers: text files, unique file names, XML copies, safe conversions, Hebrew text.
    /// </summary>
    public static class Misc
    {
        /// <summary>True when s has a letter of the Hebrew block.</summary>
        public static bool ContainsHebrew(string s)
        {
            if (s == null) return false;
            foreach (char c in s)
            {
                if (c >= '\u0590' && c <= '\u05FF') return true;
            }
            return false;
        }

        /// <summary>The whole text of a file, or null (logged) when it cannot be read.</summary>
        public static string ReadTextFile(string fileName)
        {
            try
            {
                return File.ReadAllText(fileName, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Logger.WriteException(e, "Cannot read " + fileName);
                return null;
            }
        }

        /// <summary>Writes text as the whole file (UTF-8); false (logged) on failure.</summary>
        public static bool WriteTextFile(string fileName, string text)
        {
            try
            {
                File.WriteAllText(fileName, text ?? "", Encoding.UTF8);
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteException(e, "Cannot write " + fileName);
                return false;
            }
        }

        /// <summary>A path in folder, prefix + extension or prefix_N + extension, that no file has yet.</summary>
        public static string GetUniqueFile(string folder, string prefix, string extension)
        {
            string path = Path.Combine(folder, prefix + extension);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, prefix + "_" + i + extension);
            return path;
        }

        /// <summary>A deep copy of element owned by doc.</summary>
        public static XmlElement CopyXmlElement(XmlElement element, XmlDocument doc)
        {
            return (XmlElement)doc.ImportNode(element, true);
        }

        /// <summary>
        /// value converted to T through its type converters (invariant culture), or default(T)
        /// when it is null or cannot be converted.
        /// </summary>
        public static T SafeConvert<T>(object value)
        {
            if (value is T) return (T)value;
            if (value == null) return default(T);
            try
            {
                TypeConverter to = TypeDescriptor.GetConverter(typeof(T));
                if (to.CanConvertFrom(value.GetType()))
                    return (T)to.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                TypeConverter from = TypeDescriptor.GetConverter(value);
                if (from.CanConvertTo(typeof(T)))
                    return (T)from.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(T));
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
