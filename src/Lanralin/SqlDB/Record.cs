using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanralin.SqlDB
{
    /// <summary>
    /// One row of named values. Names are matched without regard to case; a missing name reads
    /// as null, or as the default given with it.
    /// </summary>
    public class Record
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get
            {
                object value;
                lock (m_Values)
                {
                    return m_Values.TryGetValue(name, out value) ? value : null;
                }
            }
            set
            {
                lock (m_Values)
                {
                    m_Values[name] = value;
                }
            }
        }

        public int this[string name, int defaultValue]
        {
            get { return Get(name, defaultValue); }
        }

        public double this[string name, double defaultValue]
        {
            get { return Get(name, defaultValue); }
        }

        public string this[string name, string defaultValue]
        {
            get { return Get(name, defaultValue); }
        }

        /// <summary>
        /// The value converted to T, or defaultValue when it is missing, null or not convertible.
        /// </summary>
        private T Get<T>(string name, T defaultValue)
        {
            object value = this[name];
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T)value;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }
    }
}
