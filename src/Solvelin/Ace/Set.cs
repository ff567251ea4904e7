using System;
using System.Collections.Generic;

namespace Solvelin.Ace
{
    /// <summary>
    /// A set of distinct items.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
    }

    /// <summary>
    /// Two values compared as one (usable as a dictionary key).
    /// </summary>
    public class Pair<T1, T2> : IEquatable<Pair<T1, T2>>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }

        public bool Equals(Pair<T1, T2> other)
        {
            return other != null
                && EqualityComparer<T1>.Default.Equals(First, other.First)
                && EqualityComparer<T2>.Default.Equals(Second, other.Second);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Pair<T1, T2>);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T1>.Default.GetHashCode(First) * 31 + EqualityComparer<T2>.Default.GetHashCode(Second);
        }
    }

    /// <summary>
    /// A key and a value as properties, for list binding (ValueMember "Key", DisplayMember "Value").
    /// </summary>
    public class KVPair<TKey, TValue>
    {
        public KVPair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }
}
