// Stands in for MAUI's controls and layouts (Microsoft.Maui.Controls: VisualElement, View, Layout, Grid, StackLayouts,
// ContentView, Frame, Border, ScrollView, SwipeView, Label, Button, Entry, Picker, Switch, DatePicker, ActivityIndicator,
// Image, CollectionView, ListView, DataTemplate, ResourceDictionary, Style, gestures, menu items, Animation).
// They keep values and raise the events the app listens to; the console host draws them.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute(string name) : Attribute { public string Name { get; } = name; }

    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions options) : Attribute { public XamlCompilationOptions XamlCompilationOptions { get; } = options; }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum SelectionMode { None, Single, Multiple }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }
    public enum FlyoutBehavior { Disabled, Flyout, Locked }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false), Center = new(LayoutAlignment.Center, false),
            End = new(LayoutAlignment.End, false), Fill = new(LayoutAlignment.Fill, false),
            StartAndExpand = new(LayoutAlignment.Start, true), CenterAndExpand = new(LayoutAlignment.Center, true),
            EndAndExpand = new(LayoutAlignment.End, true), FillAndExpand = new(LayoutAlignment.Fill, true);
    }
    public enum LayoutAlignment { Start, Center, End, Fill }

    public static class Device
    {
        /// <summary>
        /// Fixed numbers are returned whatever the target type, while MAUI asks the platform's font
        /// service for a size.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14
        };
        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }

    public class FocusEventArgs(VisualElement element, bool isFocused) : EventArgs
    {
        public VisualElement VisualElement { get; } = element;
        public bool IsFocused { get; } = isFocused;
    }
    public class TextChangedEventArgs(string oldTextValue, string newTextValue) : EventArgs
    {
        public string OldTextValue { get; } = oldTextValue;
        public string NewTextValue { get; } = newTextValue;
    }
    public class ToggledEventArgs(bool value) : EventArgs { public bool Value { get; } = value; }
    public class DateChangedEventArgs(DateTime oldDate, DateTime newDate) : EventArgs
    {
        public DateTime OldDate { get; } = oldDate;
        public DateTime NewDate { get; } = newDate;
    }
    public class SelectionChangedEventArgs(IReadOnlyList<object> previous, IReadOnlyList<object> current) : EventArgs
    {
        public IReadOnlyList<object> PreviousSelection { get; } = previous;
        public IReadOnlyList<object> CurrentSelection { get; } = current;
    }

    public interface IAnimatable { }

    public class VisualElement : Element, IAnimatable
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));

        /// <summary>The element holding the keyboard focus on the screen.</summary>
        internal static VisualElement FocusedElement;
        ResourceDictionary resources;
        ElementList<Behavior> behaviors;

        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
        public double Rotation { get => Get<double>(); set => Set(value); }
        public double WidthRequest { get => Get(-1.0); set => Set(value); }
        public double HeightRequest { get => Get(-1.0); set => Set(value); }
        public ResourceDictionary Resources { get => resources ??= new(); set => resources = value; }
        internal ResourceDictionary ResourcesOrNull => resources;
        public IList<Behavior> Behaviors => behaviors ??= new(this);
        public bool IsFocused => FocusedElement == this;
        public bool IsLoaded { get; private set; }

        public event EventHandler<FocusEventArgs> Focused, Unfocused;
        public event EventHandler Loaded, Unloaded;

        /// <summary>
        /// Focus always succeeds here and moves one static focus, even to a hidden, disabled or
        /// unloaded element; MAUI returns false when the platform cannot focus the element.
        /// </summary>
        public bool Focus()
        {
            if (FocusedElement == this) return true;
            var old = FocusedElement;
            FocusedElement = this;
            old?.Unfocused?.Invoke(old, new FocusEventArgs(old, false));
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        internal void SendLoaded() { IsLoaded = true; Loaded?.Invoke(this, EventArgs.Empty); }
        internal void SendUnloaded() { IsLoaded = false; Unloaded?.Invoke(this, EventArgs.Empty); }
        /// <summary>
        /// Behaviors are listed as logical children here, so they inherit the element's
        /// BindingContext, which MAUI behaviors do not.
        /// </summary>
        internal override IEnumerable<BindableObject> LogicalKids() => behaviors ?? Enumerable.Empty<BindableObject>();
    }

    /// <summary>Views; the text and layout styling of every control kept here as plain values.</summary>
    public class View : VisualElement
    {
        ElementList<IGestureRecognizer> gestures;
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextTransform TextTransform { get => Get<TextTransform>(); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestures ??= new(this);
        internal override IEnumerable<BindableObject> LogicalKids() => base.LogicalKids().Concat(gestures?.Cast<BindableObject>() ?? []);
        internal object AttachedValue(string key) => GetStored(key);
    }

    [ContentProperty(nameof(Children))]
    public class Layout : View
    {
        public Layout() { Children = new ElementList<View>(this); }
        public IList<View> Children { get; }
        public void Add(View view) => Children.Add(view);
        internal override IEnumerable<BindableObject> LogicalKids() => base.LogicalKids().Concat(Children);
    }

    public class StackLayout : Layout
    {
        public double Spacing { get => Get<double>(); set => Set(value); }
    }
    public class VerticalStackLayout : StackLayout { }
    public class HorizontalStackLayout : StackLayout { }

    public sealed class RowDefinition
    {
        public RowDefinition() { }
        public RowDefinition(GridLength height) { Height = height; }
        public GridLength Height { get; set; } = GridLength.Star;
    }
    public sealed class ColumnDefinition
    {
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) { Width = width; }
        public GridLength Width { get; set; } = GridLength.Star;
    }
    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public RowDefinitionCollection RowDefinitions { get; set; } = new();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
        public double RowSpacing { get => Get<double>(); set => Set(value); }
        public double ColumnSpacing { get => Get<double>(); set => Set(value); }
        public void Add(View view, int column = 0, int row = 0) { SetColumn(view, column); SetRow(view, row); Children.Add(view); }
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);
        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        /// <summary>
        /// A replaced content keeps this view as its Parent here, while MAUI detaches the old
        /// content.
        /// </summary>
        public View Content { get => Get<View>(); set { Set(value); Adopt(value); } }
        internal override IEnumerable<BindableObject> LogicalKids() => base.LogicalKids().Append(Content);
    }
    public class Frame : ContentView
    {
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public bool HasShadow { get => Get<bool>(); set => Set(value); }
        public float CornerRadius { get => Get<float>(); set => Set(value); }
    }
    public class Border : ContentView
    {
        public Color Stroke { get => Get<Color>(); set => Set(value); }
        public object StrokeShape { get => Get<object>(); set => Set(value); }
    }
    public class ScrollView : ContentView
    {
        public ScrollOrientation Orientation { get => Get<ScrollOrientation>(); set => Set(value); }
    }
    public class SwipeView : ContentView { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public string Text { get => Get<string>(); set => Set(value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
        public event EventHandler Clicked;
        /// <summary>
        /// A command's CanExecute does not change IsEnabled here; in MAUI a button whose command
        /// cannot execute is disabled, and CanExecuteChanged re-enables it.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay);
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry));
        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public bool IsPassword { get => Get<bool>(); set => Set(value); }
        public bool IsSpellCheckEnabled { get => Get(true); set => Set(value); }
        public bool IsTextPredictionEnabled { get => Get(true); set => Set(value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
        public ICommand ReturnCommand { get => Get<ICommand>(); set => Set(value); }
        public object ReturnCommandParameter { get => Get<object>(); set => Set(value); }
        public Handlers.EntryHandler Handler { get; internal set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;
        internal override bool DefaultTwoWay(string property) => property == nameof(Text);
        internal override void OnValueChanged(string key, object oldValue, object newValue)
        {
            if (key == nameof(Text)) TextChanged?.Invoke(this, new TextChangedEventArgs((string)oldValue, (string)newValue));
        }
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true) ReturnCommand.Execute(ReturnCommandParameter);
        }
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay);
        INotifyCollectionChanged watched;
        public string Title { get => Get<string>(); set => Set(value); }
        public IList ItemsSource { get => Get<IList>(); set => Set(value); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public int SelectedIndex { get => Get(-1); set => Set(value); }
        public BindingBase ItemDisplayBinding { get; set; }
        public event EventHandler SelectedIndexChanged;
        internal override bool DefaultTwoWay(string property) => property is nameof(SelectedItem) or nameof(SelectedIndex);

        /// <summary>The text the picker shows for an item.</summary>
        public string Display(object item)
        {
            if (item == null) return "";
            // Only the path of ItemDisplayBinding is followed; its converter and string format are
            // not applied, as MAUI would apply them.
            if (ItemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path))
                foreach (var part in b.Path.Split('.')) item = item == null ? null : ClrProperty(item.GetType(), part)?.GetValue(item);
            return item?.ToString() ?? "";
        }

        internal override void OnValueChanged(string key, object oldValue, object newValue)
        {
            var items = ItemsSource;
            switch (key)
            {
                case nameof(ItemsSource):
                    if (watched != null) watched.CollectionChanged -= ItemsChanged;
                    watched = newValue as INotifyCollectionChanged;
                    if (watched != null) watched.CollectionChanged += ItemsChanged;
                    Resync();
                    break;
                case nameof(SelectedIndex):
                    // An out-of-range index is kept as set, with SelectedItem null (for example 5
                    // on three items), while MAUI clamps SelectedIndex into -1 to count - 1.
                    var i = (int)newValue;
                    SelectedItem = items != null && i >= 0 && i < items.Count ? items[i] : null;
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case nameof(SelectedItem):
                    SelectedIndex = newValue == null || items == null ? -1 : items.IndexOf(newValue);
                    break;
            }
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Resync();

        void Resync()
        {
            var items = ItemsSource;
            int i = SelectedItem == null || items == null ? -1 : items.IndexOf(SelectedItem);
            if (i < 0) SelectedItem = null;
            SelectedIndex = i;
        }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay);
        public bool IsToggled { get => Get<bool>(); set => Set(value); }
        public event EventHandler<ToggledEventArgs> Toggled;
        internal override bool DefaultTwoWay(string property) => property == nameof(IsToggled);
        internal override void OnValueChanged(string key, object oldValue, object newValue)
        {
            if (key == nameof(IsToggled)) Toggled?.Invoke(this, new ToggledEventArgs((bool)newValue));
        }
    }

    public class DatePicker : View
    {
        public DateTime Date { get => Get(DateTime.Today); set => Set(value); }
        public DateTime MinimumDate { get => Get(new DateTime(1900, 1, 1)); set => Set(value); }
        public DateTime MaximumDate { get => Get(new DateTime(2100, 12, 31)); set => Set(value); }
        public string Format { get => Get("d"); set => Set(value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
        internal override bool DefaultTwoWay(string property) => property == nameof(Date);
        internal override void OnValueChanged(string key, object oldValue, object newValue)
        {
            if (key == nameof(Date)) DateSelected?.Invoke(this, new DateChangedEventArgs(oldValue as DateTime? ?? DateTime.Today, (DateTime)newValue));
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));
        public bool IsRunning { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get<Color>(); set => Set(value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
    }
    public class StreamImageSource : ImageSource { public Func<CancellationToken, Task<Stream>> Stream { get; set; } }
    public class FileImageSource : ImageSource { public string File { get; set; } public override string ToString() => File; }
    public class FontImageSource : ImageSource
    {
        public string FontFamily { get; set; }
        public string Glyph { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
    }

    /// <summary>CollectionView/ListView: one view per item, built from ItemTemplate.</summary>
    public class ItemsView : View
    {
        INotifyCollectionChanged watched;
        internal readonly List<View> ItemViews = new();
        public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public object Header { get => Get<object>(); set { Set(value); Adopt(value as Element); } }
        public object ItemsLayout { get => Get<object>(); set => Set(value); }
        internal List<object> Items => ItemsSource?.Cast<object>().ToList() ?? new();

        internal override void OnValueChanged(string key, object oldValue, object newValue)
        {
            if (key == nameof(ItemsSource))
            {
                if (watched != null) watched.CollectionChanged -= ItemsChanged;
                watched = newValue as INotifyCollectionChanged;
                if (watched != null) watched.CollectionChanged += ItemsChanged;
            }
            if (key is nameof(ItemsSource) or nameof(ItemTemplate)) Rebuild();
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>
        /// Every item gets a view at once, and any collection change rebuilds them all; MAUI
        /// creates views for visible items and updates only the changed ones.
        /// </summary>
        void Rebuild()
        {
            foreach (var v in ItemViews) v.Parent = null;
            ItemViews.Clear();
            foreach (var item in Items)
            {
                var content = ItemTemplate?.CreateContent();
                var view = content is ViewCell cell ? cell.View : content as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = this;
                ItemViews.Add(view);
            }
        }

        internal override IEnumerable<BindableObject> LogicalKids() => base.LogicalKids().Append(Header as Element).Concat(ItemViews);
    }

    public class SelectableItemsView : ItemsView
    {
        public SelectionMode SelectionMode { get => Get<SelectionMode>(); set => Set(value); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public ICommand SelectionChangedCommand { get => Get<ICommand>(); set => Set(value); }
        public object SelectionChangedCommandParameter { get => Get<object>(); set => Set(value); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        internal override bool DefaultTwoWay(string property) => property == nameof(SelectedItem);
        internal override void OnValueChanged(string key, object oldValue, object newValue)
        {
            base.OnValueChanged(key, oldValue, newValue);
            if (key != nameof(SelectedItem)) return;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldValue == null ? [] : [oldValue], newValue == null ? [] : [newValue]));
        }
        // as in MAUI, the command runs once a TwoWay SelectedItem binding has updated its source
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(SelectedItem) && SelectionChangedCommand?.CanExecute(SelectionChangedCommandParameter) == true) SelectionChangedCommand.Execute(SelectionChangedCommandParameter);
        }
    }

    public class CollectionView : SelectableItemsView { }

    /// <summary>
    /// ListView derives here from SelectableItemsView, so it has SelectionChanged and
    /// SelectionChangedCommand but no ItemSelected or ItemTapped, unlike MAUI's ListView, which has
    /// those events and uses its own selection-mode enum.
    /// </summary>
    public class ListView : SelectableItemsView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView));
        public ListView() { SelectionMode = SelectionMode.Single; }
    }

    public class Cell : Element { }
    [ContentProperty(nameof(View))]
    public class ViewCell : Cell { public View View { get; set; } }

    public class ElementTemplate { }
    public class DataTemplate : ElementTemplate
    {
        readonly Func<object> load;
        public DataTemplate() { }
        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { Type = type; }
        public DataTemplate(Func<object> loadTemplate) { load = loadTemplate; }
        public Type Type { get; }
        public object CreateContent() => load?.Invoke();
    }

    public interface IGestureRecognizer { }
    public class GestureRecognizer : Element, IGestureRecognizer { }
    public class TapGestureRecognizer : GestureRecognizer
    {
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        internal void SendTapped()
        {
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
    /// <summary>
    /// This stub has no swipe event or send method, while in MAUI a swipe in Direction raises
    /// Swiped and executes Command.
    /// </summary>
    public class SwipeGestureRecognizer : GestureRecognizer
    {
        public SwipeDirection Direction { get; set; }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem));
        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public bool IsVisible { get => Get(true); set => Set(value); }
        public event EventHandler Clicked;
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
    public class ToolbarItem : MenuItem { }

    public abstract class Behavior : Element
    {
        /// <summary>
        /// Removing a behavior sets Parent to null, which calls no detach hook here; MAUI calls
        /// OnDetachingFrom.
        /// </summary>
        protected override void OnParentSet()
        {
            if (Parent is BindableObject b) OnAttachedTo(b);
        }
        protected virtual void OnAttachedTo(BindableObject bindable) { }
    }
    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable) => OnAttachedTo((T)bindable);
        protected virtual void OnAttachedTo(T bindable) { }
    }

    /// <summary>Resources by key, with merged dictionaries searched after the own keys.</summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> items = new();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        /// <summary>
        /// Setting Source loads nothing here, while MAUI loads and merges the dictionary it names.
        /// </summary>
        public Uri Source { get; set; }
        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => items[key] = value;
        }
        public void Add(string key, object value) => items[key] = value;
        public void Add(Style style) => items[style.TargetType?.FullName ?? Guid.NewGuid().ToString()] = style;
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool TryGetValue(string key, out object value)
        {
            if (items.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries.Reverse()) if (m.TryGetValue(key, out value)) return true;
            return false;
        }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Kept as inert data: the console screen draws no styles.</summary>
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public string Class { get; set; }
    }

    public class Easing
    {
        public static readonly Easing Linear = new();
    }

    /// <summary>Animations do not run on the console screen (a repeating one would never let the screen settle).</summary>
    public class Animation
    {
        public Animation() { }
        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null) { }
        /// <summary>
        /// Commit ignores all its arguments, so finished is never called here, while MAUI calls it
        /// when the animation ends.
        /// </summary>
        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null) { }
    }
}

namespace Microsoft.Maui
{
    public enum TextAlignment { Start, Center, End, Justify }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum Aspect { AspectFit, AspectFill, Fill, Center }
    public enum GridUnitType { Absolute, Star, Auto }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public readonly struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static readonly GridLength Auto = new(1, GridUnitType.Auto), Star = new(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith('*')) return new(s.Length == 1 ? 1 : double.Parse(s[..^1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
            return new(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class Keyboard
    {
        public static readonly Keyboard Default = new(), Text = new(), Numeric = new(), Telephone = new(), Email = new(), Plain = new(), Chat = new(), Url = new();
    }
}

namespace Microsoft.Maui.Converters
{
    /// <summary>"10", "10,20" or "10,20,10,0" to a Thickness, as MAUI converts Margin/Padding.</summary>
    public class ThicknessTypeConverter
    {
        public static Thickness Parse(string s)
        {
            var n = s.Split(',').Select(x => double.Parse(x.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return n.Length switch { 1 => new(n[0]), 2 => new(n[0], n[1]), 4 => new(n[0], n[1], n[2], n[3]), _ => throw new FormatException(s) };
        }
    }
}
