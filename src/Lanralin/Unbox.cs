using System;

namespace Lanralin
{
    /// <summary>
    /// Reads a boxed value (e.g. a database field) as T.
    /// </summary>
    public static class Unbox
    {
        /// <summary>value as T; default(T) when null, DBNull or not convertible.</summary>
        public static T To<T>(object value)
        {
            return To(value, default(T));
        }

        /// <summary>value as T; defaultValue when null, DBNull or not convertible.</summary>
        public static T To<T>(object value, T defaultValue)
        {
            if (value == null || value is DBNull) return defaultValue;
            if (value is T) return (T)value;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }
    }
}
