using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;

namespace Solvelin.Ace
{
	public class CollectionEventArgs<T> : EventArgs
	{
		public CollectionEventArgs(T item, int index)
		{
			Item = item;
			Index = index;
		}

		public T Item { get; private set; }

		public int Index { get; private set; }
	}

	/// <summary>
	/// A collection that reports insertions and removals and saves its items as child elements
	/// (see SaveableHelper).
	/// </summary>
	public class AceCollection<T> : Collection<T>, ISaveable
	{
		/// <summary>
		/// Raised after an item is added or inserted, and for the new item of a replacement.
		/// </summary>
		public event EventHandler<CollectionEventArgs<T>> AfterInsert;

		/// <summary>
		/// Raised after an item is removed, for each item of a Clear, and for the old item of a
		/// replacement.
		/// </summary>
		public event EventHandler<CollectionEventArgs<T>> AfterRemove;

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnAfterInsert(item, index);
		}

		protected override void RemoveItem(int index)
		{
			T item = this[index];
			base.RemoveItem(index);
			OnAfterRemove(item, index);
		}

		protected override void SetItem(int index, T item)
		{
			T old = this[index];
			base.SetItem(index, item);
			OnAfterRemove(old, index);
			OnAfterInsert(item, index);
		}

		protected override void ClearItems()
		{
			T[] items = new T[Count];
			CopyTo(items, 0);
			base.ClearItems();
			for (int i = items.Length - 1; i >= 0; i--)
				OnAfterRemove(items[i], i);
		}

		protected virtual void OnAfterInsert(T item, int index)
		{
			if (AfterInsert != null)
				AfterInsert(this, new CollectionEventArgs<T>(item, index));
		}

		protected virtual void OnAfterRemove(T item, int index)
		{
			if (AfterRemove != null)
				AfterRemove(this, new CollectionEventArgs<T>(item, index));
		}

		[Browsable(false)]
		public virtual bool DoSave
		{
			get { return true; }
		}

		public XmlElement GetXmlElement(XmlDocument doc)
		{
			return GetXmlElement(doc, SaveableOption.Default);
		}

		public virtual XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			SaveableHelper helper = new SaveableHelper(this);
			helper.Option = saveableOption;
			return helper.GetXmlElement(doc);
		}

		/// <summary>
		/// Replaces the items with those of the element.
		/// </summary>
		public virtual void LoadFromElement(XmlElement xmlElement)
		{
			SaveableHelper helper = new SaveableHelper(this);
			helper.LoadProperties(xmlElement);
		}
	}

	/// <summary>
	/// A saveable list of objects, saved like AceCollection.
	/// </summary>
	public class AceList<T> : AceCollection<T>
	{
	}
}
