using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Alvotor.Utilities.ConfigurationSerializer {
	/// <summary>
	/// Writes and reads the members marked with RobustConfigurationMember as XML elements named after
	/// the members. Reading is tolerant: unknown elements are skipped, missing or unreadable ones keep
	/// the value the object got from its constructor.
	/// </summary>
	public class RobustConfigurationSerializer {
		private const string ITEM = "Item";
		private const string KEY = "Key";
		private const string VALUE = "Value";

		private readonly Type _type;

		public RobustConfigurationSerializer(Type type) {
			if (type == null)
				throw new ArgumentNullException("type");
			_type = type;
		}

		#region Serialize

		public void Serialize(Stream stream, object graph) {
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = new UTF8Encoding(false);
			settings.CloseOutput = false;
			using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
				string name, ns;
				GetContractName(_type, out name, out ns);
				writer.WriteStartDocument();
				writer.WriteStartElement(name, ns);
				if (graph != null)
					WriteMembers(writer, graph);
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		private void WriteMembers(XmlWriter writer, object obj) {
			foreach (MemberInfo member in GetMembers(obj.GetType())) {
				RobustConfigurationMemberAttribute attr = GetMemberAttribute(member);
				object value = GetValue(member, obj);
				if (!String.IsNullOrEmpty(attr.HelpText))
					writer.WriteComment(" " + attr.HelpText.Replace("--", "- -") + " ");
				writer.WriteStartElement(GetElementName(member, attr));
				WriteValue(writer, value, GetMemberType(member));
				writer.WriteEndElement();
			}
		}

		private void WriteValue(XmlWriter writer, object value, Type declaredType) {
			if (value == null) {
				writer.WriteAttributeString("null", "true");
				return;
			}
			Type type = value.GetType();
			if (IsSimple(type)) {
				writer.WriteString(ToText(value));
			}
			else if (value is IDictionary) {
				Type[] args = GetGenericArguments(type, typeof(IDictionary<,>));
				foreach (DictionaryEntry entry in (IDictionary)value) {
					writer.WriteStartElement(ITEM);
					writer.WriteStartElement(KEY);
					WriteValue(writer, entry.Key, args != null ? args[0] : typeof(object));
					writer.WriteEndElement();
					writer.WriteStartElement(VALUE);
					WriteValue(writer, entry.Value, args != null ? args[1] : typeof(object));
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
			}
			else if (value is IList) {
				Type[] args = GetGenericArguments(type, typeof(IList<>));
				foreach (object item in (IList)value) {
					writer.WriteStartElement(ITEM);
					WriteValue(writer, item, args != null ? args[0] : typeof(object));
					writer.WriteEndElement();
				}
			}
			else {
				WriteMembers(writer, value);
			}
		}

		#endregion

		#region Deserialize

		public object Deserialize(Stream stream) {
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			return ReadObject(doc.DocumentElement, _type);
		}

		private object ReadObject(XmlElement element, Type type) {
			object obj = CreateInstance(type);
			foreach (MemberInfo member in GetMembers(type)) {
				XmlElement child = FindChild(element, GetElementName(member, GetMemberAttribute(member)));
				if (child == null)
					continue;
				try {
					SetValue(member, obj, ReadValue(child, GetMemberType(member)));
				} catch (Exception) {
					// An unreadable value keeps the default.
				}
			}
			return obj;
		}

		private object ReadValue(XmlElement element, Type type) {
			if (element.GetAttribute("null") == "true")
				return null;
			if (IsSimple(type))
				return FromText(element.InnerText, type);

			Type[] args = GetGenericArguments(type, typeof(IDictionary<,>));
			if (args != null) {
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (XmlElement item in ChildElements(element, ITEM)) {
					XmlElement key = FindChild(item, KEY);
					XmlElement value = FindChild(item, VALUE);
					if (key == null)
						continue;
					try {
						dictionary[ReadValue(key, args[0])] = value == null ? null : ReadValue(value, args[1]);
					} catch (Exception) {
						// Entries whose key no longer parses (e.g. a renamed enum member) are dropped.
					}
				}
				return dictionary;
			}

			args = GetGenericArguments(type, typeof(IList<>));
			if (args != null) {
				IList list = type.IsArray ? (IList)new ArrayList() : (IList)Activator.CreateInstance(type);
				foreach (XmlElement item in ChildElements(element, ITEM)) {
					try {
						list.Add(ReadValue(item, args[0]));
					} catch (Exception) {
					}
				}
				if (type.IsArray) {
					Array array = Array.CreateInstance(args[0], list.Count);
					list.CopyTo(array, 0);
					return array;
				}
				return list;
			}

			return ReadObject(element, type);
		}

		private static object CreateInstance(Type type) {
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null)
				return ctor.Invoke(null);
			return FormatterServices.GetUninitializedObject(type);
		}

		#endregion

		#region Values

		private static bool IsSimple(Type type) {
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
				|| type == typeof(IPAddress) || typeof(FileSystemInfo).IsAssignableFrom(type))
				return true;
			if (typeof(IEnumerable).IsAssignableFrom(type) || type == typeof(object))
				return false;
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			return converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string))
				&& converter.GetType() != typeof(TypeConverter);
		}

		private static string ToText(object value) {
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is TimeSpan)
				return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
			if (value is FileSystemInfo)
				return ((FileSystemInfo)value).FullName;
			if (value is IPAddress || value is Enum || value is string || value is Guid)
				return value.ToString();
			return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
		}

		private static object FromText(string text, Type type) {
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null) {
				if (String.IsNullOrEmpty(text))
					return null;
				type = underlying;
			}
			if (type == typeof(string))
				return text;
			text = text.Trim();
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(DateTime))
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(TimeSpan))
				return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(IPAddress))
				return IPAddress.Parse(text);
			if (type == typeof(DirectoryInfo))
				return new DirectoryInfo(text);
			if (type == typeof(FileInfo))
				return new FileInfo(text);
			if (type == typeof(Guid))
				return new Guid(text);
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}

		#endregion

		#region Reflection

		private static void GetContractName(Type type, out string name, out string ns) {
			RobustConfigurationContractAttribute contract = (RobustConfigurationContractAttribute)Attribute.GetCustomAttribute(type, typeof(RobustConfigurationContractAttribute), false);
			name = (contract != null && !String.IsNullOrEmpty(contract.Name)) ? contract.Name : XmlConvert.EncodeLocalName(type.Name);
			ns = contract != null ? (contract.Namespace ?? String.Empty) : String.Empty;
		}

		/// <summary>
		/// Marked fields and properties, base class members first.
		/// </summary>
		private static List<MemberInfo> GetMembers(Type type) {
			List<Type> hierarchy = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				hierarchy.Insert(0, t);

			List<MemberInfo> members = new List<MemberInfo>();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (Type t in hierarchy) {
				foreach (MemberInfo member in t.GetMembers(flags)) {
					if ((member is FieldInfo || member is PropertyInfo) && GetMemberAttribute(member) != null)
						members.Add(member);
				}
			}
			return members;
		}

		private static RobustConfigurationMemberAttribute GetMemberAttribute(MemberInfo member) {
			return (RobustConfigurationMemberAttribute)Attribute.GetCustomAttribute(member, typeof(RobustConfigurationMemberAttribute), true);
		}

		private static string GetElementName(MemberInfo member, RobustConfigurationMemberAttribute attr) {
			return XmlConvert.EncodeLocalName(!String.IsNullOrEmpty(attr.Name) ? attr.Name : member.Name);
		}

		private static Type GetMemberType(MemberInfo member) {
			FieldInfo field = member as FieldInfo;
			return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
		}

		private static object GetValue(MemberInfo member, object obj) {
			FieldInfo field = member as FieldInfo;
			return field != null ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);
		}

		private static void SetValue(MemberInfo member, object obj, object value) {
			FieldInfo field = member as FieldInfo;
			if (field != null)
				field.SetValue(obj, value);
			else
				((PropertyInfo)member).SetValue(obj, value, null);
		}

		private static Type[] GetGenericArguments(Type type, Type genericInterface) {
			if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
				return type.GetGenericArguments();
			foreach (Type i in type.GetInterfaces()) {
				if (i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface)
					return i.GetGenericArguments();
			}
			return null;
		}

		private static XmlElement FindChild(XmlElement element, string localName) {
			foreach (XmlNode node in element.ChildNodes) {
				if (node.NodeType == XmlNodeType.Element && node.LocalName == localName)
					return (XmlElement)node;
			}
			return null;
		}

		private static IEnumerable<XmlElement> ChildElements(XmlElement element, string localName) {
			foreach (XmlNode node in element.ChildNodes) {
				if (node.NodeType == XmlNodeType.Element && node.LocalName == localName)
					yield return (XmlElement)node;
			}
		}

		#endregion
	}
}
