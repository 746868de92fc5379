// Stands in for MAUI's binding system (Microsoft.Maui.Controls: BindableObject, BindableProperty, Binding,
// RelativeSource, Element with BindingContext inheritance, Command, IValueConverter).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

public sealed class BindableProperty
{
    public string PropertyName { get; private init; }
    public Type ReturnType { get; private init; }
    public Type DeclaringType { get; private init; }
    public object DefaultValue { get; private init; }
    public BindingMode DefaultBindingMode { get; private init; }
    internal bool Attached;
    internal BindingPropertyChangedDelegate Changed;
    internal string Key => Attached ? DeclaringType.Name + "." + PropertyName : PropertyName;

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        => new() { PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultBindingMode = defaultBindingMode,
                   DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null), Changed = propertyChanged };

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
    {
        var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
        p.Attached = true;
        return p;
    }
}

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string StringFormat { get; set; }
}

public sealed class Binding : BindingBase
{
    public Binding() { }
    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
        string stringFormat = null, object source = null)
    { Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source; }
    public string Path { get; set; }
    public object Source { get; set; }
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
}

public sealed class RelativeSource
{
    public RelativeSource() { }
    public RelativeSource(RelativeBindingSourceMode mode) { Mode = mode; }
    public RelativeBindingSourceMode Mode { get; set; } = RelativeBindingSourceMode.FindAncestor;
    public Type AncestorType { get; set; }
    public int AncestorLevel { get; set; } = 1;
}

/// <summary>A source given as {x:Reference name}: resolved when the binding applies.</summary>
internal sealed class ReferenceSource(Xaml.NameScope scope, string name)
{
    public object Resolve() => scope.Find(name);
}

public class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<string, object> values = new();
    Dictionary<string, BindingExpression> bindings;
    object ownContext, inheritedContext;
    bool contextSet;

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler BindingContextChanged;

    public object BindingContext
    {
        get => contextSet ? ownContext : inheritedContext;
        set
        {
            if (contextSet && ReferenceEquals(ownContext, value)) return;
            contextSet = true; ownContext = value;
            ContextChanged();
        }
    }

    internal void SetInheritedBindingContext(object value)
    {
        if (contextSet || ReferenceEquals(inheritedContext, value)) return;
        inheritedContext = value;
        ContextChanged();
    }

    void ContextChanged()
    {
        ApplyBindings();
        OnPropertyChanged(nameof(BindingContext));
        OnBindingContextChanged();
        BindingContextChanged?.Invoke(this, EventArgs.Empty);
        foreach (var kid in LogicalKids()) kid?.SetInheritedBindingContext(BindingContext);
    }

    protected virtual void OnBindingContextChanged() { }
    internal virtual IEnumerable<BindableObject> LogicalKids() => [];

    internal void ApplyBindings()
    {
        if (bindings == null) return;
        foreach (var b in bindings.Values.ToList()) b.Apply();
    }

    internal void ApplyBindingsDeep()
    {
        ApplyBindings();
        foreach (var kid in LogicalKids()) kid?.ApplyBindingsDeep();
    }

    protected T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
        => values.TryGetValue(name, out var v) ? (T)v : defaultValue;

    protected bool Set<T>(T value, [CallerMemberName] string name = null) => SetCore(name, value, null);

    internal bool SetCore(string key, object value, BindableProperty property)
    {
        if (!values.TryGetValue(key, out var old))
            old = property != null ? property.DefaultValue : ClrProperty(GetType(), key)?.GetValue(this);
        if (Equals(old, value)) return false;
        values[key] = value;
        OnPropertyChanged(key);
        OnValueChanged(key, old, value);
        property?.Changed?.Invoke(this, old, value);
        return true;
    }

    /// <summary>Side effects of a value change (both for CLR setters and SetValue).</summary>
    internal virtual void OnValueChanged(string key, object oldValue, object newValue) { }

    internal object GetStored(string key) => values.TryGetValue(key, out var v) ? v : null;

    public object GetValue(BindableProperty property) => values.TryGetValue(property.Key, out var v) ? v : property.DefaultValue;

    public void SetValue(BindableProperty property, object value) => SetCore(property.Key, value, property);

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        => SetBinding(targetProperty.PropertyName, binding, targetProperty.ReturnType);

    public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
        => SetBinding(targetProperty, new Binding(path, mode));

    internal void SetBinding(string property, BindingBase binding, Type type = null)
    {
        bindings ??= new();
        if (bindings.TryGetValue(property, out var old)) old.Detach();
        var expr = new BindingExpression(this, property, type ?? ClrProperty(GetType(), property)?.PropertyType ?? typeof(object), (Binding)binding);
        bindings[property] = expr;
        expr.Apply();
    }

    internal virtual bool DefaultTwoWay(string property) => false;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        if (bindings != null && bindings.TryGetValue(propertyName, out var b)) b.TargetChanged();
    }

    internal static PropertyInfo ClrProperty(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (p != null && p.GetIndexParameters().Length == 0) return p;
        }
        return null;
    }
}

/// <summary>The live side of one binding on one target property.</summary>
internal sealed class BindingExpression(BindableObject target, string property, Type propertyType, Binding binding)
{
    static readonly HashSet<string> reported = new();
    readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> subs = new();
    object leafOwner; PropertyInfo leafProperty; bool leafIsSelf;
    bool applying;

    /// <summary>
    /// A binding left at Default becomes TwoWay only where the target's DefaultTwoWay says so; MAUI
    /// uses the target BindableProperty's DefaultBindingMode, which this stub never reads.
    /// </summary>
    BindingMode Mode => binding.Mode != BindingMode.Default ? binding.Mode
        : target.DefaultTwoWay(property) ? BindingMode.TwoWay : BindingMode.OneWay;

    object Source()
    {
        switch (binding.Source)
        {
            case null: return target.BindingContext;
            case ReferenceSource r: return r.Resolve();
            case RelativeSource rs:
                if (rs.Mode == RelativeBindingSourceMode.Self) return target;
                // TemplatedParent has no case of its own here and falls into this ancestor search,
                // while MAUI resolves it to the owner of the control template.
                int level = rs.AncestorLevel;
                for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
                {
                    if (rs.AncestorType == null) continue;
                    if (typeof(Element).IsAssignableFrom(rs.AncestorType) ? rs.AncestorType.IsInstanceOfType(e)
                        : rs.AncestorType.IsInstanceOfType(e.BindingContext) && (e.Parent == null || !ReferenceEquals(e.Parent.BindingContext, e.BindingContext)))
                        if (--level == 0) return typeof(Element).IsAssignableFrom(rs.AncestorType) ? e : e.BindingContext;
                }
                return null;
            default: return binding.Source;
        }
    }

    public void Detach()
    {
        foreach (var (o, h) in subs) o.PropertyChanged -= h;
        subs.Clear();
    }

    public void Apply()
    {
        Detach();
        leafOwner = null; leafProperty = null; leafIsSelf = false;
        var cur = Source();
        if (cur == null) return;
        var path = (binding.Path ?? "").Trim();
        if (path is "" or ".") { leafIsSelf = true; SetTarget(cur); return; }
        // Paths split on dots only, so an indexer step such as Items[0] is reported as a missing
        // property, whereas MAUI bindings index into it.
        var parts = path.Split('.');
        for (int i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            if (cur is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part) Apply(); };
                npc.PropertyChanged += h;
                subs.Add((npc, h));
            }
            var p = BindableObject.ClrProperty(cur.GetType(), part);
            if (p == null)
            {
                var msg = $"Binding: '{part}' property not found on '{cur.GetType().FullName}', target property: '{target.GetType().FullName}.{property}'";
                lock (reported) if (reported.Add(msg)) Console.Error.WriteLine(msg);
                return;
            }
            if (i == parts.Length - 1) { leafOwner = cur; leafProperty = p; break; }
            cur = p.GetValue(cur);
            if (cur == null) return;
        }
        if (Mode == BindingMode.OneWayToSource) TargetChanged();
        else SetTarget(leafProperty.GetValue(leafOwner));
    }

    void SetTarget(object value)
    {
        if (binding.Converter != null) value = binding.Converter.Convert(value, propertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
        if (binding.StringFormat != null) value = string.Format(binding.StringFormat, value);
        applying = true;
        try
        {
            var p = BindableObject.ClrProperty(target.GetType(), property);
            var v = Xaml.XamlLoader.ConvertValue(value, p?.PropertyType ?? propertyType);
            if (p?.CanWrite == true) p.SetValue(target, v);
            else target.SetCore(property, v, null);
        }
        catch (Exception ex) { Console.Error.WriteLine($"Binding: cannot set '{target.GetType().Name}.{property}': {ex.GetBaseException().Message}"); }
        finally { applying = false; }
    }

    public void TargetChanged()
    {
        if (applying || leafIsSelf || Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource)) return;
        if (leafProperty == null || !leafProperty.CanWrite) return;
        var value = BindableObject.ClrProperty(target.GetType(), property)?.GetValue(target) ?? target.GetStored(property);
        if (binding.Converter != null) value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
        try { leafProperty.SetValue(leafOwner, Xaml.XamlLoader.ConvertValue(value, leafProperty.PropertyType)); }
        catch (Exception) { /* MAUI ignores values the source cannot take */ }
    }
}

public class Element : BindableObject
{
    Element parent;
    public Element Parent
    {
        get => parent;
        set
        {
            if (ReferenceEquals(parent, value)) return;
            parent = value;
            OnParentSet();
            SetInheritedBindingContext(value?.BindingContext);
            ApplyBindingsDeep();
        }
    }
    /// <summary>The x:Name (or the code field's name) the console host shows and finds.</summary>
    public string StyleId { get; set; }
    protected virtual void OnParentSet() { }
    internal void Adopt(Element child) { if (child != null) child.Parent = this; }
}

/// <summary>A collection whose items become children of its owner.</summary>
public class ElementList<T>(Element owner) : Collection<T>
{
    protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Adopt(item as Element); }
    protected override void SetItem(int index, T item) { base.SetItem(index, item); owner.Adopt(item as Element); }
    protected override void RemoveItem(int index) { if (this[index] is Element e) e.Parent = null; base.RemoveItem(index); }
    protected override void ClearItems() { foreach (var e in this.OfType<Element>()) e.Parent = null; base.ClearItems(); }
}

public class Command : ICommand
{
    readonly Action<object> execute;
    readonly Func<object, bool> canExecute;
    public Command(Action execute) : this(_ => execute()) { }
    public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }
    /// <summary>
    /// A null execute is accepted here and fails only when run, while MAUI's Command throws
    /// ArgumentNullException at construction.
    /// </summary>
    public Command(Action<object> execute, Func<object, bool> canExecute = null) { this.execute = execute; this.canExecute = canExecute; }
    public event EventHandler CanExecuteChanged;
    public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
    public void Execute(object parameter) => execute(parameter);
    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

public sealed class Command<T> : Command
{
    /// <summary>
    /// A parameter that is not a T throws here, as does null where T is a value type, while MAUI's
    /// Command&lt;T&gt; skips execution and reports CanExecute false for such a parameter.
    /// </summary>
    public Command(Action<T> execute) : base(o => execute((T)o)) { }
    public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o)) { }
}
