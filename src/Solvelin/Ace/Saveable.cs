using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Solvelin.Ace
{
	/// <summary>
	/// Marks a property whose value is written to and read back from the object's XML element.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class SaveableAttribute : Attribute
	{
	}

	/// <summary>
	/// On a class or a property: the value is written as a child element rather than an attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
	public class SaveAsElementAttribute : Attribute
	{
	}

	/// <summary>
	/// Makes a saveable property load after the named property of the same object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
	public class DependsOnAttribute : Attribute
	{
		public DependsOnAttribute(string propertyName)
		{
			PropertyName = propertyName;
		}

		public string PropertyName { get; private set; }
	}

	public enum SaveableOption
	{
		/// <summary>Every saveable property that differs from its default value.</summary>
		None = 0,
		/// <summary>Same as None.</summary>
		Default = 1,
		/// <summary>Only the identity of the object (its Id), so it can be looked up again.</summary>
		MaintainIdentity = 2,
		/// <summary>Every saveable property, including those equal to their default value.</summary>
		Explicit = 3,
	}

	/// <summary>
	/// An object that writes itself to an XML element and loads itself back from one.
	/// </summary>
	public interface ISaveable
	{
		bool DoSave { get; }
		XmlElement GetXmlElement(XmlDocument doc);
		XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption);
		void LoadFromElement(XmlElement xmlElement);
	}

	/// <summary>
	/// Writes the [Saveable] properties of an object to an XML element and loads them back.
	/// The element is named after the object's type (full name). A simple value (string, number,
	/// bool, enum, DateTime, TimeSpan, Color, Font, Point, Size, ...) is an attribute named after the
	/// property, written with the invariant culture. A saveable object (ISaveable, or a type or
	/// property marked [SaveAsElement]) is a child element named after the property holding the
	/// object's own element. A list object also holds one element per item.
	/// </summary>
	public class SaveableHelper
	{
		public class SaveablePropertyInfo
		{
			internal SaveablePropertyInfo(PropertyInfo property)
			{
				Property = property;
			}

			public PropertyInfo Property { get; private set; }

			public string PropertyName
			{
				get { return Property.Name; }
			}

			/// <summary>
			/// Set by the callback when it has dealt with the property itself; the helper then skips it.
			/// </summary>
			public bool Handled { get; set; }
		}

		const string ValueAttribute = "Value";
		const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		readonly object m_Target;
		readonly List<string> m_WhiteList = new List<string>();

		public SaveableHelper(object target)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			m_Target = target;
			Option = SaveableOption.Default;
		}

		/// <summary>
		/// Names of properties saved and loaded even without [Saveable].
		/// </summary>
		public List<string> WhiteList
		{
			get { return m_WhiteList; }
		}

		/// <summary>
		/// Called for each property before it is saved or loaded.
		/// </summary>
		public Action<SaveablePropertyInfo> PropertyCallback { get; set; }

		/// <summary>
		/// The option of this save; it is handed on to saveable child objects.
		/// </summary>
		public SaveableOption Option { get; set; }

		public XmlElement GetXmlElement(XmlDocument doc)
		{
			XmlElement element = doc.CreateElement(GetElementName(m_Target.GetType()));
			foreach (PropertyInfo prop in GetSaveableProperties(m_Target.GetType()))
			{
				if (!prop.CanRead || IsHandled(prop))
					continue;
				try
				{
					SaveProperty(doc, element, prop);
				}
				catch (Exception e)
				{
					Trace.WriteLine(string.Format("SaveableHelper: failed to save {0}.{1}: {2}", m_Target.GetType().Name, prop.Name, e.Message));
				}
			}
			IList list = m_Target as IList;
			if (list != null && !(m_Target is Array))
			{
				foreach (object item in list)
				{
					XmlElement itemElement = CreateValueElement(doc, item);
					if (itemElement != null)
						element.AppendChild(itemElement);
				}
			}
			return element;
		}

		public void LoadProperties(XmlElement xmlElement)
		{
			if (xmlElement == null)
				return;
			foreach (PropertyInfo prop in SortByDependencies(GetSaveableProperties(m_Target.GetType())))
			{
				if (IsHandled(prop))
					continue;
				try
				{
					LoadProperty(xmlElement, prop);
				}
				catch (Exception e)
				{
					Trace.WriteLine(string.Format("SaveableHelper: failed to load {0}.{1}: {2}", m_Target.GetType().Name, prop.Name, e.Message));
				}
			}
			IList list = m_Target as IList;
			if (list != null && !(m_Target is Array) && !list.IsReadOnly)
			{
				Type itemType = GetItemType(m_Target.GetType());
				list.Clear();
				foreach (XmlNode node in xmlElement.ChildNodes)
				{
					XmlElement itemElement = node as XmlElement;
					if (itemElement == null || GetSaveablePropertyNames().Contains(itemElement.Name))
						continue;
					object item = ReadValueElement(itemElement, itemType, null);
					if (item != null)
						list.Add(item);
				}
			}
		}

		bool IsHandled(PropertyInfo prop)
		{
			if (PropertyCallback == null)
				return false;
			SaveablePropertyInfo spi = new SaveablePropertyInfo(prop);
			PropertyCallback(spi);
			return spi.Handled;
		}

		void SaveProperty(XmlDocument doc, XmlElement element, PropertyInfo prop)
		{
			object value = prop.GetValue(m_Target, null);
			if (value == null)
				return;
			if (Option != SaveableOption.Explicit)
			{
				DefaultValueAttribute def = Attribute.GetCustomAttribute(prop, typeof(DefaultValueAttribute), true) as DefaultValueAttribute;
				if (def != null && object.Equals(def.Value, value))
					return;
			}
			if (IsElementValue(prop, value))
			{
				XmlElement valueElement = CreateValueElement(doc, value);
				if (valueElement == null)
					return;
				XmlElement propElement = doc.CreateElement(prop.Name);
				propElement.AppendChild(valueElement);
				element.AppendChild(propElement);
			}
			else
			{
				element.SetAttribute(prop.Name, ToText(value));
			}
		}

		void LoadProperty(XmlElement xmlElement, PropertyInfo prop)
		{
			XmlAttribute attr = xmlElement.Attributes[prop.Name];
			if (attr != null)
			{
				// An empty attribute means no value: the property keeps its current value.
				if (attr.Value.Length == 0 || !CanWrite(prop))
					return;
				SetValue(prop, FromText(attr.Value, prop.PropertyType));
				return;
			}

			XmlElement propElement = null;
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement && node.Name == prop.Name)
				{
					propElement = (XmlElement)node;
					break;
				}
			}
			if (propElement == null)
				return;

			XmlElement valueElement = null;
			foreach (XmlNode node in propElement.ChildNodes)
			{
				valueElement = node as XmlElement;
				if (valueElement != null)
					break;
			}
			if (valueElement == null)
				return;

			object current = prop.CanRead && prop.GetIndexParameters().Length == 0 ? prop.GetValue(m_Target, null) : null;
			object value = ReadValueElement(valueElement, prop.PropertyType, current);
			if (value != null && CanWrite(prop))
				SetValue(prop, value);
		}

		/// <summary>
		/// Creates the element of a value: its own element when it is a saveable object, or an element
		/// named after its type with the value in a Value attribute.
		/// </summary>
		XmlElement CreateValueElement(XmlDocument doc, object value)
		{
			if (value == null)
				return null;
			ISaveable saveable = value as ISaveable;
			if (saveable != null)
			{
				if (!saveable.DoSave)
					return null;
				return saveable.GetXmlElement(doc, Option);
			}
			if (IsSimpleType(value.GetType()))
			{
				XmlElement el = doc.CreateElement(GetElementName(value.GetType()));
				el.SetAttribute(ValueAttribute, ToText(value));
				return el;
			}
			SaveableHelper helper = new SaveableHelper(value);
			helper.Option = Option;
			return helper.GetXmlElement(doc);
		}

		/// <summary>
		/// Reads the value held by an element. When current is an object of the element's type it is
		/// loaded in place and returned; otherwise a new object is created and loaded.
		/// </summary>
		object ReadValueElement(XmlElement element, Type declaredType, object current)
		{
			Type type = ResolveType(element.Name, declaredType);
			if (IsSimpleType(type))
			{
				XmlAttribute attr = element.Attributes[ValueAttribute];
				return attr == null ? null : FromText(attr.Value, type);
			}

			object target = current;
			if (target == null || target.GetType() != type)
			{
				target = CreateInstance(type);
				if (target == null)
					target = current;
				if (target == null)
					return null;
			}

			ISaveable saveable = target as ISaveable;
			if (saveable != null)
			{
				saveable.LoadFromElement(element);
			}
			else
			{
				SaveableHelper helper = new SaveableHelper(target);
				helper.LoadProperties(element);
			}
			return target;
		}

		void SetValue(PropertyInfo prop, object value)
		{
			MethodInfo setter = prop.GetSetMethod(true);
			setter.Invoke(m_Target, new object[] { value });
		}

		static bool CanWrite(PropertyInfo prop)
		{
			return prop.GetSetMethod(true) != null && prop.GetIndexParameters().Length == 0;
		}

		static bool IsElementValue(PropertyInfo prop, object value)
		{
			if (value is ISaveable)
				return true;
			if (IsSimpleType(value.GetType()))
				return false;
			return Attribute.IsDefined(prop, typeof(SaveAsElementAttribute), true)
				|| Attribute.IsDefined(value.GetType(), typeof(SaveAsElementAttribute), true)
				|| value is IList;
		}

		static bool IsSimpleType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
				return true;
			if (typeof(ISaveable).IsAssignableFrom(type) || typeof(IList).IsAssignableFrom(type)
				|| Attribute.IsDefined(type, typeof(SaveAsElementAttribute), true))
				return false;
			TypeConverter conv = TypeDescriptor.GetConverter(type);
			return conv.CanConvertFrom(typeof(string)) && conv.GetType() != typeof(TypeConverter);
		}

		static object CreateInstance(Type type)
		{
			if (type.IsAbstract || type.IsInterface)
				return null;
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null)
				return ctor.Invoke(null);
			// Without a parameterless constructor, the constructor with the fewest parameters is
			// called with default values; the loaded properties then replace them.
			ConstructorInfo best = null;
			foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (best == null || c.GetParameters().Length < best.GetParameters().Length)
					best = c;
			}
			if (best == null)
				return null;
			ParameterInfo[] pars = best.GetParameters();
			object[] args = new object[pars.Length];
			for (int i = 0; i < pars.Length; i++)
				args[i] = pars[i].ParameterType.IsValueType ? Activator.CreateInstance(pars[i].ParameterType) : null;
			return best.Invoke(args);
		}

		/// <summary>
		/// The type named by an element, when it is known and fits the declared type; otherwise the
		/// declared type.
		/// </summary>
		static Type ResolveType(string elementName, Type declaredType)
		{
			string typeName = XmlConvert.DecodeName(elementName);
			Type type = Type.GetType(typeName, false);
			if (type == null)
			{
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = asm.GetType(typeName, false);
					if (type != null)
						break;
				}
			}
			Type declared = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
			if (type != null && declared.IsAssignableFrom(type))
				return type;
			return declared;
		}

		static Type GetItemType(Type listType)
		{
			foreach (Type i in listType.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
					return i.GetGenericArguments()[0];
			}
			return typeof(object);
		}

		/// <summary>
		/// The XML element name of a type: its full name, encoded when it holds characters not allowed
		/// in XML names (generic types).
		/// </summary>
		public static string GetElementName(Type type)
		{
			return XmlConvert.EncodeLocalName(type.FullName);
		}

		/// <summary>
		/// The [Saveable] (and white-listed) properties of a type, base class properties first.
		/// </summary>
		List<PropertyInfo> GetSaveableProperties(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				chain.Insert(0, t);

			List<PropertyInfo> result = new List<PropertyInfo>();
			Dictionary<string, int> index = new Dictionary<string, int>();
			foreach (Type t in chain)
			{
				foreach (PropertyInfo prop in t.GetProperties(AllInstance))
				{
					if (prop.GetIndexParameters().Length != 0)
						continue;
					if (!m_WhiteList.Contains(prop.Name) && !Attribute.IsDefined(prop, typeof(SaveableAttribute), true))
						continue;
					int i;
					if (index.TryGetValue(prop.Name, out i))
					{
						// An override or a hiding property replaces the base one at its place.
						result[i] = prop;
					}
					else
					{
						index[prop.Name] = result.Count;
						result.Add(prop);
					}
				}
			}
			return result;
		}

		HashSet<string> m_PropertyNames;

		HashSet<string> GetSaveablePropertyNames()
		{
			if (m_PropertyNames == null)
			{
				m_PropertyNames = new HashSet<string>();
				foreach (PropertyInfo prop in GetSaveableProperties(m_Target.GetType()))
					m_PropertyNames.Add(prop.Name);
			}
			return m_PropertyNames;
		}

		/// <summary>
		/// Orders the properties so that each comes after the properties named by its [DependsOn].
		/// </summary>
		static List<PropertyInfo> SortByDependencies(List<PropertyInfo> props)
		{
			Dictionary<string, PropertyInfo> byName = new Dictionary<string, PropertyInfo>();
			foreach (PropertyInfo prop in props)
				byName[prop.Name] = prop;

			List<PropertyInfo> result = new List<PropertyInfo>();
			HashSet<string> visited = new HashSet<string>();
			foreach (PropertyInfo prop in props)
				Visit(prop, byName, visited, result);
			return result;
		}

		static void Visit(PropertyInfo prop, Dictionary<string, PropertyInfo> byName, HashSet<string> visited, List<PropertyInfo> result)
		{
			if (!visited.Add(prop.Name))
				return;
			foreach (DependsOnAttribute dep in Attribute.GetCustomAttributes(prop, typeof(DependsOnAttribute), true))
			{
				PropertyInfo other;
				if (dep.PropertyName != null && byName.TryGetValue(dep.PropertyName, out other))
					Visit(other, byName, visited, result);
			}
			result.Add(prop);
		}

		/// <summary>
		/// The text form of a simple value, in the invariant culture.
		/// </summary>
		public static string ToText(object value)
		{
			if (value == null)
				return null;
			if (value is string)
				return (string)value;
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is TimeSpan)
				return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
			if (value is Enum)
				return value.ToString();
			if (value is IConvertible)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			Font font = value as Font;
			if (font != null)
			{
				// A font missing on this machine is shown in a substitute; the name asked for is kept.
				string text = TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(font);
				if (!string.IsNullOrEmpty(font.OriginalFontName) && font.OriginalFontName != font.Name && text.StartsWith(font.Name))
					text = font.OriginalFontName + text.Substring(font.Name.Length);
				return text;
			}
			return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
		}

		/// <summary>
		/// Converts the text form back to a value of the given type.
		/// </summary>
		public static object FromText(string text, Type type)
		{
			if (text == null)
				return null;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string) || type == typeof(object))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(DateTime))
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(TimeSpan))
				return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(bool))
				return bool.Parse(text);
			if (typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

			TypeConverter conv = TypeDescriptor.GetConverter(type);
			if (conv.CanConvertFrom(typeof(string)))
				return conv.ConvertFromInvariantString(text);

			MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
			if (parse != null && type.IsAssignableFrom(parse.ReturnType))
				return parse.Invoke(null, new object[] { text });
			ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(string) });
			if (ctor != null)
				return ctor.Invoke(new object[] { text });
			throw new NotSupportedException(string.Format("Cannot read a {0} from text", type.FullName));
		}
	}
}
