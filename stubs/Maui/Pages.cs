// Stands in for MAUI's application, window, pages and navigation (Microsoft.Maui.Controls: Application, Window, Page,
// ContentPage, NavigationPage, Shell with FlyoutItem/ShellContent/MenuItem, INavigation, DisplayAlert/DisplayPromptAsync).
// What a page shows and asks goes to the console host (Maui.Host.ConsoleHost).
using Maui.Host;

namespace Microsoft.Maui
{
    public interface IApplication { }
    public interface IActivationState { }
    public interface IPlatformApplication
    {
        static IPlatformApplication Current { get; set; }
        IServiceProvider Services { get; }
        IApplication Application { get; }
    }
}

namespace Microsoft.Maui.Controls
{
    public class Application : Element, IApplication
    {
        Page mainPage;
        ResourceDictionary resources;
        internal readonly List<Window> windows = new();

        public Application() { Current = this; }
        public static Application Current { get; set; }
        public IReadOnlyList<Window> Windows => windows;
        public ResourceDictionary Resources { get => resources ??= new(); set => resources = value; }

        public Page MainPage
        {
            get => windows.Count > 0 ? windows[0].Page : mainPage;
            set { mainPage = value; if (windows.Count > 0) windows[0].Page = value; }
        }

        protected internal virtual Window CreateWindow(IActivationState activationState) => new(mainPage);

        internal Window OpenWindow()
        {
            var w = CreateWindow(null);
            windows.Add(w);
            mainPage = w.Page;
            return w;
        }

        public void Quit() => ConsoleHost.Current?.OnQuit();
        protected virtual void OnStart() { }
        internal void SendStart() => OnStart();
    }

    /// <summary>The screen: the root page, the pages pushed over it, the modal pages, and the one shown.</summary>
    public class Window : Element
    {
        Page page;
        internal readonly List<Page> Stack = new(), Modal = new();
        internal Page Shown;
        internal bool Active;

        public Window() { }
        public Window(Page page) { Page = page; }

        public Page Page
        {
            get => page;
            set
            {
                page = value;
                Stack.Clear(); Modal.Clear();
                if (value is Shell s) s.EnsureCurrent();
                Refresh();
            }
        }

        internal Page Top => Modal.Count > 0 ? Modal[^1] : Stack.Count > 0 ? Stack[^1]
            : page is Shell s ? s.CurrentPage : page is NavigationPage n ? n.RootPage : page;

        internal void Refresh()
        {
            if (!Active) return;
            var top = Top;
            if (top == Shown) return;
            var old = Shown;
            Shown = top;
            if (old != null) { old.SendDisappearing(); old.SendUnloaded(); }
            if (top == null) return;
            ConsoleHost.Current?.Attach(top);
            top.SendAppearing();
            if (Shown == top) top.SendLoaded();
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
        void RemovePage(Page page);
    }

    /// <summary>One navigation for the app's one window, as every page's Navigation.</summary>
    internal sealed class WindowNavigation : INavigation
    {
        public static readonly WindowNavigation Instance = new();
        static Window W => Application.Current?.Windows.FirstOrDefault() ?? throw new InvalidOperationException("No window");

        public IReadOnlyList<Page> NavigationStack =>
            W.Stack.Prepend(W.Page is Shell s ? s.CurrentPage : W.Page is NavigationPage n ? n.RootPage : W.Page).ToList();
        public IReadOnlyList<Page> ModalStack => W.Modal.ToList();

        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated)
        {
            var w = W;
            if (w.Page is not (Shell or NavigationPage))
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            w.Stack.Add(page);
            w.Refresh();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            var w = W;
            if (w.Stack.Count == 0) return Task.FromResult<Page>(null);
            var p = w.Stack[^1];
            w.Stack.RemoveAt(w.Stack.Count - 1);
            w.Refresh();
            return Task.FromResult(p);
        }

        public Task PushModalAsync(Page page) { W.Modal.Add(page); W.Refresh(); return Task.CompletedTask; }

        public Task<Page> PopModalAsync()
        {
            var w = W;
            if (w.Modal.Count == 0) return Task.FromResult<Page>(null);
            var p = w.Modal[^1];
            w.Modal.RemoveAt(w.Modal.Count - 1);
            w.Refresh();
            return Task.FromResult(p);
        }

        public void RemovePage(Page page)
        {
            if (W.Stack.Remove(page)) W.Refresh();
        }
    }

    public class Page : VisualElement
    {
        public Page() { ToolbarItems = new ElementList<ToolbarItem>(this); }
        public string Title { get => Get<string>(); set => Set(value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public INavigation Navigation => WindowNavigation.Instance;
        public event EventHandler Appearing, Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        public bool SendBackButtonPressed() => OnBackButtonPressed();
        internal void SendAppearing() { OnAppearing(); Appearing?.Invoke(this, EventArgs.Empty); }
        internal void SendDisappearing() { OnDisappearing(); Disappearing?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// The title and message go to the console host, and the task is already complete when
        /// returned. In MAUI the task completes only when the user dismisses the alert. The cancel
        /// text is ignored.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            ConsoleHost.Show(title, message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A typed reply counts as accept when it is one of the yes-like words listed or equals the
        /// accept text, ignoring case. MAUI instead returns true only when the accept button is
        /// pressed.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var a = ConsoleHost.Ask(title, message)?.Trim().ToLowerInvariant();
            return Task.FromResult(a is "s" or "si" or "sí" or "y" or "yes" or "1" || a == accept?.ToLowerInvariant());
        }

        /// <summary>
        /// Only title and message are used. Accept, cancel, placeholder, maxLength, keyboard and
        /// initialValue are all ignored, and the result is whatever the console host returns.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
            => Task.FromResult(ConsoleHost.Ask(title, message));

        internal View TitleView => GetStored("Shell.TitleView") as View;
        internal override IEnumerable<BindableObject> LogicalKids() => base.LogicalKids().Concat(ToolbarItems).Append(TitleView);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public View Content { get => Get<View>(); set { Set(value); Adopt(value); } }
        internal override IEnumerable<BindableObject> LogicalKids() => base.LogicalKids().Append(Content);
    }

    public class NavigationPage : Page
    {
        public NavigationPage() { }
        public NavigationPage(Page root) { RootPage = root; }
        public Page RootPage { get; private set; }
        /// <summary>
        /// Gives the top page of the first window, which may be a modal page. In MAUI, CurrentPage
        /// is the top of this NavigationPage's own stack.
        /// </summary>
        public Page CurrentPage => Application.Current?.Windows.FirstOrDefault()?.Top ?? RootPage;
    }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location) { Location = new Uri(location, UriKind.RelativeOrAbsolute); }
        public Uri Location { get; }
        public static implicit operator ShellNavigationState(string location) => new(location);
    }

    public class BaseShellItem : Element
    {
        public string Title { get => Get<string>(); set => Set(value); }
        public string Route { get => Get<string>(); set => Set(value); }
        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
    }

    public enum FlyoutDisplayOptions { AsSingleItem, AsMultipleItems }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        public ShellItem() { Items = new ElementList<Element>(this); }
        public IList<Element> Items { get; }
        public FlyoutDisplayOptions FlyoutDisplayOptions { get; set; }
    }
    public class FlyoutItem : ShellItem { }
    public class TabBar : ShellItem { }

    [ContentProperty(nameof(Content))]
    public class ShellContent : BaseShellItem
    {
        internal Page Page;
        public DataTemplate ContentTemplate { get; set; }
        public object Content { get; set; }
        internal Page GetPage() => Page ??= Content as Page ?? (Page)ContentTemplate?.CreateContent();
    }

    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        string location = "//";
        public Shell() { Items = new ElementList<Element>(this); }
        public static Shell Current => Application.Current?.MainPage as Shell;
        public IList<Element> Items { get; }
        public object FlyoutHeader { get; set; }
        public object FlyoutFooter { get; set; }
        public ShellNavigationState CurrentState => new(location);
        internal ShellContent CurrentContent;
        internal Page CurrentPage;

        internal IEnumerable<ShellContent> Contents(bool visibleOnly) => Items
            .Where(i => !visibleOnly || i is not BaseShellItem b || b.IsVisible)
            .SelectMany(i => i is ShellItem si ? si.Items.OfType<ShellContent>() : i is ShellContent c ? [c] : [])
            .Where(c => !visibleOnly || c.IsVisible);

        internal void EnsureCurrent()
        {
            if (CurrentContent == null && Contents(true).FirstOrDefault() is { } c) Select(c);
        }

        internal void Select(ShellContent content)
        {
            var w = Application.Current?.Windows.FirstOrDefault(x => x.Page == this);
            w?.Stack.Clear();
            CurrentContent = content;
            var all = Contents(false).ToList();
            location = "//" + (content.Route ?? "D_FAULT_ShellContent" + all.IndexOf(content));
            CurrentPage = content.GetPage();
            w?.Refresh();
        }

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true);
        public Task GoToAsync(ShellNavigationState state, bool animate)
        {
            var route = state.Location.OriginalString;
            // Only ".." and a route that, with leading and trailing slashes removed, equals some
            // ShellContent's Route (ignoring case) are understood. MAUI also handles query strings
            // and routes registered with Routing.RegisterRoute. The animate argument is ignored.
            if (route == "..") return Navigation.PopAsync();
            var name = route.Trim('/');
            var target = Contents(false).FirstOrDefault(c => string.Equals(c.Route, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"unable to figure out route for: {route}", nameof(state));
            Select(target);
            return Task.CompletedTask;
        }
    }
}
