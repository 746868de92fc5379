// Stands in for MAUI's XAML inflater (Microsoft.Maui.Controls.Xaml): reads the .xaml embedded in the app at run time
// and builds the objects: elements by xmlns, attribute conversion, property elements, content properties, markup
// extensions, events wired to the root's methods, resource dictionaries (merged by Source) and x:Name scopes.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>The x:Name scope of one XAML file or one template instance.</summary>
    public sealed class NameScope(NameScope parent = null)
    {
        internal readonly Dictionary<string, object> Names = new();
        public object Find(string name) => Names.TryGetValue(name, out var o) ? o : parent?.Find(name);
    }

    public static class XamlLoader
    {
        const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string ToolkitNs = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
        static readonly Dictionary<string, Type> stubTypes = new();
        static readonly HashSet<string> quiet = ["IsSpellCheckEnabled", "IsTextPredictionEnabled", "ClearButtonVisibility", "VerticalScrollBarVisibility",
            "HorizontalScrollBarVisibility", "Direction", "ApplyToDerivedTypes"];

        sealed class Ctx
        {
            public object Root;
            public Assembly Asm;
            public string Path;
            public NameScope Scope;
            public List<object> Stack = new();
        }

        static XamlLoader()
        {
            var ours = typeof(XamlLoader).Assembly.GetTypes().Concat(typeof(Color).Assembly.GetExportedTypes())
                .Where(t => t.IsPublic && t.Namespace != null).OrderBy(t => t.Namespace == "Microsoft.Maui.Controls" ? 0 : 1);
            foreach (var t in ours)
                stubTypes.TryAdd((t.Namespace.StartsWith("CommunityToolkit.Maui") ? "tk:" : t.Namespace.StartsWith("Microsoft.Maui") ? "m:" : "?:") + t.Name, t);
        }

        /// <summary>Loads the XAML embedded as <paramref name="path"/> (its resource name, or a path ending with it) into root; returns its names.</summary>
        public static NameScope Load(object root, string path)
        {
            var asm = root.GetType().Assembly;
            var name = FindResource(asm, path) ?? throw new FileNotFoundException($"XAML resource not found: {path}");
            var ctx = new Ctx { Root = root, Asm = asm, Path = name, Scope = new NameScope() };
            Populate(root, ReadXaml(asm, name).Root, ctx);
            return ctx.Scope;
        }

        public static T Field<T>(NameScope scope, string name) where T : class => scope.Find(name) as T;

        static string FindResource(Assembly asm, string path)
        {
            path = path.Replace('\\', '/');
            var names = asm.GetManifestResourceNames();
            return names.FirstOrDefault(n => n == path)
                ?? names.Where(n => path.EndsWith("/" + n.Replace('\\', '/'))).OrderByDescending(n => n.Length).FirstOrDefault();
        }

        static XDocument ReadXaml(Assembly asm, string name)
        {
            using var s = asm.GetManifestResourceStream(name);
            return XDocument.Load(s);
        }

        static object Build(XElement e, Ctx ctx)
        {
            var type = ResolveType(e.Name, e, ctx) ?? throw new InvalidOperationException($"XAML {ctx.Path}: type not found {e.Name}");
            if (type == typeof(DataTemplate))
            {
                var content = e.Elements().FirstOrDefault();
                var scope = ctx.Scope;
                return new DataTemplate(() => Build(content, new Ctx { Root = ctx.Root, Asm = ctx.Asm, Path = ctx.Path, Scope = new NameScope(scope), Stack = ctx.Stack.ToList() }));
            }
            if (type == typeof(Style))
                return new Style(TryResolveTypeName((string)e.Attribute("TargetType"), e, ctx)) { Class = (string)e.Attribute("Class") };
            if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && type.GetCustomAttribute<ContentPropertyAttribute>() == null)
                return ConvertValue(e.Value.Trim(), type);
            var obj = Activator.CreateInstance(type);
            Populate(obj, e, ctx);
            return obj;
        }

        static void Populate(object obj, XElement e, Ctx ctx)
        {
            ctx.Stack.Add(obj);
            try
            {
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration) continue;
                    if (a.Name.Namespace == XNs)
                    {
                        if (a.Name.LocalName == "Name")
                        {
                            ctx.Scope.Names[a.Value] = obj;
                            if (obj is Element el) el.StyleId = a.Value;
                        }
                        continue;
                    }
                    if (obj is ResourceDictionary rd && a.Name.LocalName == "Source") { LoadMerged(rd, a.Value, ctx); continue; }
                    SetMember(obj, a.Name.LocalName, a.Value, e, ctx);
                }
                foreach (var c in e.Elements())
                {
                    var local = c.Name.LocalName;
                    int dot = local.IndexOf('.');
                    if (dot > 0) SetPropertyElement(obj, local[..dot], local[(dot + 1)..], c, ctx);
                    else AddContent(obj, Build(c, ctx), c);
                }
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
        }

        static void LoadMerged(ResourceDictionary rd, string source, Ctx ctx)
        {
            var dir = ctx.Path.Contains('/') ? ctx.Path[..(ctx.Path.LastIndexOf('/') + 1)] : "";
            var full = source.StartsWith('/') ? source.TrimStart('/') : dir + source;
            var parts = new List<string>();
            foreach (var p in full.Split('/'))
                if (p == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); } else if (p != ".") parts.Add(p);
            var name = FindResource(ctx.Asm, string.Join("/", parts)) ?? throw new FileNotFoundException($"XAML {ctx.Path}: ResourceDictionary Source not found: {source}");
            rd.Source = new Uri(source, UriKind.RelativeOrAbsolute);
            Populate(rd, ReadXaml(ctx.Asm, name).Root, new Ctx { Root = rd, Asm = ctx.Asm, Path = name, Scope = new NameScope() });
        }

        static void AddContent(object obj, object value, XElement c)
        {
            if (obj is ResourceDictionary rd)
            {
                var key = (string)c.Attribute(XName.Get("Key", XNs));
                if (key != null) rd.Add(key, value);
                else if (value is Style s) rd.Add(s);
                else if (value is ResourceDictionary m) rd.MergedDictionaries.Add(m);
                return;
            }
            var cp = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>()?.Name
                ?? throw new InvalidOperationException($"XAML: {obj.GetType().Name} takes no content ({c.Name.LocalName})");
            AssignOrAdd(obj, BindableObject.ClrProperty(obj.GetType(), cp), [value]);
        }

        static void SetPropertyElement(object obj, string owner, string prop, XElement c, Ctx ctx)
        {
            var values = c.Elements().Select(x => Build(x, ctx)).ToList();
            var p = BindableObject.ClrProperty(obj.GetType(), prop);
            if (p != null && IsOwner(obj.GetType(), owner)) { AssignOrAdd(obj, p, values); return; }
            if (obj is BindableObject b)
            {
                var v = values.FirstOrDefault();
                b.SetCore(owner + "." + prop, v, null);
                if (obj is Element parent && v is Element child) parent.Adopt(child);
            }
        }

        static bool IsOwner(Type t, string owner)
        {
            for (; t != null; t = t.BaseType) if (t.Name == owner) return true;
            return false;
        }

        static void AssignOrAdd(object obj, PropertyInfo p, List<object> values)
        {
            if (values.Count == 1 && p.CanWrite && (values[0] == null || p.PropertyType.IsInstanceOfType(values[0]))) { p.SetValue(obj, values[0]); return; }
            if (p.GetValue(obj) is IList list) { foreach (var v in values) list.Add(v); return; }
            p.SetValue(obj, ConvertValue(values.FirstOrDefault(), p.PropertyType));
        }

        static void SetMember(object obj, string name, string raw, XElement e, Ctx ctx)
        {
            object value = raw.StartsWith('{') && !raw.StartsWith("{}") ? Markup(raw, e, ctx) : raw.StartsWith("{}") ? raw[2..] : raw;
            var type = obj.GetType();
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                var owner = name[..dot];
                var prop = name[(dot + 1)..];
                if (IsOwner(type, owner) && BindableObject.ClrProperty(type, prop) is { } own) { SetClr(obj, own, value); return; }
                var ownerType = ResolveType(XName.Get(owner, MauiNs), e, ctx);
                if (ownerType?.GetField(prop + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is BindableProperty bp)
                    ((BindableObject)obj).SetValue(bp, ConvertValue(value, bp.ReturnType));
                else (obj as BindableObject)?.SetCore(name, value, null);
                return;
            }
            var ev = type.GetEvent(name);
            if (ev != null)
            {
                var m = ctx.Root.GetType().GetMethod(raw, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException($"XAML {ctx.Path}: no method {raw} for event {name}");
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m));
                return;
            }
            var p = BindableObject.ClrProperty(type, name);
            if (p != null) { SetClr(obj, p, value); return; }
            // An unknown attribute is only written to standard error, and a name in quiet not even
            // that. MAUI reports an unknown property as a XAML parse error.
            if (!quiet.Contains(name)) Console.Error.WriteLine($"XAML {ctx.Path}: no property '{name}' on '{type.Name}'");
        }

        static void SetClr(object obj, PropertyInfo p, object value)
        {
            if (value is BindingBase b) { ((BindableObject)obj).SetBinding(p.Name, b, p.PropertyType); return; }
            p.SetValue(obj, ConvertValue(value, p.PropertyType));
        }

        // ---- markup extensions: {Name positional, Key=Value, ...}

        static object Markup(string text, XElement e, Ctx ctx)
        {
            int i = 1;
            return ParseMarkup(text, ref i, e, ctx);
        }

        static object ParseMarkup(string s, ref int i, XElement e, Ctx ctx)
        {
            SkipWs(s, ref i);
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
            var name = s[start..i];
            var positional = new List<object>();
            var named = new Dictionary<string, object>();
            while (i < s.Length && s[i] != '}')
            {
                SkipWs(s, ref i);
                if (s[i] == ',') { i++; continue; }
                if (s[i] == '}') break;
                object key = null, val;
                val = ParseArg(s, ref i, e, ctx);
                SkipWs(s, ref i);
                if (i < s.Length && s[i] == '=' && val is string k)
                {
                    i++;
                    key = k;
                    SkipWs(s, ref i);
                    val = ParseArg(s, ref i, e, ctx);
                }
                if (key != null) named[(string)key] = val; else positional.Add(val);
            }
            i++;
            object Arg(string key, int pos = -1) => named.TryGetValue(key, out var v) ? v : pos >= 0 && pos < positional.Count ? positional[pos] : null;

            switch (name.Contains(':') ? name[(name.IndexOf(':') + 1)..] : name)
            {
                case "Binding":
                    return new Binding
                    {
                        Path = (string)Arg("Path", 0),
                        Mode = Arg("Mode") is string m ? Enum.Parse<BindingMode>(m) : BindingMode.Default,
                        Source = Arg("Source"),
                        Converter = Arg("Converter") as IValueConverter,
                        ConverterParameter = Arg("ConverterParameter"),
                        StringFormat = (string)Arg("StringFormat"),
                    };
                case "StaticResource": return Resource((string)Arg("Key", 0), ctx);
                case "Reference": return new ReferenceSource(ctx.Scope, (string)Arg("Name", 0));
                case "RelativeSource":
                    var rs = new RelativeSource { AncestorType = Arg("AncestorType") as Type };
                    if ((Arg("Mode", 0) as string) is { } mode) rs.Mode = Enum.Parse<RelativeBindingSourceMode>(mode);
                    if (Arg("AncestorLevel") is string lvl) rs.AncestorLevel = int.Parse(lvl);
                    return rs;
                case "Type": return TryResolveTypeName((string)Arg("TypeName", 0), e, ctx);
                case "Null": return null;
                case "Static":
                    var member = (string)Arg("Member", 0);
                    int dot = member.LastIndexOf('.');
                    var st = TryResolveTypeName(member[..dot], e, ctx);
                    var mi = (MemberInfo)st?.GetField(member[(dot + 1)..]) ?? st?.GetProperty(member[(dot + 1)..]);
                    if (mi == null) Console.Error.WriteLine($"XAML {ctx.Path}: x:Static member not found: {member}");
                    return mi is FieldInfo f ? f.GetValue(null) : (mi as PropertyInfo)?.GetValue(null);
                case "DataTemplate": return new DataTemplate(TryResolveTypeName((string)Arg("TypeName", 0), e, ctx));
                // Always takes the Light value, falling back to Default, fixed at load time. MAUI
                // follows the current app theme and updates when it changes.
                case "AppThemeBinding": return Arg("Light") ?? Arg("Default");
                // Always takes the Android value or Default, whatever the platform, unlike MAUI,
                // which picks the value for the platform the app runs on.
                case "OnPlatform": return Arg("Android") ?? Arg("Default");
                // Only the extensions listed above are known. A custom class implementing
                // IMarkupExtension, which MAUI accepts, throws here.
                default: throw new InvalidOperationException($"XAML {ctx.Path}: unknown markup extension {name}");
            }
        }

        static object ParseArg(string s, ref int i, XElement e, Ctx ctx)
        {
            if (s[i] == '{') { i++; return ParseMarkup(s, ref i, e, ctx); }
            if (s[i] == '\'')
            {
                int end = s.IndexOf('\'', i + 1);
                var q = s[(i + 1)..end];
                i = end + 1;
                return q;
            }
            int start = i, depth = 0;
            while (i < s.Length && (depth > 0 || (s[i] != ',' && s[i] != '}' && s[i] != '=')))
            {
                if (s[i] == '{') depth++; else if (s[i] == '}') depth--;
                i++;
            }
            return s[start..i].Trim();
        }

        static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Resource(string key, Ctx ctx)
        {
            for (int i = ctx.Stack.Count - 1; i >= 0; i--)
            {
                var rd = ctx.Stack[i] switch
                {
                    ResourceDictionary d => d,
                    VisualElement v => v.ResourcesOrNull,
                    Application a => a.Resources,
                    _ => null
                };
                if (rd != null && rd.TryGetValue(key, out var v1)) return v1;
            }
            if (Application.Current?.Resources.TryGetValue(key, out var v2) == true) return v2;
            // A missing key is logged and gives null, unlike MAUI, which throws a XAML parse
            // exception.
            Console.Error.WriteLine($"XAML {ctx.Path}: StaticResource not found for key {key}");
            return null;
        }

        // ---- types

        static Type ResolveType(XName name, XElement e, Ctx ctx)
        {
            var ns = name.NamespaceName;
            var n = name.LocalName;
            if (ns == XNs)
                return n switch { "String" => typeof(string), "Double" => typeof(double), "Int32" => typeof(int), "Boolean" => typeof(bool), "Object" => typeof(object), _ => null };
            if (ns == MauiNs) return stubTypes.GetValueOrDefault("m:" + n);
            if (ns == ToolkitNs) return stubTypes.GetValueOrDefault("tk:" + n);
            if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns["clr-namespace:".Length..].Split(';');
                var full = parts[0] + "." + n;
                return ctx.Asm.GetType(full) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
            }
            return null;
        }

        static Type TryResolveTypeName(string prefixed, XElement e, Ctx ctx)
        {
            if (string.IsNullOrEmpty(prefixed)) return null;
            int c = prefixed.IndexOf(':');
            var ns = c < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(prefixed[..c]);
            return ns == null ? null : ResolveType(ns + (c < 0 ? prefixed : prefixed[(c + 1)..]), e, ctx);
        }

        // ---- values

        /// <summary>Converts a XAML text (or any value) to the type of the property it is set on.</summary>
        public static object ConvertValue(object value, Type type)
        {
            if (type == null || type == typeof(object) || value == null && !type.IsValueType) return value;
            if (value == null) return Nullable.GetUnderlyingType(type) != null ? null : Activator.CreateInstance(type);
            if (type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value is not string s)
            {
                if (type == typeof(string)) return value.ToString();
                try { return Convert.ChangeType(value, type, CultureInfo.InvariantCulture); } catch (Exception) { return value; }
            }
            s = s.Trim();
            var inv = CultureInfo.InvariantCulture;
            if (type.IsEnum) return Enum.Parse(type, s.Replace('|', ','), true);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(double) && !double.TryParse(s, NumberStyles.Float, inv, out _) && Enum.TryParse<NamedSize>(s, out var ns))
                return Device.GetNamedSize(ns, (Type)null);
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(s, type, inv);
            if (type == typeof(Color)) return Color.Parse(s);
            if (type == typeof(Thickness)) return Microsoft.Maui.Converters.ThicknessTypeConverter.Parse(s);
            if (type == typeof(GridLength)) return GridLength.Parse(s);
            if (type == typeof(RowDefinitionCollection))
            {
                var r = new RowDefinitionCollection();
                r.AddRange(s.Split(',').Select(x => new RowDefinition(GridLength.Parse(x))));
                return r;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var r = new ColumnDefinitionCollection();
                r.AddRange(s.Split(',').Select(x => new ColumnDefinition(GridLength.Parse(x))));
                return r;
            }
            if (type == typeof(DateTime)) return DateTime.Parse(s, inv);
            if (type == typeof(ImageSource)) return ImageSource.FromFile(s);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            var member = (MemberInfo)type.GetField(s, BindingFlags.Public | BindingFlags.Static) ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static);
            if (member is FieldInfo f && f.FieldType == type) return f.GetValue(null);
            if (member is PropertyInfo pi && pi.PropertyType == type) return pi.GetValue(null);
            return Convert.ChangeType(s, type, inv);
        }
    }
}
