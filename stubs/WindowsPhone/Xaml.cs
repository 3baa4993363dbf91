// Stand-in for the Windows Phone runtime's XAML reader: builds an app's embedded view into objects.
// Elements come from the presentation xmlns and each clr-namespace, x:Name registers a name, events
// are wired to the component's method of that name, {Binding Path} follows the DataContext one way,
// and property elements are set or filled. A text's Foreground is kept as the colour's text; layout,
// fonts, other colours and {StaticResource} are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentation = { "System.Windows", "System.Windows.Controls", "System.Windows.Media" };

        // "/Assembly;component/View.xaml" names a view of that assembly, "/View.xaml" one of the app's.
        internal static XElement Read(Uri uri)
        {
            string path = uri.OriginalString.Split('?')[0];
            Assembly assembly = Application.Current.GetType().Assembly;
            int component = path.IndexOf(";component/");
            if (component > 0)
            {
                string name = path.Substring(1, component - 1);
                assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == name);
                path = path.Substring(component + ";component".Length);
            }
            using (Stream view = assembly.GetManifestResourceStream(path.TrimStart('/')))
            {
                return XElement.Load(view);
            }
        }

        internal static void Load(object component, Uri uri)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            if (component is FrameworkElement element)
            {
                element.Names = names;
            }
            List<Action> bindings = new List<Action>();
            fill(component, Read(uri), component, names, bindings);
            bindings.ForEach(bind => bind());
        }

        // A list row: the template's view with names of its own and the item as its DataContext.
        internal static FrameworkElement Row(DataTemplate template, object item, FrameworkElement list)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            List<Action> bindings = new List<Action>();
            FrameworkElement row = (FrameworkElement)build(template.Content, template.Component, names, bindings);
            row.Names = names;
            row.Parent = list;
            row.DataContext = item;
            bindings.ForEach(bind => bind());
            return row;
        }

        static object build(XElement xml, object component, Dictionary<string, object> names, List<Action> bindings)
        {
            object target = Activator.CreateInstance(typeOf(xml.Name.Namespace, xml.Name.LocalName));
            if (target is DataTemplate template)
            {
                template.Content = xml.Elements().First();
                template.Component = component;
            }
            else
            {
                fill(target, xml, component, names, bindings);
            }
            return target;
        }

        static void fill(object target, XElement xml, object component, Dictionary<string, object> names, List<Action> bindings)
        {
            foreach (XAttribute attribute in xml.Attributes())
            {
                string name = attribute.Name.LocalName;
                string value = attribute.Value;
                if (attribute.Name == X + "Name")
                {
                    names[value] = target;
                    if (target is FrameworkElement element)
                    {
                        element.Name = value;
                    }
                }
                else if (attribute.Name.Namespace != XNamespace.None || name.Contains('.'))
                {
                    continue;
                }
                else if (target.GetType().GetEvent(name) is EventInfo e)
                {
                    MethodInfo handler = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new MissingMethodException(component.GetType().FullName, value);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                }
                else if (target.GetType().GetProperty(name) is PropertyInfo property && property.CanWrite)
                {
                    if (value.StartsWith("{Binding "))
                    {
                        string path = value.Substring("{Binding ".Length).TrimEnd('}').Trim();
                        // Bindings run only after the whole view is built, so each reads the
                        // DataContext as it stands then. Silverlight bindings also follow later
                        // DataContext changes; these never do. "{Binding}" with no path starts
                        // with "{" and is skipped here, whereas Silverlight binds it to the
                        // DataContext itself.
                        bindings.Add(() => bind((FrameworkElement)target, property, path));
                    }
                    else if (!value.StartsWith("{"))
                    {
                        property.SetValue(target, convert(value, property.PropertyType));
                    }
                }
            }
            foreach (XElement child in xml.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 1)
                {
                    add(target, build(child, component, names, bindings));
                    continue;
                }
                Type owner = typeOf(child.Name.Namespace, parts[0]);
                object[] values = child.Elements().Select(value => build(value, component, names, bindings)).ToArray();
                if (!owner.IsInstanceOfType(target))
                {
                    owner.GetMethod("Set" + parts[1]).Invoke(null, new[] { target, values[0] });
                }
                else if (owner.GetProperty(parts[1]).GetValue(target) is IList list)
                {
                    foreach (object value in values)
                    {
                        list.Add(value);
                    }
                }
                else
                {
                    owner.GetProperty(parts[1]).SetValue(target, values[0]);
                }
            }
        }

        static void add(object parent, object child)
        {
            if (child is FrameworkElement element)
            {
                element.Parent = parent as FrameworkElement;
            }
            if (parent is Panel panel)
            {
                panel.Children.Add((FrameworkElement)child);
            }
            else if (parent is ApplicationBar bar)
            {
                bar.Buttons.Add(child);
            }
            else if (parent is ContextMenu menu)
            {
                menu.Items.Add(child);
            }
            else
            {
                ((ContentControl)parent).Content = child;
            }
        }

        static void bind(FrameworkElement target, PropertyInfo property, string path)
        {
            object source = target.DataContext;
            if (source == null)
            {
                return;
            }
            // Only a single property name works here. A dotted path finds no property, so the
            // update throws, while Silverlight follows each step of the path.
            PropertyInfo sourceProperty = source.GetType().GetProperty(path);
            Action update = () => property.SetValue(target, convert(sourceProperty.GetValue(source), property.PropertyType));
            update();
            if (source is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == path)
                    {
                        update();
                    }
                };
            }
        }

        static Type typeOf(XNamespace xmlns, string name)
        {
            string uri = xmlns.NamespaceName;
            IEnumerable<string> spaces = uri.StartsWith("clr-namespace:") ? new[] { uri.Substring("clr-namespace:".Length).Split(';')[0] } : presentation;
            return spaces.Select(space => typeof(Xaml).Assembly.GetType(space + "." + name)).FirstOrDefault(type => type != null)
                ?? throw new TypeLoadException("No type for " + name + " in " + uri);
        }

        static object convert(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            string text = value.ToString();
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
