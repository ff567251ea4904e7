using System.Collections.Generic;

namespace Lanralin.Collections
{
    /// <summary>
    /// A dictionary keyed by string.
    /// </summary>
    public class DSi<T> : Dictionary<string, T>
    {
    }
}
