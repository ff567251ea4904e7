using System;
using System.Drawing;
using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// The image of a class, property or enum value, named as ImageLoader.Load takes it.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class AceObjectImageAttribute : Attribute
	{
		public AceObjectImageAttribute(string imageName)
		{
			ImageName = imageName;
		}

		public string ImageName { get; private set; }

		public Image Image
		{
			get { return string.IsNullOrEmpty(ImageName) ? null : ImageLoader.Load(ImageName); }
		}
	}

	/// <summary>
	/// Marks a property holding an object that the options browser shows as a node of its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
	public class AceObjectAttribute : Attribute
	{
	}

	/// <summary>
	/// Places the value of a property on a control's tool bar, edited by a tool of ToolType.
	/// Parameters holds name=value pairs for the tool, e.g. "FalseImage=unlock.png".
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class MziPropertyAttribute : Attribute
	{
		public MziPropertyAttribute(Type toolType, string toolBar = null, string image = null, string parameters = null)
		{
			ToolType = toolType;
			ToolBar = toolBar;
			Image = image;
			Parameters = parameters;
		}

		public Type ToolType { get; private set; }

		/// <summary>
		/// The name of the tool bar (see ToolBarLayoutAttribute) holding the tool; null for the main one.
		/// </summary>
		public string ToolBar { get; private set; }

		public string Image { get; private set; }

		public string Parameters { get; private set; }
	}

	public enum Edge
	{
		Top,
		Bottom,
		Left,
		Right,
	}

	/// <summary>
	/// Declares a named tool bar of a control, whether it is shown at first and where.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ToolBarLayoutAttribute : Attribute
	{
		public ToolBarLayoutAttribute(string name, bool visible, Edge edge)
		{
			Name = name;
			Visible = visible;
			Edge = edge;
		}

		public string Name { get; private set; }

		public bool Visible { get; private set; }

		public Edge Edge { get; private set; }
	}

	/// <summary>
	/// The full type name of a tool (chooser) that a control needs beside it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class NeededToolAttribute : Attribute
	{
		public NeededToolAttribute(string toolTypeName)
		{
			ToolTypeName = toolTypeName;
		}

		public string ToolTypeName { get; private set; }
	}

	public enum ObjectBrowserUsage
	{
		None,
		DocumentOnly,
		DoNotShow,
		AlertTab,
		NotAccessible,
	}

	/// <summary>
	/// How the object browser offers a control.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ObjectBrowserUsageAttribute : Attribute
	{
		public ObjectBrowserUsageAttribute(ObjectBrowserUsage usage)
		{
			Usage = usage;
		}

		public ObjectBrowserUsage Usage { get; private set; }
	}

	public enum AceBridgeType
	{
		None,
		Control,
		Html,
		Json,
		Remote,
		MessagesBridge,
	}

	/// <summary>
	/// The kind of bridge (link) a control takes part in. Type tells whether it can be the source
	/// of a bridge (its active item drives others) and/or its destination (it follows another).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class AceBridgeAttribute : Attribute
	{
		[Flags]
		public enum BridgeType
		{
			None = 0,
			Source = 0x1,
			Destination = 0x2,
		}

		public static class BridgeTypes
		{
			/// <summary>The control takes input from a bridge.</summary>
			public const BridgeType BridgeInput = BridgeType.Destination;
		}

		public AceBridgeAttribute(AceBridgeType kind)
		{
			Kind = kind;
			switch (kind)
			{
				case AceBridgeType.None:
					Type = BridgeType.None;
					break;
				case AceBridgeType.Control:
				case AceBridgeType.MessagesBridge:
					Type = BridgeType.Source | BridgeType.Destination;
					break;
				default:
					// Html, Json and Remote controls show what another control points at.
					Type = BridgeType.Destination;
					break;
			}
		}

		public AceBridgeType Kind { get; private set; }

		public BridgeType Type { get; private set; }

		/// <summary>
		/// The bridge attribute of a control's class; a control whose class has none bridges as an
		/// AceBridgeType.Control. Null for null.
		/// </summary>
		public static AceBridgeAttribute GetAttribute(object control)
		{
			if (control == null)
				return null;
			AceBridgeAttribute attr = Attribute.GetCustomAttribute(control.GetType(), typeof(AceBridgeAttribute), true) as AceBridgeAttribute;
			return attr ?? new AceBridgeAttribute(AceBridgeType.Control);
		}
	}

	/// <summary>
	/// Offers a public method without parameters as a command of the control's menu.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class AceCommandAttribute : Attribute
	{
		public AceCommandAttribute(string caption, string image, string category = null)
		{
			Caption = caption;
			ImageName = image;
			Category = category;
		}

		public string Caption { get; private set; }

		public string ImageName { get; private set; }

		public string Category { get; private set; }
	}

	/// <summary>
	/// The order of a tool in the drawn panel; lower comes first.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DrawnPanelOrderAttribute : Attribute
	{
		public DrawnPanelOrderAttribute(int order)
		{
			Order = order;
		}

		public int Order { get; private set; }
	}

	/// <summary>
	/// Marks a control whose links are followed inside it instead of opening another window.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class InnerLinksAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a control shown on a glass (transparent) panel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class GlassPanelAttribute : Attribute
	{
	}

	[Flags]
	public enum MziControlUsage
	{
		None = 0,
		Visual = 0x1,
		AceBarChooser = 0x2,
		ChooserForm = 0x4,
		Panel = 0x8,
		WorkSpace = 0x10,
		Floating = 0x20,
		MziWorkBar = 0x40,
		HtmlControls = 0x80,
		AllProject = 0x100,
		Hidden = 0x200,
		NotUsed = 0x400,
		/// <summary>Offered in every place.</summary>
		All = Visual | AceBarChooser | ChooserForm | Panel | WorkSpace | Floating | MziWorkBar | HtmlControls | AllProject,
		/// <summary>Another name of All.</summary>
		Visible66535 = All,
	}

	/// <summary>
	/// Describes a control class for the lists that create controls: name, description, image,
	/// where it is offered and its category. A class marked MziControlAttribute(false) (and its
	/// subclasses without their own attribute) is not offered.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class MziControlAttribute : Attribute
	{
		public MziControlAttribute(bool browsable)
		{
			Browsable = browsable;
			Usage = MziControlUsage.None;
		}

		public MziControlAttribute(string name, string description, string imageName,
			MziControlUsage usage = MziControlUsage.All, string category = null, bool browsable = true)
		{
			Name = name;
			Description = description;
			ImageName = imageName;
			Usage = usage;
			Category = category;
			Browsable = browsable;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public string ImageName { get; private set; }

		public MziControlUsage Usage { get; private set; }

		public string Category { get; private set; }

		public bool Browsable { get; private set; }

		public Image Image
		{
			get { return string.IsNullOrEmpty(ImageName) ? null : ImageLoader.Load(ImageName); }
		}
	}

	/// <summary>
	/// How many base classes up from a class its properties are looked for
	/// (see Util.Reflection.GetProperties).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class DiscoveryLevelAttribute : Attribute
	{
		public DiscoveryLevelAttribute(int level)
		{
			Level = level;
		}

		public int Level { get; private set; }

		/// <summary>
		/// The level given to the type or its nearest base class; every level when none is given.
		/// </summary>
		public static int GetLevel(Type type)
		{
			DiscoveryLevelAttribute attr = Attribute.GetCustomAttribute(type, typeof(DiscoveryLevelAttribute), true) as DiscoveryLevelAttribute;
			return attr == null ? int.MaxValue : attr.Level;
		}
	}
}
