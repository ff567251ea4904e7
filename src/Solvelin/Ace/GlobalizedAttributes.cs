using System;
using System.ComponentModel;
using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// A display name given in the source language and shown through Locale in the current one.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class GlobalizedDisplayNameAttribute : DisplayNameAttribute
	{
		public GlobalizedDisplayNameAttribute(string displayName)
			: base(displayName)
		{
		}

		public override string DisplayName
		{
			get { return Locale.GetString(DisplayNameValue); }
		}
	}

	/// <summary>
	/// A property grid category given in the source language and shown through Locale.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class GlobalizedCategoryAttribute : CategoryAttribute
	{
		public GlobalizedCategoryAttribute()
		{
		}

		public GlobalizedCategoryAttribute(string category)
			: base(category)
		{
		}

		protected override string GetLocalizedString(string value)
		{
			return Locale.GetString(value);
		}
	}

	/// <summary>
	/// A description given in the source language and shown through Locale.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class GlobalizedDescriptionAttribute : DescriptionAttribute
	{
		public GlobalizedDescriptionAttribute(string description)
			: base(description)
		{
		}

		public override string Description
		{
			get { return Locale.GetString(DescriptionValue); }
		}
	}

	/// <summary>
	/// The name shown for an enum value (read with Util.Reflection.GetEnumValueDisplayName).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumDisplayNameAttribute : Attribute
	{
		readonly string m_DisplayName;

		public EnumDisplayNameAttribute(string displayName)
		{
			m_DisplayName = displayName;
		}

		public string EnumDisplayName
		{
			get { return Locale.GetString(m_DisplayName); }
		}
	}
}
