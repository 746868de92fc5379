// Stands in for the Android screen and MAUI's platform start: the console host (and test driver) that starts the app
// as Android does, runs all app work on one thread through a SynchronizationContext, draws the current page as text
// and turns console commands into touches, key presses and scans.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Maui.Host
{
    public sealed class ConsoleHost : IDisposable
    {
        internal static ConsoleHost Current;
        static readonly FieldInfo activeTasks = typeof(Task).GetField("s_currentActiveTasks", BindingFlags.NonPublic | BindingFlags.Static);
        readonly Func<MauiApp> createApp;
        readonly TextWriter echo;
        readonly TextReader input;
        readonly Queue<Action> queue = new();
        readonly object gate = new();
        readonly StringBuilder output = new();
        readonly Thread thread;
        readonly HashSet<string> appAssemblies = ["Maui", "CommunityToolkit.Mvvm", "MvvmHelpers", "Bluetooth"];
        readonly Dictionary<Type, bool> appTypes = new();
        readonly int firstTask = new Task(() => { }).Id;
        bool running, stopped, asking;
        internal int ops;
        Window window;

        public ConsoleHost(Func<MauiApp> createApp, TextWriter echo = null) : this(createApp, echo, null) { }

        ConsoleHost(Func<MauiApp> createApp, TextWriter echo, TextReader input)
        {
            Current?.Dispose();
            Current = this;
            // The handhelds run with the Spanish (Argentina) locale: dates are read day first.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-AR");
            this.createApp = createApp;
            this.echo = echo;
            this.input = input;
            appAssemblies.Add(createApp.Method.DeclaringType?.Assembly.GetName().Name ?? "");
            WeakReferenceMessenger.Default.Reset();
            Microsoft.Maui.Handlers.EntryHandler.Mapper.Actions.Clear(); // a new host is a new process: the app appends its mapping again
            VisualElement.FocusedElement = null;
            typeof(Task).GetField("s_asyncDebuggingEnabled", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, true);
            thread = new Thread(Loop) { IsBackground = true, Name = "MAUI main thread" };
            thread.Start();
            Post(Start);
            Settle();
        }

        /// <summary>Answers for the next questions and prompts (ASK); with none left a question is answered no and a prompt null.</summary>
        public Queue<string> Answers { get; } = new();
        /// <summary>The text of every ALERT and ASK so far.</summary>
        public List<string> Alerts { get; } = new();
        public bool Quitted { get; private set; }
        public Page CurrentPage => window?.Top;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        internal bool IsAppThread => Thread.CurrentThread == thread;

        public static void Run(Func<MauiApp> createApp, TextReader input, TextWriter output)
        {
            using var h = new ConsoleHost(createApp, output, input);
            string line;
            while (!h.Quitted && (line = input.ReadLine()) != null) h.Do(line);
        }

        /// <summary>Runs one console command, waits until the app's work has settled, returns what was printed.</summary>
        public string Do(string line)
        {
            if (Quitted) return "";
            lock (output) output.Clear();
            Post(() => Execute(line.Trim()));
            Settle();
            lock (output) return output.ToString();
        }

        public T Find<T>(string name) where T : class
            => All().Where(e => e.StyleId == name).OfType<T>().FirstOrDefault();

        public void Dispose()
        {
            lock (gate) { stopped = true; Monitor.PulseAll(gate); }
            if (Current == this) Current = null;
        }

        // ---- the app thread

        sealed class Pump(ConsoleHost host) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => host.Post(() => d(state));
            /// <summary>
            /// Unlike SynchronizationContext.Send, which runs the callback and returns only after
            /// it has finished, a call from another thread is merely queued here and returns
            /// without waiting.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { if (host.IsAppThread) d(state); else host.Post(() => d(state)); }
            /// <summary>
            /// The base SynchronizationContext does nothing in OperationStarted and
            /// OperationCompleted; this pump counts open async void methods in ops, which Settle
            /// waits on.
            /// </summary>
            public override void OperationStarted() => Interlocked.Increment(ref host.ops);
            public override void OperationCompleted() => Interlocked.Decrement(ref host.ops);
            /// <summary>
            /// The base class returns a new plain SynchronizationContext; this returns the same
            /// pump, so copies still post to the app thread.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class PlatformApp(IServiceProvider services) : IPlatformApplication
        {
            public IServiceProvider Services { get; } = services;
            public IApplication Application { get; set; }
        }

        internal void Post(Action action)
        {
            lock (gate)
            {
                if (stopped) return;
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Pump(this));
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped) Monitor.Wait(gate);
                    if (stopped) return;
                    next = queue.Dequeue();
                    running = true;
                }
                try { next(); }
                catch (Exception ex)
                {
                    Print("ERROR: " + ex.GetBaseException().Message);
                    Console.Error.WriteLine(ex);
                }
                finally { lock (gate) running = false; }
            }
        }

        /// <summary>Waits until nothing is queued, no async void is open and no async method of the app is pending.</summary>
        void Settle()
        {
            var deadline = DateTime.UtcNow + Timeout;
            int quiet = 0;
            while (DateTime.UtcNow < deadline)
            {
                bool idle;
                lock (gate) idle = stopped || queue.Count == 0 && !running;
                if (stopped) return;
                if (asking) deadline = DateTime.UtcNow + Timeout;
                if (idle && Volatile.Read(ref ops) <= 0 && !AppTasksPending()) { if (++quiet >= 3) return; }
                else quiet = 0;
                Thread.Sleep(5);
            }
            Console.Error.WriteLine($"ConsoleHost: the app did not settle within {Timeout.TotalSeconds} s");
        }

        bool AppTasksPending()
        {
            if (activeTasks?.GetValue(null) is not IDictionary tasks) return false;
            lock (tasks)
                foreach (Task t in tasks.Values)
                {
                    if (t.Id < firstTask) continue; // left over from an earlier host
                    var type = t.GetType();
                    if (!appTypes.TryGetValue(type, out var isApp))
                        appTypes[type] = isApp = type.IsGenericType && appAssemblies.Contains(type.GetGenericArguments()[^1].Assembly.GetName().Name);
                    if (isApp) return true;
                }
            return false;
        }

        void Start()
        {
            var mauiApp = createApp();
            var platform = new PlatformApp(mauiApp.Services);
            IPlatformApplication.Current = platform;
            var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            platform.Application = app;
            appAssemblies.Add(app.GetType().Assembly.GetName().Name);
            window = app.OpenWindow();
            window.Active = true;
            app.SendStart();
            window.Refresh();
        }

        // ---- what pages and the app call

        void Print(string text)
        {
            lock (output) output.AppendLine(text);
            echo?.WriteLine(text);
            echo?.Flush();
        }

        static string Join(string title, string message) => string.IsNullOrEmpty(title) ? message : string.IsNullOrEmpty(message) ? title : title + ": " + message;

        internal static void Show(string title, string message)
        {
            var text = Join(title, message);
            if (Current == null) { Console.WriteLine("ALERT: " + text); return; }
            Current.Alerts.Add(text);
            Current.Print("ALERT: " + text);
        }

        internal static string Ask(string title, string message)
        {
            var text = Join(title, message);
            if (Current == null) { Console.WriteLine("ASK: " + text); return null; }
            Current.Alerts.Add(text);
            Current.Print("ASK: " + text);
            if (Current.Answers.Count > 0) return Current.Answers.Dequeue();
            Current.asking = true;
            try { return Current.input?.ReadLine(); } finally { Current.asking = false; }
        }

        internal void OnQuit()
        {
            Print("QUIT");
            Quitted = true;
            lock (gate) { stopped = true; queue.Clear(); Monitor.PulseAll(gate); }
        }

        /// <summary>A page comes on screen: code-built controls get their field names, each Entry its handler.</summary>
        internal void Attach(Page page)
        {
            for (var t = page.GetType(); t != typeof(Page) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.GetValue(page) is Element e && e.StyleId == null) e.StyleId = f.Name;
            foreach (var entry in Tree(page).OfType<Entry>()) EnsureHandler(entry);
        }

        static EntryHandler EnsureHandler(Entry e) => e.Handler ?? new EntryHandler(e);

        // ---- the element tree

        static IEnumerable<Element> Tree(Element e)
        {
            if (e == null) yield break;
            yield return e;
            foreach (var k in e.LogicalKids().OfType<Element>())
                foreach (var d in Tree(k)) yield return d;
        }

        IEnumerable<Element> All()
        {
            var page = CurrentPage;
            var all = Tree(page);
            if (window?.Page is Shell s && s != page) all = all.Concat(s.Items.SelectMany(Tree));
            return all;
        }

        static bool Shown(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement { IsVisible: false } || e is BaseShellItem { IsVisible: false }) return false;
            return true;
        }

        static bool Enabled(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement { IsEnabled: false } || e is MenuItem { IsEnabled: false }) return false;
            return true;
        }

        static string TextOf(Element e) => e switch
        {
            Button b => b.Text, Label l => l.Text, MenuItem m => m.Text, BaseShellItem i => i.Title, _ => null
        };

        /// <summary>A control by x:Name, else by its text, else by its type name; NAME#i looks inside list item i.</summary>
        Element Lookup(string name)
        {
            IEnumerable<Element> scope = All();
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name[(hash + 1)..], out var index))
            {
                name = name[..hash];
                scope = Tree(CurrentPage).OfType<ItemsView>().Where(Shown).Where(l => index < l.ItemViews.Count).SelectMany(l => Tree(l.ItemViews[index]));
            }
            var list = scope.ToList();
            foreach (var test in new Func<Element, bool>[] { e => e.StyleId == name, e => TextOf(e) == name, e => e.GetType().Name == name })
            {
                var found = list.Where(test).OrderBy(e => Shown(e) ? 0 : 1).FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }

        T Need<T>(string name) where T : class
        {
            var e = Lookup(name);
            if (e is T t)
            {
                if (!Shown(e)) Print($"ERROR: {name} is not visible");
                else if (!Enabled(e)) Print($"ERROR: {name} is not enabled");
                else return t;
                return null;
            }
            Print(e == null ? $"ERROR: no control {name}" : $"ERROR: {name} is a {e.GetType().Name}");
            return null;
        }

        static (string, string) Split(string s)
        {
            int i = s.IndexOf(' ');
            return i < 0 ? (s, "") : (s[..i], s[(i + 1)..]);
        }

        // ---- commands

        void Execute(string line)
        {
            var (cmd, rest) = Split(line);
            var (name, arg) = Split(rest);
            int.TryParse(arg, out var n);
            switch (cmd)
            {
                case "": break;
                case "show": Print(Render()); break;
                case "type":
                    if (Need<Entry>(name) is { } te)
                    {
                        te.Focus();
                        te.Text = te.TextTransform == TextTransform.Uppercase ? arg.ToUpperInvariant() : te.TextTransform == TextTransform.Lowercase ? arg.ToLowerInvariant() : arg;
                    }
                    break;
                case "enter":
                    if (Need<Entry>(name) is { } ee)
                    {
                        ee.Focus();
                        var view = EnsureHandler(ee).PlatformView;
                        bool down = view.SendKey(Android.Views.Keycode.Enter, Android.Views.KeyEventActions.Down);
                        bool up = view.SendKey(Android.Views.Keycode.Enter, Android.Views.KeyEventActions.Up);
                        if (!down && !up) ee.SendCompleted();
                    }
                    break;
                case "tap":
                    switch (Need<Element>(name))
                    {
                        case Button b: b.SendClicked(); break;
                        case MenuItem m: m.SendClicked(); break;
                        case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } g: g.SendTapped(); break;
                        case null: break;
                        default: Print($"ERROR: {name} cannot be tapped"); break;
                    }
                    break;
                case "pick":
                    if (Need<Picker>(name) is { } p)
                    {
                        if (p.ItemsSource == null || n < 0 || n >= p.ItemsSource.Count) Print($"ERROR: {name} has no item {arg}");
                        else p.SelectedIndex = n;
                    }
                    break;
                case "select":
                    if (Need<SelectableItemsView>(name) is { } l)
                    {
                        var items = l.Items;
                        if (l.SelectionMode == SelectionMode.None) Print($"ERROR: {name} does not select");
                        else if (n < 0 || n >= items.Count) Print($"ERROR: {name} has no item {arg}");
                        else l.SelectedItem = items[n];
                    }
                    break;
                case "toggle":
                    if (Need<Switch>(name) is { } sw) sw.IsToggled = !sw.IsToggled;
                    break;
                case "date":
                    if (Need<DatePicker>(name) is { } dp)
                    {
                        if (DateTime.TryParseExact(arg, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) dp.Date = d;
                        else Print($"ERROR: not a date dd-mm-yyyy: {arg}");
                    }
                    break;
                case "scan": Scan(name, arg); break;
                case "menu": Menu(rest); break;
                case "back": Back(); break;
                case "quit": Quitted = true; lock (gate) { stopped = true; queue.Clear(); } break;
                default: Print($"ERROR: unknown command {cmd} (show, type, enter, tap, pick, select, toggle, date, scan, menu, back, quit)"); break;
            }
        }

        /// <summary>The camera scanner view named NAME reads TEXT: its Result property takes it.</summary>
        void Scan(string name, string text)
        {
            var page = CurrentPage;
            object scanner = Lookup(name);
            scanner ??= page?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page);
            var result = scanner?.GetType().GetProperty("Result");
            if (result == null) { Print($"ERROR: no scanner {name}"); return; }
            result.SetValue(scanner, XamlLoaderConvert(text, result.PropertyType));
        }

        static object XamlLoaderConvert(string text, Type t) => Microsoft.Maui.Controls.Xaml.XamlLoader.ConvertValue(text, t);

        static bool FlyoutDisabled(Page p) => p?.GetValue(FlyoutKey)?.ToString() == "Disabled";
        static readonly BindableProperty FlyoutKey = BindableProperty.CreateAttached("FlyoutBehavior", typeof(object), typeof(Shell));

        void Menu(string title)
        {
            if (window?.Page is not Shell s || FlyoutDisabled(CurrentPage)) { Print("ERROR: no menu on this screen"); return; }
            var content = s.Contents(true).FirstOrDefault(c => string.Equals(c.Title, title, StringComparison.OrdinalIgnoreCase));
            if (content != null) { s.Select(content); return; }
            var item = s.Items.OfType<MenuItem>().FirstOrDefault(m => m.IsVisible && string.Equals(m.Text, title, StringComparison.OrdinalIgnoreCase));
            if (item != null) item.SendClicked();
            else Print($"ERROR: no menu item {title}");
        }

        void Back()
        {
            var nav = WindowNavigation.Instance;
            if (CurrentPage?.SendBackButtonPressed() == true) return;
            if (window.Modal.Count > 0) nav.PopModalAsync();
            else if (window.Stack.Count > 0) nav.PopAsync();
            else Print("ERROR: nothing to go back to");
        }

        // ---- drawing

        string Render()
        {
            var page = CurrentPage;
            if (page == null) return "(no page)";
            var sb = new StringBuilder($"== {page.Title} ==\n");
            foreach (var t in page.ToolbarItems) sb.Append($"ToolbarItem{Name(t)}: {(string.IsNullOrEmpty(t.Text) ? "(icon)" : t.Text)}\n");
            Draw(page.TitleView, sb);
            Draw((page as ContentPage)?.Content, sb);
            if (window.Page is Shell s && !FlyoutDisabled(page))
                sb.Append("menu: ").AppendJoin(" | ", s.Contents(true).Select(c => c.Title).Concat(s.Items.OfType<MenuItem>().Where(m => m.IsVisible).Select(m => m.Text))).Append('\n');
            return sb.ToString().TrimEnd('\n');
        }

        static string Name(Element e) => e.StyleId == null ? "" : " " + e.StyleId;

        static string Flags(VisualElement v) => (Enabled(v) ? "" : " [disabled]") + (v.IsFocused ? " [focus]" : "");

        static void Draw(Element e, StringBuilder sb)
        {
            if (e == null || e is VisualElement { IsVisible: false }) return;
            var line = Describe(e);
            if (line != null) sb.Append(line).Append('\n');
            switch (e)
            {
                case Picker p when p.ItemsSource != null:
                    for (int i = 0; i < p.ItemsSource.Count; i++) sb.Append($"  [{i}] {p.Display(p.ItemsSource[i])}\n");
                    break;
                case ItemsView l:
                    var selected = (l as SelectableItemsView)?.SelectedItem;
                    for (int i = 0; i < l.ItemViews.Count; i++)
                    {
                        var parts = Tree(l.ItemViews[i]).Where(x => x is not Layout && Shown(x)).Select(Token).Where(x => !string.IsNullOrEmpty(x));
                        sb.Append($"  [{i}] {string.Join(" | ", parts)}{(selected != null && Equals(l.ItemViews[i].BindingContext, selected) ? " *" : "")}\n");
                    }
                    break;
                default:
                    foreach (var k in e.LogicalKids().OfType<Element>().Where(k => k is not (Behavior or GestureRecognizer))) Draw(k, sb);
                    break;
            }
        }

        static string Describe(Element e) => e switch
        {
            Label l when l.StyleId != null || !string.IsNullOrEmpty(l.Text) => $"Label{Name(l)}: {l.Text}",
            Button b => $"Button{Name(b)}: {Glyph(b.Text)}{Flags(b)}",
            Entry en => $"Entry{Name(en)}: {(string.IsNullOrEmpty(en.Text) ? $"[{en.Placeholder}]" : en.Text)}{Flags(en)}",
            Picker p => $"Picker{Name(p)}: {p.Display(p.SelectedItem)}{(string.IsNullOrEmpty(p.Title) ? "" : $" ({p.Title})")}{Flags(p)}",
            Switch s => $"Switch{Name(s)}: {(s.IsToggled ? "on" : "off")}{Flags(s)}",
            DatePicker d => $"DatePicker{Name(d)}: {d.Date:dd-MM-yyyy}{Flags(d)}",
            ActivityIndicator a when a.IsRunning => $"ActivityIndicator{Name(a)}: running",
            Image i when i.Source != null => $"Image{Name(i)}: {i.Source}",
            ItemsView l => $"{l.GetType().Name}{Name(l)}: {l.ItemViews.Count} items",
            _ => null
        };

        /// <summary>Icon-font glyphs (private use characters) show as (icon).</summary>
        static string Glyph(string text) => !string.IsNullOrEmpty(text) && text.All(c => c >= '\uE000' && c <= '\uF8FF') ? "(icon)" : text;

        static string Token(Element e) => e switch
        {
            Label l => l.Text,
            Button b => $"<{b.StyleId ?? Glyph(b.Text)}>",
            Entry en => $"{en.StyleId}={en.Text}",
            Switch s => $"{s.StyleId}:{(s.IsToggled ? "on" : "off")}",
            _ => null
        };
    }
}
