/*
 * Describes a named group of message sources of one message type, holding sub-groups and sources
 * in collections that are created empty with the group. Their internal setters ignore null, so
 * SubGroups and Sources never return null.
 */
using System;
using System.Reflection.Emit;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    [SaveAsElement]
    public class AceMessagesSourcesGroup : MziObject
    {
        /// <summary>
        /// MessageType is fixed here because its setter is private. Name stays publicly settable.
        /// </summary>
        public AceMessagesSourcesGroup(String name, LanralinMessageType mt)
        {
            this.Name = name;
            this.MessageType = mt;
        }
        
        [Saveable]
        public string Name { get; set; }

        private AceMessagesSourcesGroupsCollection m_SubGroups = new AceMessagesSourcesGroupsCollection();
        [Saveable]
        public AceMessagesSourcesGroupsCollection SubGroups
        {
            get
            {
                return m_SubGroups;
            }
            // Null is ignored. Assigning replaces the collection object, so CollectionChanged
            // handlers attached to the old collection stay on the old one.
            internal set
            {
                if (value == null)
                {
                    return;
                }
                m_SubGroups = value;
            }
        }

        private AceMessagesSourcesCollection m_Sources = new AceMessagesSourcesCollection();
        [Saveable]
        public AceMessagesSourcesCollection Sources
        {
            get
            {
                return m_Sources;
            }
            // Null is ignored. Replacing the collection leaves handlers attached to the previous
            // Sources object, which no longer belongs to this group.
            internal set
            {
                if (value == null)
                {
                    return;
                }
                m_Sources = value;
            }
        }

        /// <summary>
        /// Not marked [Saveable], unlike Name, SubGroups and Sources.
        /// </summary>
        public LanralinMessageType MessageType
        {
            get;
            private set;
        }
    }
}
