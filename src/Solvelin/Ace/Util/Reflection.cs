using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

namespace Solvelin.Ace.Util
{
	public static class Reflection
	{
		/// <summary>
		/// The attribute of the given type on a class or member (inherited ones included), or null.
		/// </summary>
		public static Attribute GetAttribute(Type attributeType, MemberInfo member)
		{
			return Attribute.GetCustomAttribute(member, attributeType, true);
		}

		/// <summary>
		/// The properties of a type declared by the type itself and by at most level base classes.
		/// </summary>
		public static List<PropertyInfo> GetProperties(Type type, BindingFlags flags, int level)
		{
			List<PropertyInfo> result = new List<PropertyInfo>();
			HashSet<string> names = new HashSet<string>();
			int depth = 0;
			for (Type t = type; t != null && depth <= level; t = t.BaseType, depth++)
			{
				foreach (PropertyInfo prop in t.GetProperties(flags | BindingFlags.DeclaredOnly))
				{
					if (names.Add(prop.Name))
						result.Add(prop);
				}
			}
			return result;
		}

		/// <summary>
		/// Sets a property from its text form (see SaveableHelper.FromText); false when the property
		/// does not exist, cannot be written or the text does not convert.
		/// </summary>
		public static bool SetProperty(object target, string propertyName, string value)
		{
			if (target == null || string.IsNullOrEmpty(propertyName))
				return false;
			PropertyInfo prop = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
			if (prop == null || !prop.CanWrite || prop.GetIndexParameters().Length != 0)
				return false;
			try
			{
				prop.SetValue(target, SaveableHelper.FromText(value, prop.PropertyType), null);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		static FieldInfo GetEnumField(object enumValue)
		{
			if (enumValue == null)
				return null;
			Type type = enumValue.GetType();
			string name = Enum.GetName(type, enumValue);
			return name == null ? null : type.GetField(name);
		}

		/// <summary>
		/// The EnumDisplayName of an enum value, else its description, else its name.
		/// </summary>
		public static string GetEnumValueDisplayName(object enumValue)
		{
			FieldInfo field = GetEnumField(enumValue);
			if (field != null)
			{
				EnumDisplayNameAttribute name = GetAttribute(typeof(EnumDisplayNameAttribute), field) as EnumDisplayNameAttribute;
				if (name != null)
					return name.EnumDisplayName;
				DescriptionAttribute desc = GetAttribute(typeof(DescriptionAttribute), field) as DescriptionAttribute;
				if (desc != null)
					return desc.Description;
			}
			return enumValue == null ? null : enumValue.ToString();
		}

		/// <summary>
		/// The description (GlobalizedDescription) of an enum value, else its display name, else its name.
		/// </summary>
		public static string GetEnumValueDescription(object enumValue)
		{
			FieldInfo field = GetEnumField(enumValue);
			if (field != null)
			{
				DescriptionAttribute desc = GetAttribute(typeof(DescriptionAttribute), field) as DescriptionAttribute;
				if (desc != null)
					return desc.Description;
			}
			return GetEnumValueDisplayName(enumValue);
		}

		/// <summary>
		/// The AceObjectImage of an enum value, or null when it has none.
		/// </summary>
		public static Image GetEnumValueImage(object enumValue)
		{
			FieldInfo field = GetEnumField(enumValue);
			if (field == null)
				return null;
			AceObjectImageAttribute attr = GetAttribute(typeof(AceObjectImageAttribute), field) as AceObjectImageAttribute;
			return attr == null ? null : attr.Image;
		}
	}
}
