// Stands in for Silverlight (System.Windows.Markup), the host that loads 002_SytarixSL and cannot
// be had here: XamlReader builds the elements a XAML text names, with their x:Name parts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] ElementNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Imaging"
        };

        /// <summary>
        /// Builds the object tree of a XAML text: an element per tag, attributes set as
        /// properties, inner tags as content or as property elements (Owner.Property). When the
        /// root is a ControlTemplate, every x:Name in the tree becomes one of its parts.
        /// </summary>
        public static object Load(string xaml)
        {
            var names = new Dictionary<string, DependencyObject>();
            object root = Build(XElement.Parse(xaml), names);

            if (root is ControlTemplate template)
            {
                foreach (var part in names)
                    template.Parts[part.Key] = part.Value;
            }

            return root;
        }

        private static object Build(XElement element, Dictionary<string, DependencyObject> names)
        {
            // Tags are matched by local name alone in the four namespaces listed above, and the
            // tag's xmlns is ignored, unlike Silverlight, which resolves each tag through its XML
            // namespace.
            Type type = FindType(element.Name.LocalName);
            var instance = (DependencyObject)Activator.CreateInstance(type);

            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                    continue;

                if (attribute.Name.LocalName == "Name" && (attribute.Name.Namespace == XamlNamespace || attribute.Name.Namespace == XNamespace.None))
                {
                    if (names.ContainsKey(attribute.Value))
                        throw new InvalidOperationException("Name used twice: " + attribute.Value);

                    names[attribute.Value] = instance;
                    continue;
                }

                // Values go through only Enum.Parse or Convert.ChangeType. So attached properties
                // such as Canvas.Left, and values such as a Point written "0.5,0.5", throw here.
                // Markup extensions in braces are not evaluated. Silverlight's XAML parser accepts
                // all of these.
                SetProperty(instance, attribute.Name.LocalName, attribute.Value);
            }

            foreach (XElement child in element.Elements())
            {
                string childName = child.Name.LocalName;
                int dot = childName.IndexOf('.');

                if (dot < 0)
                {
                    instance.AddContent(Build(child, names));
                    continue;
                }

                // A property element: <Image.RenderTransform><...></Image.RenderTransform>
                PropertyInfo property = FindProperty(type, childName.Substring(dot + 1));
                XElement[] values = child.Elements().ToArray();
                if (values.Length != 1)
                    throw new InvalidOperationException(childName + " must hold one element");

                property.SetValue(instance, Build(values[0], names));
            }

            return instance;
        }

        private static Type FindType(string name)
        {
            Type type = ElementNamespaces
                .Select(ns => typeof(XamlReader).Assembly.GetType(ns + "." + name))
                .FirstOrDefault(t => t != null && t.IsPublic && typeof(DependencyObject).IsAssignableFrom(t));

            if (type == null)
                throw new InvalidOperationException("Unknown XAML element: " + name);

            return type;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                throw new InvalidOperationException(type.Name + " has no settable property " + name);

            return property;
        }

        private static void SetProperty(object instance, string name, string text)
        {
            PropertyInfo property = FindProperty(instance.GetType(), name);
            Type type = property.PropertyType;

            object value = type.IsEnum
                ? Enum.Parse(type, text)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

            property.SetValue(instance, value);
        }
    }
}
