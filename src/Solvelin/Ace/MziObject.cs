using System;
using System.ComponentModel;
using System.Xml;

namespace Solvelin.Ace
{
	/// <summary>
	/// An object of the workstation with an identity that is saved with it.
	/// </summary>
	public interface IMziObject : ISaveable
	{
		string Id { get; }
		event EventHandler PropertyChanged;
	}

	/// <summary>
	/// Base of the saveable option objects: its [Saveable] properties are written to and loaded from
	/// XML, it has a caption and reports property changes. It has no Id; see MziObject.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class MziObjectNoId : ISaveable, ICloneable
	{
		string m_Caption;

		/// <summary>
		/// The caption shown for the object; by default the text of ToString.
		/// </summary>
		[Browsable(false)]
		public virtual string Caption
		{
			get { return m_Caption ?? ToString(); }
			set { m_Caption = value; }
		}

		public event EventHandler PropertyChanged;

		protected virtual void OnPropertyChanged()
		{
			EventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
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
			if (saveableOption == SaveableOption.MaintainIdentity)
				helper.PropertyCallback = IdentityOnly;
			return helper.GetXmlElement(doc);
		}

		static void IdentityOnly(SaveableHelper.SaveablePropertyInfo spi)
		{
			if (spi.PropertyName != "Id")
				spi.Handled = true;
		}

		public virtual void LoadFromElement(XmlElement xmlElement)
		{
			SaveableHelper helper = new SaveableHelper(this);
			helper.LoadProperties(xmlElement);
		}

		/// <summary>
		/// A new object of the same type holding the saved state of this one.
		/// </summary>
		public virtual object Clone()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement el = GetXmlElement(doc, SaveableOption.Explicit);
			MziObjectNoId clone = (MziObjectNoId)Activator.CreateInstance(GetType(), true);
			clone.LoadFromElement(el);
			return clone;
		}
	}

	/// <summary>
	/// A saveable object with a unique Id, which is saved and loaded with its other properties.
	/// </summary>
	public class MziObject : MziObjectNoId, IMziObject
	{
		string m_Id;

		[Saveable, Browsable(false)]
		public string Id
		{
			get
			{
				if (string.IsNullOrEmpty(m_Id))
					m_Id = string.Format("{0}.{1}", GetType().Name, Guid.NewGuid().ToString("N"));
				return m_Id;
			}
			set { m_Id = value; }
		}

		public override object Clone()
		{
			MziObject clone = (MziObject)base.Clone();
			// A clone is another object, so it gets its own Id.
			clone.m_Id = null;
			return clone;
		}
	}
}
