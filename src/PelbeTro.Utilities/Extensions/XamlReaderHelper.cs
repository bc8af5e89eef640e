using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace PelbeTro.Utilities.Extensions
{
	public static class XamlReaderHelper
	{
		private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
		private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

		/// <summary>
		/// Parses XAML from the bytes. The stream is disposed once XamlReader.Load returns.
		/// </summary>
		public static object Load(byte[] buffer)
		{
			object lret = null;

			using (MemoryStream strm = new MemoryStream(buffer))
				lret = XamlReader.Load(strm);

			return lret;
		}

		/// <summary>
		/// Parses markup read from a file or the clipboard, as XamlWriter writes it. Markup naming
		/// anything but dependency objects of the presentation namespace, types of this program's
		/// PelbeTro assemblies or primitives, or holding a markup extension other than {x:Null},
		/// {x:Type} or a resource reference, gives null, so it cannot make the parser create other
		/// objects or run their code. Markup that is not XML throws XmlException.
		/// </summary>
		public static object ParseChecked(string xaml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(new StringReader(xaml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				doc.Load(reader);
			foreach (XmlElement node in doc.SelectNodes("//*"))
			{
				if (!IsKnownName(node.NamespaceURI, node.LocalName))
					return null;
				foreach (XmlAttribute attr in node.Attributes)
				{
					string ns = attr.NamespaceURI;
					if (ns == "http://www.w3.org/2000/xmlns/" || ns == "http://www.w3.org/XML/1998/namespace")
						continue;
					if (ns == XamlNamespace ? attr.LocalName != "Name" && attr.LocalName != "Key" && attr.LocalName != "Uid"
						: (ns.Length > 0 || attr.LocalName.Contains(".")) && !IsKnownName(ns.Length > 0 ? ns : node.GetNamespaceOfPrefix(""), attr.LocalName))
						return null;
					string value = attr.Value.TrimStart();
					if (value.StartsWith("{") && !value.StartsWith("{}"))
					{
						string extension = value.Substring(1).Split(' ', '}')[0];
						int colon = extension.IndexOf(':');
						string extensionNs = node.GetNamespaceOfPrefix(colon < 0 ? "" : extension.Substring(0, colon));
						extension = extension.Substring(colon + 1);
						if (!(extensionNs == XamlNamespace && (extension == "Null" || extension == "Type"))
							&& !(extensionNs == PresentationNamespace && (extension == "StaticResource" || extension == "DynamicResource")))
							return null;
					}
				}
			}
			return XamlReader.Parse(xaml);
		}

		/// <summary>
		/// True for an element or property name (Type or Type.Property) whose type may be created.
		/// </summary>
		private static bool IsKnownName(string ns, string name)
		{
			name = name.Split('.')[0];
			if (ns == PresentationNamespace)
			{
				foreach (Assembly assembly in new Assembly[] { typeof(DependencyObject).Assembly, typeof(UIElement).Assembly, typeof(FrameworkElement).Assembly })
				{
					foreach (XmlnsDefinitionAttribute definition in assembly.GetCustomAttributes(typeof(XmlnsDefinitionAttribute), false))
					{
						Type type = definition.XmlNamespace == PresentationNamespace ? assembly.GetType(definition.ClrNamespace + "." + name) : null;
						if (type != null && (typeof(DependencyObject).IsAssignableFrom(type) || type.IsValueType))
							return true;
					}
				}
				return false;
			}
			if (ns == XamlNamespace)
				return name == "Null" || name == "Type";
			if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
			{
				string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
				string assemblyName = parts.Length > 1 && parts[1].StartsWith("assembly=", StringComparison.Ordinal) ? parts[1].Substring("assembly=".Length) : "";
				if (assemblyName == "mscorlib")
				{
					Type type = typeof(int).Assembly.GetType(parts[0] + "." + name);
					return type != null && (type.IsPrimitive || type == typeof(string));
				}
				return assemblyName.StartsWith("PelbeTro.", StringComparison.Ordinal);
			}
			return false;
		}
	}
}
