/*
 * Holds a typed list of items plus free-text entries kept in front of them, and exposes both as
 * one list of display strings with a selected index. Display text exists only for ItemInfo, using
 * its Name, and for DateTime, using the short date. For any other T the display list, and so
 * Count, is empty.
 */
using System;
using System.Collections.Generic;
using Lanralin.Core;
using System.Linq;

namespace Solvelin.Ace.UI
{
    public class SelectionList<T>
    {
        public SelectionList(IEnumerable<T> items)
        {
            m_Items = items.ToList<T>();
        }

        public SelectionList()
        {
        }

        private List<T> m_Items = new List<T>();
        /// <summary>
        /// Text entries always come before the items, both in DisplayElements and in the indexer.
        /// </summary>
        private List<string> m_TextualElements = new List<string>();

        public int Count
        {
            get
            {
                return this.DisplayElements.Count;
            }
        }

        public void Clear()
        {
            m_Items.Clear();
            m_TextualElements.Clear();
        }

        public Object this[int i]
        {
            // Indexes cover the text entries first, then the items. With two text entries, i = 3
            // returns m_Items[1].
            get
            {
                if (this.DisplayElements.Count == 0)
                    return null;
                else if (m_TextualElements.Count - 1 >= i)
                    return m_TextualElements[i];
                else
                    return m_Items[i - m_TextualElements.Count];
            }
        }

        public List<string> DisplayElements
        {
            get
            {
                if (typeof(T) == typeof(ItemInfo))
                    return m_TextualElements.Concat(from x in m_Items select (x as ItemInfo).Name).ToList();
                else if (typeof(T) == typeof(DateTime))
                    return m_TextualElements.Concat(from x in m_Items select (x as DateTime?).Value.Date.ToShortDateString()).ToList();
                else
                    return new List<string>();
            }
        }

        /// <summary>
        /// Index into DisplayElements, set by the bound combo box; no bounds check is made here.
        /// </summary>
        public int SelectedItem { get; set; }

        public void Add(string s)
        {
            // Inserts at the front, so Add("a") followed by Add("b") gives the text order b, a.
            m_TextualElements.Insert(0, s);
        }
    }
}
