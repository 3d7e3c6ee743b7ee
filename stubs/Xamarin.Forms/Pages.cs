// Stand-in for Xamarin.Forms (no registry serves it): pages, navigation and the application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PopToRootAsync();
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public interface IConfigPlatform
    {
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page));

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        // The NavigationPage this page is in (or is); null outside one.
        public INavigation Navigation
        {
            get
            {
                // In Xamarin.Forms every page has a non-null Navigation, even outside a
                // NavigationPage. This stub walks up the parents and returns null when none of
                // them is a NavigationPage, so a PushAsync call through such a page throws
                // NullReferenceException here.
                for (Element element = this; element != null; element = element.Parent)
                    if (element is NavigationPage navigation)
                        return navigation;
                return null;
            }
        }

        // Answered by the user through the platform; at once without one.
        public Task DisplayAlert(string title, string message, string cancel)
            => Device.PlatformServices?.DisplayAlert(this, title, message, cancel) ?? Task.CompletedTask;

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Device.PlatformServices?.DisplayActionSheet(this, title, cancel, destruction, buttons) ?? Task.FromResult<string>(null);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        public virtual void SendAppearing() => OnAppearing();
        public virtual void SendDisappearing() => OnDisappearing();

        // Android's back button: true when the page handled it.
        public virtual bool SendBackButtonPressed() => false;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: Reparent);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren => One(Content);
    }

    // Keeps the page stack; pages appear and disappear while the NavigationPage itself is shown.
    public class NavigationPage : Page, INavigation
    {
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.Create("BackButtonTitle", typeof(string), typeof(NavigationPage));

        readonly List<Page> stack = new List<Page>();
        bool shown;

        public NavigationPage(Page root) { PushAsync(root); }

        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        public Page CurrentPage => stack.LastOrDefault();
        public IEnumerable<Page> Pages => stack;
        public IReadOnlyList<Page> NavigationStack => stack;
        public override IEnumerable<Element> LogicalChildren => stack;

        public event EventHandler<NavigationEventArgs> Popped;

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when the pushed page already has a
        /// parent. This stub has no such check: it accepts any page, even one already on the stack,
        /// adds it again and re-parents it to this NavigationPage.
        /// </summary>
        public Task PushAsync(Page page)
        {
            if (shown)
                CurrentPage?.SendDisappearing();
            stack.Add(page);
            page.Parent = this;
            OnPropertyChanged(nameof(CurrentPage));
            if (shown)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        void Pop()
        {
            var page = CurrentPage;
            if (shown)
                page.SendDisappearing();
            Remove(page);
            if (shown)
                CurrentPage.SendAppearing();
        }

        // Only the top page disappears and the root appears; Popped is raised for each page taken off, top first.
        public Task PopToRootAsync()
        {
            if (stack.Count < 2)
                return Task.CompletedTask;
            if (shown)
                CurrentPage.SendDisappearing();
            while (stack.Count > 1)
                Remove(CurrentPage);
            if (shown)
                CurrentPage.SendAppearing();
            return Task.CompletedTask;
        }

        void Remove(Page page)
        {
            stack.Remove(page);
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            Popped?.Invoke(this, new NavigationEventArgs(page));
        }

        public override void SendAppearing()
        {
            shown = true;
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
            shown = false;
        }

        public override bool SendBackButtonPressed()
        {
            if (stack.Count < 2)
                return false;
            Pop();
            return true;
        }
    }

    public class Application : Element
    {
        Page mainPage;

        // A new application takes the screen: the previous one's page leaves it.
        public Application()
        {
            Current?.MainPage?.SendDisappearing();
            Current = this;
        }

        public static Application Current { get; private set; }

        // Setting it makes the old page disappear and the new one appear (on the screen: the current application's).
        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                if (mainPage == value)
                    return;
                var old = mainPage;
                if (Current == this)
                    old?.SendDisappearing();
                if (old != null)
                    old.Parent = null;
                mainPage = value;
                if (value != null)
                    value.Parent = this;
                OnPropertyChanged();
                if (Current == this)
                    value?.SendAppearing();
            }
        }

        public override IEnumerable<Element> LogicalChildren => One(mainPage);

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty SafeAreaInsetsProperty = BindableProperty.Create("SafeAreaInsets", typeof(Thickness), typeof(Page));

        // iOS's notch insets: none on this platform.
        public static Thickness SafeAreaInsets(this IPlatformElementConfiguration<iOS, Forms.Page> config)
            => (Thickness)config.Element.GetValue(SafeAreaInsetsProperty);
    }
}
