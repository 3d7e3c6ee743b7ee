// Stand-in for Xamarin.Forms (no registry serves it): the run-time XAML loader that InitializeComponent calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    /// <summary>
    /// Only Compile is defined here. Xamarin.Forms also has Skip = 1, and the enum is a set of
    /// flags.
    /// </summary>
    public enum XamlCompilationOptions { Compile = 2 }

    /// <summary>
    /// The option passed in is thrown away. In Xamarin.Forms the attribute keeps it in its
    /// XamlCompilationOptions property, and Compile makes the build compile the XAML ahead of time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        // The loader reads the XAML at run time either way.
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    // {StaticResource key}: the loader looks the key up in the resources of the elements around it.
    [ContentProperty("Key")]
    public sealed class StaticResourceExtension
    {
        /// <summary>
        /// In this stub the class does not implement IMarkupExtension, and only the loader's Finish
        /// resolves the key. In Xamarin.Forms, StaticResourceExtension is an IMarkupExtension that
        /// resolves the key itself in ProvideValue.
        /// </summary>
        public string Key { get; set; }
    }

    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, XElement>> documents = new Dictionary<Assembly, Dictionary<string, XElement>>();

        // Builds the tree of the embedded .xaml whose x:Class is CALLINGTYPE on VIEW, and fills VIEW's name scope.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType) where TXaml : Element
        {
            var xaml = Document(callingType);
            view.names = new Dictionary<string, object>();
            new XamlLoader(view, callingType.Assembly, view.names).Fill(view, xaml, new Scope(view, null));
            return view;
        }

        static XElement Document(Type type)
        {
            lock (documents)
            {
                if (!documents.TryGetValue(type.Assembly, out var byClass))
                {
                    byClass = new Dictionary<string, XElement>();
                    foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                        using (var stream = type.Assembly.GetManifestResourceStream(name))
                        {
                            var root = XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
                            var cls = (string)root.Attribute(XamlLoader.X + "Class");
                            if (cls != null)
                                byClass[cls] = root;
                        }
                    documents[type.Assembly] = byClass;
                }
                return byClass.TryGetValue(type.FullName, out var xaml) ? xaml : throw new FileNotFoundException("No embedded XAML has x:Class " + type.FullName);
            }
        }
    }

    // The objects being built, innermost first: where StaticResource looks.
    sealed record Scope(object Object, Scope Outer);

    sealed class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace FormsNamespace = "http://xamarin.com/schemas/2014/forms";

        readonly object root;
        readonly Assembly local;
        readonly Dictionary<string, object> names;

        public XamlLoader(object root, Assembly local, Dictionary<string, object> names)
        {
            this.root = root;
            this.local = local;
            this.names = names;
        }

        public void Fill(object target, XElement node, Scope scope)
        {
            foreach (var attribute in node.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name.Namespace == X)
                {
                    if (attribute.Name.LocalName == "Name" && names != null)
                        names[attribute.Value] = target;
                    continue;
                }
                try
                {
                    SetAttribute(target, node, attribute, scope);
                }
                catch (Exception e) when (!(e is XmlException))
                {
                    throw Error(attribute, $"{attribute.Name.LocalName}=\"{attribute.Value}\": {e.Message}", e);
                }
            }
            foreach (var child in node.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, scope), child);
                    continue;
                }
                var owner = Type(child.Name.Namespace, child.Name.LocalName.Substring(0, dot), child);
                var name = child.Name.LocalName.Substring(dot + 1);
                var values = child.Elements().Select(e => (Value: Create(e, scope), Node: e)).ToList();
                if (owner.IsInstanceOfType(target))
                    foreach (var value in values)
                        SetOrAdd(target, Reflect.Property(target.GetType(), name), value.Value, value.Node);
                else if (values.Count == 1)
                    ((BindableObject)target).SetValue(Attached(owner, name, child), values[0].Value);
            }
        }

        object Create(XElement node, Scope scope)
        {
            var type = Type(node.Name.Namespace, node.Name.LocalName, node);
            if (type == typeof(DataTemplate))
            {
                // The content is made per use, later; its names stay out of the page's name scope.
                var content = node.Elements().Single();
                var inner = new XamlLoader(root, local, null);
                return new DataTemplate(() => inner.Create(content, scope));
            }
            var created = Activator.CreateInstance(type);
            Fill(created, node, new Scope(created, scope));
            return Finish(created, scope, node);
        }

        object Finish(object created, Scope scope, XObject at)
        {
            if (created is StaticResourceExtension resource)
            {
                for (; scope != null; scope = scope.Outer)
                    if ((scope.Object as Element)?.resources is ResourceDictionary found && found.TryGetValue(resource.Key, out var value))
                        return value;
                if (Application.Current?.resources?.TryGetValue(resource.Key, out var global) == true)
                    return global;
                throw Error(at, "No resource has the key " + resource.Key);
            }
            // Extensions get a null service provider here. The Xamarin.Forms loader passes a
            // service provider that can give the target object and property, the root and the XAML
            // line info.
            return created is IMarkupExtension extension ? extension.ProvideValue(null) : created;
        }

        void AddContent(object target, object value, XElement node)
        {
            if (target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true) is ContentPropertyAttribute content)
                SetOrAdd(target, Reflect.Property(target.GetType(), content.Name), value, node);
            else
                Add(target, value, node);
        }

        // Sets the property, or adds to the collection it holds when the value is no such collection.
        void SetOrAdd(object target, PropertyInfo property, object value, XElement node)
        {
            if (property == null)
                throw Error(node, $"{target.GetType().Name} has no such property");
            var current = property.GetValue(target);
            if (current != null && value != null && !property.PropertyType.IsInstanceOfType(value))
                Add(current, value, node);
            else
                property.SetValue(target, value is string text ? Convert(text, property.PropertyType) : value);
        }

        // A resource dictionary takes the value under its x:Key; another collection through its Add.
        static void Add(object collection, object value, XElement node)
        {
            if (collection is ResourceDictionary dictionary)
            {
                dictionary[(string)node.Attribute(X + "Key")] = value;
                return;
            }
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add == null)
                throw Error(node, $"{collection.GetType().Name} takes no {value?.GetType().Name}");
            add.Invoke(collection, new[] { value });
        }

        void SetAttribute(object target, XElement node, XAttribute attribute, Scope scope)
        {
            var name = attribute.Name.LocalName;
            var ns = attribute.Name.Namespace == XNamespace.None ? node.GetDefaultNamespace() : attribute.Name.Namespace;
            var dot = name.IndexOf('.');
            if (dot >= 0)
            {
                var property = Attached(Type(ns, name.Substring(0, dot), node), name.Substring(dot + 1), node);
                Set((BindableObject)target, property, Value(attribute.Value, property.ReturnType, node, scope));
                return;
            }
            var type = target.GetType();
            var e = type.GetEvent(name);
            if (e != null)
            {
                e.AddEventHandler(target, Handler(e.EventHandlerType, attribute.Value) ?? throw new MissingMethodException(root.GetType().Name, attribute.Value));
                return;
            }
            var clr = Reflect.Property(type, name) ?? throw new MissingMemberException(type.Name, name);
            var value = Value(attribute.Value, clr.PropertyType, node, scope);
            if (value is Binding)
                Set((BindableObject)target, Reflect.Bindable(type, name) ?? throw new MissingFieldException(type.Name, name + "Property"), value);
            else
                clr.SetValue(target, value);
        }

        static void Set(BindableObject target, BindableProperty property, object value)
        {
            if (value is Binding binding)
                target.SetBinding(property, binding);
            else
                target.SetValue(property, value);
        }

        static BindableProperty Attached(Type owner, string name, XObject at)
            => Reflect.Bindable(owner, name) ?? throw Error(at, $"{owner.Name} has no attached property {name}");

        // A method of the root object of that name whose parameters fit the event (contravariantly).
        Delegate Handler(Type delegateType, string method)
        {
            for (var type = root.GetType(); type != null; type = type.BaseType)
                foreach (var candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == method && Delegate.CreateDelegate(delegateType, root, candidate, false) is Delegate handler)
                        return handler;
            return null;
        }

        object Value(string text, Type type, XElement node, Scope scope)
        {
            if (!text.StartsWith("{"))
                return Convert(text, type);
            int at = 0;
            return Markup(text, ref at, node, scope);
        }

        // {Name positional, Key=value, Key={Nested ...}}
        object Markup(string text, ref int at, XElement node, Scope scope)
        {
            at++;
            var start = at;
            while (at < text.Length && !char.IsWhiteSpace(text[at]) && text[at] != '}')
                at++;
            var typeName = text.Substring(start, at - start);
            var colon = typeName.IndexOf(':');
            var ns = colon < 0 ? node.GetDefaultNamespace() : node.GetNamespaceOfPrefix(typeName.Substring(0, colon));
            var extension = Activator.CreateInstance(Type(ns, typeName.Substring(colon + 1), node));
            while (at < text.Length)
            {
                while (char.IsWhiteSpace(text[at]) || text[at] == ',')
                    at++;
                if (text[at] == '}')
                {
                    at++;
                    break;
                }
                string key = null;
                object value;
                if (text[at] == '{')
                    value = Markup(text, ref at, node, scope);
                else
                {
                    start = at;
                    while (text[at] != ',' && text[at] != '}' && text[at] != '=')
                        at++;
                    value = text.Substring(start, at - start).Trim();
                    if (text[at] == '=')
                    {
                        key = (string)value;
                        at++;
                        while (char.IsWhiteSpace(text[at]))
                            at++;
                        if (text[at] == '{')
                            value = Markup(text, ref at, node, scope);
                        else
                        {
                            start = at;
                            while (text[at] != ',' && text[at] != '}')
                                at++;
                            value = text.Substring(start, at - start).Trim();
                        }
                    }
                }
                key = key ?? extension.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
                var property = Reflect.Property(extension.GetType(), key) ?? throw new MissingMemberException(extension.GetType().Name, key);
                property.SetValue(extension, value is string s ? Convert(s, property.PropertyType) : value);
            }
            return Finish(extension, scope, node);
        }

        // The type NAME of the XML namespace NS (or NAME + "Extension").
        Type Type(XNamespace ns, string name, XObject at)
        {
            string clr;
            Assembly assembly;
            // Only the Forms namespace and clr-namespace URIs resolve. Any type under the XAML
            // 2009 namespace, such as x:Static, x:Type, x:Null or x:Reference, ends in the
            // unknown-namespace error. Xamarin.Forms supports those markup extensions.
            if (ns == FormsNamespace)
            {
                assembly = typeof(Element).Assembly;
                clr = "Xamarin.Forms";
            }
            else if (ns.NamespaceName.StartsWith("clr-namespace:"))
            {
                var parts = ns.NamespaceName.Substring("clr-namespace:".Length).Split(';');
                clr = parts[0];
                var assemblyName = parts.Skip(1).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring("assembly=".Length);
                assembly = assemblyName == null ? local : Assembly.Load(new AssemblyName(assemblyName));
            }
            else
                throw Error(at, "Unknown XML namespace " + ns);
            foreach (var candidate in new[] { name + "Extension", name })
            {
                var type = assembly.GetType(clr + "." + candidate) ?? (ns == FormsNamespace ? assembly.GetType("Xamarin.Forms.Xaml." + candidate) : null);
                if (type != null)
                    return type;
            }
            throw Error(at, $"No type {name} in {clr} ({assembly.GetName().Name})");
        }

        // An attribute's text as TYPE: colours, thickness, layout options, grid lengths, rectangles, named sizes, images...
        static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var invariant = CultureInfo.InvariantCulture;
            double[] Numbers() => text.Split(',').Select(n => double.Parse(n, invariant)).ToArray();
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if ((type == typeof(double) || type == typeof(Font)) && char.IsLetter(text[0]) && Enum.TryParse(text, out NamedSize size))
                return type == typeof(Font) ? new Font(Device.GetNamedSize(size)) : (object)Device.GetNamedSize(size);
            if (type == typeof(Color))
            {
                if (text.StartsWith("#"))
                    return Color.FromHex(text);
                var known = System.Drawing.Color.FromName(text);
                if (!known.IsKnownColor)
                    throw new FormatException("Unknown colour " + text);
                return new Color(known.R / 255.0, known.G / 255.0, known.B / 255.0, known.A / 255.0);
            }
            if (type == typeof(Thickness))
            {
                var n = Numbers();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Rectangle))
            {
                var n = Numbers();
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                    return GridLength.Auto;
                if (text.EndsWith("*"))
                    return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star);
                return new GridLength(double.Parse(text, invariant));
            }
            // Every non-empty text becomes a file source here, so an absolute http URL is also
            // treated as a file name. The Xamarin.Forms image source converter turns absolute
            // non-file URIs into a URI image source.
            if (typeof(ImageSource).IsAssignableFrom(type))
                return text.Length == 0 ? null : new FileImageSource { File = text };
            var named = type.GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            if (named != null && named.PropertyType == type)
                return named.GetValue(null);
            return System.Convert.ChangeType(text, type, invariant);
        }

        /// <summary>
        /// Parse failures surface as XmlException, prefixed with the document's x:Class.
        /// Xamarin.Forms reports XAML errors as XamlParseException instead.
        /// </summary>
        static XmlException Error(XObject at, string message, Exception inner = null)
        {
            var line = (IXmlLineInfo)at;
            var file = (string)at.Document?.Root?.Attribute(X + "Class");
            return new XmlException($"{file}: {message}", inner, line.LineNumber, line.LinePosition);
        }
    }
}
