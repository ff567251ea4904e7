using System.Collections.Generic;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Keeps the open field choosers, so that a change to the user's fields (storage or formula
    /// files) made in one of them refreshes all of them.
    /// </summary>
    public class FieldChooserHelper
    {
        static readonly FieldChooserHelper s_Instance = new FieldChooserHelper();

        readonly List<IFieldChooserListener> m_Listeners = new List<IFieldChooserListener>();

        public static FieldChooserHelper Instance
        {
            get { return s_Instance; }
        }

        public void RegisterUser(IFieldChooserListener listener)
        {
            lock (m_Listeners)
            {
                if (listener != null && !m_Listeners.Contains(listener))
                    m_Listeners.Add(listener);
            }
        }

        public void UnRegisterUser(IFieldChooserListener listener)
        {
            lock (m_Listeners)
                m_Listeners.Remove(listener);
        }

        /// <summary>
        /// Tells every registered chooser to refresh; totalRefresh asks for a full reload.
        /// </summary>
        public void RefreshListeners(bool totalRefresh)
        {
            // A copy, so a chooser may register or unregister while being refreshed.
            IFieldChooserListener[] listeners;
            lock (m_Listeners)
                listeners = m_Listeners.ToArray();

            foreach (IFieldChooserListener l in listeners)
                l.Refresh(totalRefresh);
        }
    }
}
