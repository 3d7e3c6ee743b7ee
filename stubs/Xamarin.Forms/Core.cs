// Stand-in for Xamarin.Forms (no registry serves it): bindable objects, bindings, the element tree and the services.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface IPlatformServices
    {
        string RuntimePlatform { get; }
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);
        Task DisplayAlert(Page page, string title, string message, string cancel);
        Task<string> DisplayActionSheet(Page page, string title, string cancel, string destruction, string[] buttons);
    }
}

namespace Xamarin.Forms
{
    /// <summary>
    /// Only OneWay exists here, where Xamarin.Forms also has Default, TwoWay, OneWayToSource and
    /// OneTime; no binding here ever writes back to its source.
    /// </summary>
    public enum BindingMode { OneWay }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        internal BindingPropertyChangedDelegate Changed { get; }

        BindableProperty(string name, Type returnType, object defaultValue, BindingPropertyChangedDelegate changed)
        {
            PropertyName = name;
            ReturnType = returnType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            Changed = changed;
        }

        // Also for attached properties (Grid.Row, ...): the loader finds them by name as fields <Name>Property.
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            // declaringType is ignored here and the default value is not checked against
            // returnType, whereas Xamarin.Forms keeps the declaring type and rejects a default of
            // the wrong type.
            return new BindableProperty(propertyName, returnType, defaultValue, propertyChanged);
        }

        public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter,
            TPropertyType defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay) where TDeclarer : BindableObject
        {
            var name = ((MemberExpression)getter.Body).Member.Name;
            return Create(name, typeof(TPropertyType), typeof(TDeclarer), defaultValue);
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    // One-way: the target follows Path on its BindingContext and the context's PropertyChanged.
    [ContentProperty("Path")]
    public class Binding
    {
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
    }

    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        INotifyPropertyChanged watched;
        object source;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        string[] Parts => string.IsNullOrEmpty(binding.Path) || binding.Path == "." ? new string[0] : binding.Path.Split('.');

        public void Apply(object context)
        {
            if (watched != null)
                watched.PropertyChanged -= OnSourceChanged;
            source = context;
            watched = source as INotifyPropertyChanged;
            if (watched != null)
                watched.PropertyChanged += OnSourceChanged;
            Update();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the path's first segment is watched, so a binding to a.b does not
            // update when the object held in a changes its b; Xamarin.Forms listens along the
            // whole path.
            if (string.IsNullOrEmpty(e.PropertyName) || Parts.FirstOrDefault() == e.PropertyName)
                Update();
        }

        void Update()
        {
            if (source == null)
            {
                target.SetValue(property, property.DefaultValue);
                return;
            }
            object value = source;
            foreach (var part in Parts)
                value = value == null ? null : Reflect.Property(value.GetType(), part)?.GetValue(value);
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, null, CultureInfo.CurrentUICulture);
            else if (value != null && property.ReturnType == typeof(string))
                value = value.ToString();
            target.SetValue(property, value);
        }
    }

    static class Reflect
    {
        // The most derived property of that name (a `new` property hides its base's).
        public static PropertyInfo Property(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            return null;
        }

        public static BindableProperty Bindable(Type type, string name)
        {
            return type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        object bindingContext;
        bool ownContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                ownContext = true;
                ChangeContext(value);
            }
        }

        internal void SetInheritedBindingContext(object value)
        {
            if (!ownContext)
                ChangeContext(value);
        }

        void ChangeContext(object value)
        {
            if (ReferenceEquals(bindingContext, value))
                return;
            bindingContext = value;
            foreach (var binding in bindings.Values.ToList())
                binding.Apply(value);
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        public object GetValue(BindableProperty property)
        {
            return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        /// <summary>
        /// A value set directly stays only until the next update of a binding on the same property,
        /// which overwrites it; Xamarin.Forms removes a one-way binding when the value is set
        /// directly.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            var old = GetValue(property);
            if (Equals(old, value))
                return;
            values[property] = value;
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, Binding binding)
        {
            var expression = new BindingExpression(this, targetProperty, binding);
            bindings[targetProperty] = expression;
            expression.Apply(bindingContext);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class Element : BindableObject
    {
        readonly List<Element> parented = new List<Element>();
        Element parent;
        internal ResourceDictionary resources;
        internal Dictionary<string, object> names;

        // Setting it lets the element inherit the parent's BindingContext unless it has its own.
        public Element Parent
        {
            get { return parent; }
            set
            {
                if (parent == value)
                    return;
                parent?.parented.Remove(this);
                parent = value;
                parent?.parented.Add(this);
                SetInheritedBindingContext(value?.BindingContext);
                OnPropertyChanged();
            }
        }

        // By default the elements whose Parent is this one, in the order they got it.
        public virtual IEnumerable<Element> LogicalChildren => parented;

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
                child.SetInheritedBindingContext(BindingContext);
        }

        // The propertyChanged of a property that holds one child element (Content, View, Root).
        internal static void Reparent(BindableObject parent, object oldChild, object newChild)
        {
            if (oldChild is Element old)
                old.Parent = null;
            if (newChild is Element child)
                child.Parent = (Element)parent;
        }

        internal static IEnumerable<Element> One(Element child) => child == null ? new Element[0] : new[] { child };

        // Looks the name up in the name scope of the nearest XAML root at or above this element.
        public T FindByName<T>(string name)
        {
            for (var element = this; element != null; element = element.parent)
                if (element.names != null)
                    return element.names.TryGetValue(name, out var found) ? (T)found : default(T);
            return default(T);
        }
    }

    // A list whose items get the owner as their Parent.
    sealed class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        public ElementCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Parent = null;
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                item.Parent = null;
        }
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }

        public object CreateContent() => loadTemplate();
    }

    public class Command : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public Command(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        // Nothing here changes whether a command can execute.
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;
        public void Execute(object parameter) => execute();
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        // The first [assembly: Dependency(typeof(X))] of the loaded assemblies whose X implements T; one instance per T.
        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                if (instances.TryGetValue(typeof(T), out var found))
                    return (T)found;
                var implementor = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Xamarin.Forms"))
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor).FirstOrDefault(typeof(T).IsAssignableFrom);
                if (implementor == null)
                    return null;
                var instance = Activator.CreateInstance(implementor, true);
                instances[typeof(T)] = instance;
                return (T)instance;
            }
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Subscriber;
            public string Message;
            public Type SenderType, ArgsType;
            public Action<object, object> Callback;
        }

        /// <summary>
        /// Subscribers are held by strong references until they unsubscribe, so none is collected
        /// while subscribed; Xamarin.Forms holds them through weak references.
        /// </summary>
        static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Send(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Send(sender, message, typeof(TSender), typeof(TArgs), args);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, (s, a) => callback((TSender)s));

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) => callback((TSender)s, (TArgs)a));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        static void Add(object subscriber, string message, Type senderType, Type argsType, Action<object, object> callback)
        {
            lock (subscriptions)
                subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = senderType, ArgsType = argsType, Callback = callback });
        }

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == senderType && s.ArgsType == argsType);
        }

        static void Send(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Subscription> matching;
            lock (subscriptions)
                matching = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType).ToList();
            foreach (var subscription in matching)
                subscription.Callback(sender, args);
        }
    }

    public enum TargetPlatform { Other, iOS, Android, WinPhone }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        // Set by the platform (Forms.Init).
        public static IPlatformServices PlatformServices { get; set; }

        public static string RuntimePlatform => PlatformServices?.RuntimePlatform;

        public static TargetPlatform OS => RuntimePlatform == Android ? TargetPlatform.Android : RuntimePlatform == iOS ? TargetPlatform.iOS : TargetPlatform.Other;

        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
            return OS == TargetPlatform.iOS ? iOS : OS == TargetPlatform.Android ? Android : WinPhone;
        }

        /// <summary>
        /// Before Forms.Init sets PlatformServices, the action runs at once on the calling thread
        /// here and StartTimer below runs on the thread pool; Xamarin.Forms throws instead.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (PlatformServices != null)
                PlatformServices.BeginInvokeOnMainThread(action);
            else
                action();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (PlatformServices != null)
                PlatformServices.StartTimer(interval, callback);
            else
                Task.Run(async () =>
                {
                    do
                        await Task.Delay(interval);
                    while (callback());
                });
        }

        /// <summary>
        /// Fixed sizes for every platform and view: Micro 10, Medium 17, and Default, Small and
        /// Large all 22; Xamarin.Forms asks the platform and tells Small from Large.
        /// </summary>
        internal static double GetNamedSize(NamedSize size)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                default: return 22;
            }
        }
    }
}
