/*
 * Keeps a group's message sources in a collection that avoids duplicates on insert, reports
 * changes, and can be rebuilt from saved XML. Single inserts ignore a source already present.
 * AddRange bypasses the per-item override to raise one event for the batch. RemoveRange goes
 * through the override, so each removal raises its own event before the batch event.
 * LoadFromElement reads an id from each child element, checks or normalizes it, and adds the
 * matching source from AceMessagesManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Serialization;
using Lanralin;


namespace Solvelin.Ace.UI
{
    [SaveAsElement]
    public class AceMessagesSourcesCollection : AceCollection<AceMessageSource>
    {
        public event SourcesCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Unlike the groups collection, this raises even when both lists are null or empty, for
        /// example when an empty collection is cleared.
        /// </summary>
        private void OnCollectionChanged(List<AceMessageSource> added, List<AceMessageSource> removed)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new SourcesCollectionChangedEventArgs(added, removed));
            }
        }

        /// <summary>
        /// Null or empty input does nothing. Each source not yet contained is appended directly
        /// through base.InsertItem, skipping the override, so subscribers get one event listing all
        /// additions. A source listed twice in the input is added once, because the second Contains
        /// check finds the first copy.
        /// </summary>
        public void AddRange(List<AceMessageSource> sources)
        {
            if (sources == null || sources.Count == 0)
            {
                return;
            }
            List<AceMessageSource> addedSources = new List<AceMessageSource>();
            foreach (AceMessageSource feed in sources)
            {
                if (!Contains(feed))
                {
                    base.InsertItem(this.Count, feed);
                    addedSources.Add(feed);
                }
            }
            if (addedSources.Count > 0)
            {
                OnCollectionChanged(addedSources, null);
            }
        }

        /// <summary>
        /// Sources not found are ignored. Each removal goes through the RemoveItem override and
        /// raises its own event, then one more event lists all removed sources; nothing is raised
        /// if none were found.
        /// </summary>
        public void RemoveRange(List<AceMessageSource> sources)
        {
            if (sources == null || sources.Count == 0)
            {
                return;
            }
            List<AceMessageSource> removedSources = new List<AceMessageSource>();
            int index;
            foreach(AceMessageSource feed in sources)
            {
                index = this.IndexOf(feed);
                if (index != -1)
                {
                    RemoveItem(index);
                    removedSources.Add(feed);
                }
            }
            if (removedSources.Count > 0)
            {
                OnCollectionChanged(null, removedSources);
            }
        }

        /// <summary>
        /// Shallow copy: the new collection holds the same source objects. No handlers are attached
        /// to it yet, so the Add calls raise no events.
        /// </summary>
        public AceMessagesSourcesCollection Copy()
        {
            AceMessagesSourcesCollection sourcesCollection = new AceMessagesSourcesCollection();
            foreach (AceMessageSource feed in this)
            {
                sourcesCollection.Add(feed);
            }
            return sourcesCollection;
        }

        /// <summary>
        /// Returns quietly for a source already contained, so Add never creates a duplicate and
        /// raises no event in that case.
        /// </summary>
        protected override void InsertItem(int index, AceMessageSource item)
        {
            if (Contains(item))
            {
                return;
            }
            List<AceMessageSource> addedSources = new List<AceMessageSource>();
            addedSources.Add(item);
            base.InsertItem(index, item);
            OnCollectionChanged(addedSources, null);
        }

        protected override void RemoveItem(int index)
        {
            AceMessageSource removedSource = this[index];
            List<AceMessageSource> removedSources = new List<AceMessageSource>();
            removedSources.Add(removedSource);
            base.RemoveItem(index);
            OnCollectionChanged(null, removedSources);
        }

        protected override void ClearItems()
        {
            // The snapshot is taken before clearing so the event lists every removed source.
            List <AceMessageSource> removedSources = new List<AceMessageSource>(this);
            base.ClearItems();
            OnCollectionChanged(null, removedSources);
        }

        protected override void SetItem(int index, AceMessageSource item)
        {
            List<AceMessageSource> addedSources = new List<AceMessageSource>();
            List<AceMessageSource> removedSources = new List<AceMessageSource>();
            // The old item is read before it is replaced. Unlike InsertItem, there is no Contains
            // check here, so a source already elsewhere in the list can end up twice.
            AceMessageSource removeSource = this[index];
            addedSources.Add(item);
            removedSources.Add(removeSource);
            base.SetItem(index, item);
            OnCollectionChanged(addedSources, removedSources);
        }

        /// <summary>
        /// Order-insensitive: the counts must match and each source here must be contained in the
        /// other collection.
        /// </summary>
        public override bool Equals(object obj)
        {
            AceMessagesSourcesCollection sourcesCollection = obj as AceMessagesSourcesCollection;
            if (sourcesCollection == null)
            {
                return false;
            }
            if (sourcesCollection.Count != this.Count)
            {
                return false;
            }
            foreach (AceMessageSource messageSource in base.Items)
            {
                if (!sourcesCollection.Contains(messageSource))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Does not call the base loader and does not clear existing items. Each element child adds
        /// the shared source object the manager returns for its id. Non-element nodes such as
        /// comments and whitespace are skipped.
        /// </summary>
        public override void LoadFromElement(System.Xml.XmlElement xmlElement)
        {
            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element) continue;
                // A SourceId attribute is used as it is, without the digit check applied to the
                // fallback below.
                XmlAttribute ida = node.Attributes["SourceId"];
				if (ida == null) 
				{
					// Falls back to an Id attribute; an element with neither attribute is skipped.
					ida = node.Attributes["Id"];
					if (ida == null) continue;
                	ida.Value += (rx)"^rss:(\\d+)" / "$1";
					// Any value starting with "news", in any case, is replaced by a fixed id.
					if (ida.Value.ToLower().StartsWith("news")) ida.Value = "5";
					// Only an all-digit value gets past this check, and anything else skips the
					// node. These assignments change the attribute inside the loaded XML document
					// itself.
					if (!System.Text.RegularExpressions.Regex.Match(ida.Value, "^\\d+$").Success) continue;
				}
				AceMessageSource source = AceMessagesManager.Instance.GetMessageSource(ida.Value);
				// A null result means the manager has no such source and the node is dropped
				// silently. Add also ignores a source that is already present.
				if (source != null) this.Add(source);
            }
        }
    }
}
