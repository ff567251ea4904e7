/*
 * Carries the sources added to and removed from a sources collection in one notification. A null
 * list becomes an empty one, so handlers can enumerate both without checks.
 */
using System;
using System.Collections.Generic;

namespace Solvelin.Ace.UI
{
    public class SourcesCollectionChangedEventArgs : EventArgs
    {
        private List<AceMessageSource> m_AddedSources;
        private List<AceMessageSource> m_RemovedSources;

        public SourcesCollectionChangedEventArgs(List<AceMessageSource> addedSources, List<AceMessageSource> removedSources)
        {
            if (addedSources == null)
            {
                m_AddedSources = new List<AceMessageSource>();
            }
            else
            {
                // The caller's list is stored by reference, not copied, so handlers and the
                // raising collection share the same list object.
                m_AddedSources = addedSources;
            }
            if (removedSources == null)
            {
                m_RemovedSources = new List<AceMessageSource>();
            }
            else
            {
                m_RemovedSources = removedSources;
            }
        }

        /// <summary>
        /// Never null; it is empty when a change only removed sources, as in RemoveRange or
        /// ClearItems.
        /// </summary>
        public List<AceMessageSource> AddedSources
        {
            get
            {
                return m_AddedSources;
            }
        }

        public List<AceMessageSource> RemovedSources
        {
            get
            {
                return m_RemovedSources;
            }
        }
    }
}
