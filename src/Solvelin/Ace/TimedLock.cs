using System;
using System.Threading;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// A lock that gives up: <c>using (TimedLock.Lock(obj)) { ... }</c> enters obj's monitor, or
    /// throws an AceException when it stays taken for longer than the timeout; disposing exits.
    /// </summary>
    public struct TimedLock : IDisposable
    {
        static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(10);

        readonly object m_Target;

        TimedLock(object target)
        {
            m_Target = target;
        }

        public static TimedLock Lock(object target)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (!Monitor.TryEnter(target, s_Timeout))
                throw new AceException("Timeout waiting for lock on {0}", target.GetType().Name);
            return new TimedLock(target);
        }

        public void Dispose()
        {
            if (m_Target != null) Monitor.Exit(m_Target);
        }
    }
}
