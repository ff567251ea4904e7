using System;

namespace Lanralin
{
    /// <summary>
    /// An error of the program's own logic.
    /// </summary>
    [Serializable]
    public class AceException : Exception
    {
        public AceException(string message)
            : base(message)
        {
        }

        public AceException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }

    /// <summary>
    /// Short form of AceException for <c>throw (E)"message"</c>.
    /// </summary>
    [Serializable]
    public class E : AceException
    {
        public E(string message)
            : base(message)
        {
        }

        public static explicit operator E(string message)
        {
            return new E(message);
        }
    }
}
