/*
 * Carries the groups added to and removed from a groups collection in one change notification. A
 * missing list is replaced with an empty one, so handlers can enumerate both without null checks.
 */
using System;
using System.Collections.Generic;

namespace Solvelin.Ace.UI
{
    public class GroupsCollectionChangedEventArgs : EventArgs
    {
        private List<AceMessagesSourcesGroup> m_AddedGroups;
        private List<AceMessagesSourcesGroup> m_RemovedGroups;

        public GroupsCollectionChangedEventArgs(List<AceMessagesSourcesGroup> addedGroups, List<AceMessagesSourcesGroup> removedGroups)
        {
            if (addedGroups == null)
            {
                m_AddedGroups = new List<AceMessagesSourcesGroup>();
            }
            else
            {
                // The caller's list is stored by reference, not copied, so a handler that changes
                // AddedGroups changes the list the collection passed in.
                m_AddedGroups = addedGroups;
            }
            if (removedGroups == null)
            {
                m_RemovedGroups = new List<AceMessagesSourcesGroup>();
            }
            else
            {
                m_RemovedGroups = removedGroups;
            }
        }

        /// <summary>
        /// Never null; it is empty when the change only removed groups.
        /// </summary>
        public List<AceMessagesSourcesGroup> AddedGroups
        {
            get
            {
                return m_AddedGroups;
            }
        }

        public List<AceMessagesSourcesGroup> RemovedGroups
        {
            get
            {
                return m_RemovedGroups;
            }
        }
    }
}
