/*
 * Makes message sources and collections of source groups persistable as XML elements and
 * observable. AceMessageSource copies a LanralinMessageSource's fields into a saveable subclass
 * and writes itself through SaveableHelper. When identity is to be maintained it keeps only
 * SourceId. It reads itself back through the same helper, raising Serializing before a write and
 * Loading and Loaded around a read. AceMessagesSourcesGroupsCollection routes each insert, remove,
 * clear and replace through overrides that report the affected groups in one CollectionChanged
 * event after the base change is done.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Lanralin;
using Lanralin.Rss;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
	[SaveAsElement]
	public class AceMessageSource : LanralinMessageSource, ISaveable
    {
		protected AceMessageSource() { }
		
		/// <summary>
		/// Copies type, id, caption, URL, default flag and image data from src into the base
		/// constructor; no reference to src is stored. A null src throws NullReferenceException
		/// when its first property is read.
		/// </summary>
		public AceMessageSource(LanralinMessageSource src)
            : base(src.MessageType, src.Id, src.Caption, src.Url, src.IsDefault, src.ImageData)
        {}

        /// <summary>
        /// The only property marked [Saveable] in this class; it exposes the inherited Id
        /// read-only, and IdentityOnlyPropertyCallback keeps it by this exact name.
        /// </summary>
        [Saveable]
		public int SourceId
		{
			get
			{
				return this.Id;
			}
		}
		
		public bool DoSave
		{
			get { return true; }
		}

		/// <summary>
		/// Default leaves SaveableHelper to decide what to write. MaintainIdentity installs a
		/// callback that marks every property except SourceId as handled. Explicit throws
		/// NotImplementedException before Serializing is raised, so no handler runs for it.
		/// </summary>
		public virtual XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			SaveableHelper saveableHelper = new SaveableHelper(this);

			switch (saveableOption) 
			{
				case SaveableOption.MaintainIdentity:
					saveableHelper.PropertyCallback = IdentityOnlyPropertyCallback;
					break;
				case SaveableOption.Explicit:
					throw new NotImplementedException("SaveableOption.Explicit");
			}
			// Raised after the option is applied but before the element is built, so handlers can
			// still change properties that are about to be written.
			if (m_sevent != null) m_sevent(this, EventArgs.Empty);
			return saveableHelper.GetXmlElement(doc);
		}

	    /// <summary>
	    /// A plain string comparison: renaming the SourceId property without changing this literal
	    /// would mark the id as handled too.
	    /// </summary>
	    private void IdentityOnlyPropertyCallback(SaveableHelper.SaveablePropertyInfo spi)
		{
			if(spi.PropertyName != "SourceId")
				spi.Handled = true;
		}

		/// <summary>
		/// Same as the two-argument overload with SaveableOption.Default, which takes neither
		/// special branch of the switch.
		/// </summary>
		public virtual XmlElement GetXmlElement(XmlDocument doc)
		{
			return GetXmlElement(doc, SaveableOption.Default);
		}

		/// <summary>
		/// Backing delegate for Serializing; the public event's add and remove accessors only
		/// forward to it, and GetXmlElement invokes it.
		/// </summary>
		private event EventHandler m_sevent;
		public event EventHandler Serializing
		{
			add
			{
				m_sevent += value;
			}
			remove
			{
				m_sevent -= value;
			}
		}

		/// <summary>
		/// Backing delegate for Loading, raised first in LoadFromElement before any property is
		/// read.
		/// </summary>
		private event EventHandler m_levent;
		public event EventHandler Loading
		{
			add
			{
				m_levent += value;
			}
			remove
			{
				m_levent -= value;
			}
		}

		/// <summary>
		/// Backing delegate for Loaded, raised last in LoadFromElement after the loading flag is
		/// cleared.
		/// </summary>
		private event EventHandler m_leventDone;
		public event EventHandler Loaded
		{
			add
			{
				m_leventDone += value;
			}
			remove
			{
				m_leventDone -= value;
			}
		}

        /// <summary>
        /// Set to true by LoadFromElement only while SaveableHelper reads properties, and false
        /// otherwise unless a subclass changes it; setters can check it to tell loading from other
        /// assignments.
        /// </summary>
        protected bool m_IsLoading = false;

		[System.ComponentModel.Browsable(false)]
        public virtual bool IsLoading
        {
            get { return m_IsLoading; }
        }
		
		/// <summary>
		/// Order is Loading, flag set, properties read from the element, flag cleared, then Loaded.
		/// There is no try/finally, so if LoadProperties throws, IsLoading stays true and Loaded is
		/// not raised.
		/// </summary>
		public virtual void LoadFromElement(System.Xml.XmlElement xmlElement)
		{
			if (m_levent != null) m_levent(this, EventArgs.Empty);
            SaveableHelper saveableHelper = new SaveableHelper(this);
            m_IsLoading = true;
            saveableHelper.LoadProperties(xmlElement);
			m_IsLoading = false;
			if (m_leventDone != null) m_leventDone(this, EventArgs.Empty);
		}
	}

    [SaveAsElement]
    public class AceMessagesSourcesGroupsCollection : AceCollection<AceMessagesSourcesGroup>
    {
        public event GroupsCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Raises the event only when a handler is attached and at least one list has items. The
        /// args class turns a null list into an empty one.
        /// </summary>
        private void OnCollectionChanged(List<AceMessagesSourcesGroup> added, List<AceMessagesSourcesGroup> removed)
        {
            if (CollectionChanged != null)
            {
                if ((added != null && added.Count > 0) || (removed != null && removed.Count > 0))
                {
                    CollectionChanged(this, new GroupsCollectionChangedEventArgs(added, removed));
                }
            }
        }

        /// <summary>
        /// Adds each group through Add, so InsertItem raises one CollectionChanged per group rather
        /// than one for the batch, and duplicates are not filtered.
        /// </summary>
        public void AddRange(AceMessagesSourcesGroupsCollection groupsCollection)
        {
            foreach (AceMessagesSourcesGroup group in groupsCollection)
            {
                this.Add(group);
            }
        }

        protected override void InsertItem(int index, AceMessagesSourcesGroup item)
        {
            List<AceMessagesSourcesGroup> addedGroups = new List<AceMessagesSourcesGroup>();
            addedGroups.Add(item);
            // The base insert runs before the event, so handlers already see the new group in the
            // collection.
            base.InsertItem(index, item);
            OnCollectionChanged(addedGroups, null);
        }

        protected override void RemoveItem(int index)
        {
            // The group is read before removal, because afterwards the index refers to another
            // item or is out of range.
            AceMessagesSourcesGroup removedGroup = this[index];
            List<AceMessagesSourcesGroup> removedGroups = new List<AceMessagesSourcesGroup>();
            removedGroups.Add(removedGroup);
            base.RemoveItem(index);
            OnCollectionChanged(null, removedGroups);
        }

        protected override void ClearItems()
        {
            // The snapshot is taken before clearing so the event can list every removed group.
            // Clearing an empty collection gives an empty list, and OnCollectionChanged then
            // raises nothing.
            List<AceMessagesSourcesGroup> removedGroups = new List<AceMessagesSourcesGroup>(this);
            base.ClearItems();
            OnCollectionChanged(null, removedGroups);
        }

        protected override void SetItem(int index, AceMessagesSourcesGroup item)
        {
            List<AceMessagesSourcesGroup> addedGroups = new List<AceMessagesSourcesGroup>();
            List<AceMessagesSourcesGroup> removedGroups = new List<AceMessagesSourcesGroup>();
            // The old item is read before it is replaced. The event reports one group added and
            // one removed, even when item is the same object as the old one.
            AceMessagesSourcesGroup removeGroup = this[index];
            addedGroups.Add(item);
            removedGroups.Add(removeGroup);
            base.SetItem(index, item);
            OnCollectionChanged(addedGroups, removedGroups);
        }

        /// <summary>
        /// Order-insensitive: the counts must match and each group here must be contained in the
        /// other. With duplicates, [a, a, b] equals [a, b, b], because only containment is checked.
        /// </summary>
        public override bool Equals(object obj)
        {
            AceMessagesSourcesGroupsCollection groupsCollection = obj as AceMessagesSourcesGroupsCollection;
            if (groupsCollection == null)
            {
                return false;
            }
            if (groupsCollection.Count != this.Count)
            {
                return false;
            }
            foreach (AceMessagesSourcesGroup group in base.Items)
            {
                if (!groupsCollection.Contains(group))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
