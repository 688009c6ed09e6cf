// A plain stand-in of the Android platform for running the app on .NET: the resource table.
// Ids come from the app's generated Resource class (found by its ResourceDesignerAttribute);
// values come from the XML files in the Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Runtime
{
    internal static class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";

        private static readonly object Gate = new object();
        private static Type _appType;
        private static bool _appTypeSearched;
        private static Dictionary<int, (string Type, string Name)> _byId;
        private static Dictionary<string, int> _byName;
        private static int _nextSynthetic = 0x7F7F0000;
        private static Dictionary<string, string> _files;
        private static Dictionary<string, XElement> _values;
        private static readonly Dictionary<string, XDocument> Xml = new Dictionary<string, XDocument>();
        private static readonly HashSet<string> Warned = new HashSet<string>();

        // Nested class names of a generated Resource class and the resource types they hold.
        private static readonly Dictionary<string, string> NestedToType = new Dictionary<string, string>
        {
            ["Id"] = "id", ["Layout"] = "layout", ["String"] = "string", ["Color"] = "color",
            ["Drawable"] = "drawable", ["Array"] = "array", ["Animation"] = "anim", ["Animator"] = "animator",
            ["Menu"] = "menu", ["Xml"] = "xml", ["Mipmap"] = "mipmap", ["Style"] = "style",
            ["Dimension"] = "dimen", ["Boolean"] = "bool", ["Integer"] = "integer", ["Attribute"] = "attr",
            ["Raw"] = "raw", ["Font"] = "font", ["Plurals"] = "plurals",
        };

        /// <summary>The folder holding layout/, values/, menu/ …</summary>
        public static string Folder =>
            Android.App.StandInHost.ResourcesFolder
            ?? Environment.GetEnvironmentVariable("ANDROID_STANDIN_RESOURCES")
            ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Type AppResourceType
        {
            get
            {
                lock (Gate)
                {
                    if (!_appTypeSearched || _appType == null)
                    {
                        _appTypeSearched = true;
                        _appType = DesignerTypes(true).FirstOrDefault();
                    }
                    return _appType;
                }
            }
        }

        public static IEnumerable<Type> LibraryResourceTypes() => DesignerTypes(false);

        private static IEnumerable<Type> DesignerTypes(bool application)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                foreach (var attr in asm.GetCustomAttributes<ResourceDesignerAttribute>())
                {
                    if (attr.IsApplication != application) continue;
                    var t = asm.GetType(attr.FullName, false);
                    if (t != null) yield return t;
                }
            }
        }

        private static bool _idsFromApp;

        private static void EnsureIds()
        {
            if (_byId != null && (_idsFromApp || AppResourceType == null)) return;
            lock (Gate)
            {
                if (_byId != null && (_idsFromApp || AppResourceType == null)) return;
                var byId = new Dictionary<int, (string, string)>();
                var byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var (type, name, id) in Framework.All)
                {
                    byId[id] = (type, name);
                    byName["android:" + type + "/" + name] = id;
                }
                var app = AppResourceType;
                if (app != null)
                {
                    foreach (var nested in app.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (!NestedToType.TryGetValue(nested.Name, out var type)) continue;
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (field.FieldType != typeof(int)) continue;
                            var id = (int)field.GetValue(null);
                            byId.TryAdd(id, (type, field.Name));
                            byName.TryAdd(type + "/" + field.Name, id);
                        }
                    }
                }
                // Ids handed out for names the table lacked stay valid.
                if (_byName != null)
                {
                    foreach (var pair in _byName)
                        if (pair.Value >= 0x7F7F0000 && byName.TryAdd(pair.Key, pair.Value))
                            byId.TryAdd(pair.Value, _byId[pair.Value]);
                }
                _idsFromApp = app != null;
                _byName = byName;
                _byId = byId;
            }
        }

        /// <summary>The id of a resource name; unknown names get a fresh id when create is set, else 0.</summary>
        public static int GetId(string type, string name, bool framework = false, bool create = true)
        {
            EnsureIds();
            var key = (framework ? "android:" : "") + type + "/" + name;
            lock (Gate)
            {
                if (_byName.TryGetValue(key, out var id)) return id;
                if (!create) return 0;
                id = _nextSynthetic++;
                _byName[key] = id;
                _byId[id] = (type, name);
                return id;
            }
        }

        public static bool TryGetName(int id, out string type, out string name)
        {
            EnsureIds();
            lock (Gate)
            {
                if (_byId.TryGetValue(id, out var entry))
                {
                    type = entry.Type;
                    name = entry.Name;
                    return true;
                }
            }
            type = name = null;
            return false;
        }

        public static string NameOf(int id) => TryGetName(id, out _, out var name) ? name : null;

        /// <summary>Splits "@+id/x", "@string/x", "@android:id/text1" into its parts.</summary>
        public static bool TryParseReference(string value, out string type, out string name, out bool framework)
        {
            type = name = null;
            framework = false;
            // A "?" theme-attribute reference is parsed like an "@" one, so it stands for the
            // attribute's own id; Android would resolve it through the current theme instead.
            if (string.IsNullOrEmpty(value) || (value[0] != '@' && value[0] != '?')) return false;
            var body = value.Substring(1).TrimStart('+');
            if (body.StartsWith("android:", StringComparison.Ordinal))
            {
                framework = true;
                body = body.Substring(8);
            }
            var slash = body.IndexOf('/');
            if (slash <= 0) return false;
            type = body.Substring(0, slash);
            name = body.Substring(slash + 1);
            return true;
        }

        /// <summary>The id a reference names ("@+id/x" gets a new id if the table lacks it).</summary>
        public static int ResolveReference(string value)
        {
            if (!TryParseReference(value, out var type, out var name, out var framework)) return 0;
            return GetId(type, name, framework);
        }

        // ---- files ----

        /// <summary>The path of res/{folder}/{name}.*, name matched case-insensitively.</summary>
        public static string FindFile(string folder, string name)
        {
            lock (Gate)
            {
                if (_files == null)
                {
                    _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    if (Directory.Exists(Folder))
                    {
                        // Every qualified folder (layout-land, layout-v21, drawable-hdpi …) feeds
                        // its plain kind, and the shortest folder name wins a clash; Android
                        // instead picks among them by the device's configuration.
                        foreach (var dir in Directory.GetDirectories(Folder).OrderBy(d => d.Length))
                        {
                            // "layout-v21" serves as "layout" when the plain folder lacks the file.
                            var kind = Path.GetFileName(dir).Split('-')[0];
                            foreach (var file in Directory.GetFiles(dir))
                                _files.TryAdd(kind + "/" + Path.GetFileNameWithoutExtension(file), file);
                        }
                    }
                }
                return _files.TryGetValue(folder + "/" + name, out var path) ? path : null;
            }
        }

        /// <summary>The parsed XML of a layout, menu or anim resource by its id.</summary>
        public static XDocument LoadXml(int id, string folder)
        {
            if (!TryGetName(id, out var type, out var name))
                throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}");
            var path = FindFile(folder, name);
            if (path == null)
                throw new Android.Content.Res.Resources.NotFoundException($"{folder}/{name} (0x{id:x}) is not in {Folder}");
            lock (Gate)
            {
                if (!Xml.TryGetValue(path, out var doc))
                {
                    doc = XDocument.Load(path);
                    Xml[path] = doc;
                }
                return doc;
            }
        }

        // ---- values ----

        private static Dictionary<string, XElement> Values
        {
            get
            {
                lock (Gate)
                {
                    if (_values != null) return _values;
                    var values = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
                    // Only values/ itself is read, so values-fr, values-night and other qualified
                    // folders are ignored, where Android would choose among them by locale and
                    // configuration.
                    var dir = Path.Combine(Folder, "values");
                    if (Directory.Exists(dir))
                    {
                        foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f))
                        {
                            foreach (var e in XDocument.Load(file).Root.Elements())
                            {
                                var name = (string)e.Attribute("name");
                                if (name == null) continue;
                                var kind = e.Name.LocalName switch
                                {
                                    "string-array" or "integer-array" or "array" => "array",
                                    "item" => (string)e.Attribute("type") ?? "item",
                                    var other => other,
                                };
                                values.TryAdd(kind + "/" + name, e);
                            }
                        }
                    }
                    _values = values;
                    return values;
                }
            }
        }

        private static XElement FindValue(int id, string kind)
        {
            if (!TryGetName(id, out _, out var name))
                throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}");
            return Values.TryGetValue(kind + "/" + name, out var e) ? e : null;
        }

        public static string GetString(int id)
        {
            var e = FindValue(id, "string");
            // A missing string gives its name and a warning here; Android's getString throws
            // Resources.NotFoundException.
            if (e == null)
            {
                var name = NameOf(id);
                Warn("string/" + name, $"string '{name}' is not in values/*.xml; its name stands in");
                return name;
            }
            return ResolveText(e);
        }

        public static string[] GetStringArray(int id)
        {
            var e = FindValue(id, "array");
            if (e == null) throw new Android.Content.Res.Resources.NotFoundException($"array {NameOf(id)}");
            return e.Elements("item").Select(ResolveText).ToArray();
        }

        public static int GetColor(int id)
        {
            var e = FindValue(id, "color");
            // A missing color gives opaque black here instead of Android's
            // Resources.NotFoundException.
            if (e == null)
            {
                Warn("color/" + NameOf(id), $"color '{NameOf(id)}' is not in values/*.xml; black stands in");
                return unchecked((int)0xFF000000);
            }
            return ParseColor(e.Value.Trim());
        }

        public static int ParseColor(string value)
        {
            if (value.StartsWith("@"))
                return GetColor(ResolveReference(value));
            var hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            var v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6) v |= 0xFF000000;
            return unchecked((int)v);
        }

        /// <summary>The text of a value element: references followed, quotes and escapes undone.</summary>
        public static string ResolveText(XElement e)
        {
            var raw = string.Concat(e.Nodes().Select(n => n is XElement x ? x.Value : (n as XText)?.Value ?? ""));
            return ResolveText(raw);
        }

        public static string ResolveText(string raw)
        {
            if (raw == null) return null;
            var trimmed = raw.Trim();
            if (trimmed.StartsWith("@") && TryParseReference(trimmed, out var type, out _, out _) && type == "string")
                return GetString(ResolveReference(trimmed));
            var sb = new StringBuilder();
            var quoted = false;
            var lastSpace = false;
            for (var i = 0; i < trimmed.Length; i++)
            {
                var c = trimmed[i];
                if (c == '\\' && i + 1 < trimmed.Length)
                {
                    var n = trimmed[++i];
                    sb.Append(n switch { 'n' => '\n', 't' => '\t', _ => n });
                    lastSpace = false;
                    continue;
                }
                if (c == '"') { quoted = !quoted; continue; }
                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (!lastSpace) sb.Append(' ');
                    lastSpace = true;
                    continue;
                }
                sb.Append(c);
                lastSpace = false;
            }
            return sb.ToString();
        }

        /// <summary>Turns a Java format ("%1$s", "%d", "%.2f") into a .NET composite format.</summary>
        public static string ToNetFormat(string javaFormat)
        {
            var sb = new StringBuilder();
            var next = 0;
            var spec = new Regex(@"\G%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])");
            for (var i = 0; i < javaFormat.Length; i++)
            {
                var c = javaFormat[i];
                if (c == '{') { sb.Append("{{"); continue; }
                if (c == '}') { sb.Append("}}"); continue; }
                if (c != '%') { sb.Append(c); continue; }
                var m = spec.Match(javaFormat, i);
                if (!m.Success) { sb.Append(c); continue; }
                i += m.Length - 1;
                var conv = m.Groups[5].Value;
                if (conv == "%") { sb.Append('%'); continue; }
                if (conv == "n") { sb.Append('\n'); continue; }
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value.TrimEnd('$')) - 1 : next++;
                var width = m.Groups[3].Success ? "," + (m.Groups[2].Value.Contains('-') ? "-" : "") + m.Groups[3].Value : "";
                // Precision is used only by %f and %e, so Java's "%.3s", which cuts the string to
                // three characters, keeps the whole string here; flags other than '-', ',' and '0'
                // are dropped, so "%+d" gives "5" where Java gives "+5".
                var precision = m.Groups[4].Success ? m.Groups[4].Value.Substring(1) : null;
                var format = conv switch
                {
                    "f" => ":F" + (precision ?? "6"),
                    "e" or "E" => ":E" + (precision ?? "6"),
                    "x" => ":x",
                    "X" => ":X",
                    "d" when m.Groups[2].Value.Contains(',') => ":N0",
                    "d" when m.Groups[2].Value.Contains('0') && m.Groups[3].Success => ":D" + m.Groups[3].Value,
                    _ => "",
                };
                if (format.StartsWith(":D")) width = "";
                sb.Append('{').Append(index).Append(width).Append(format).Append('}');
            }
            return sb.ToString();
        }

        public static string Format(string javaFormat, object[] args)
        {
            // With no arguments the text comes back unchanged, so "%%" stays doubled; Android's
            // getString(id, args) still runs Java's String.format then, which would give "%".
            if (args == null || args.Length == 0) return javaFormat;
            var netArgs = args.Select(a => Java.Lang.Object.Unwrap(a)).ToArray();
            return string.Format(CultureInfo.CurrentCulture, ToNetFormat(javaFormat), netArgs);
        }

        public static void Warn(string key, string message)
        {
            lock (Warned)
            {
                if (!Warned.Add(key)) return;
            }
            Console.Error.WriteLine("[android stand-in] " + message);
        }

        /// <summary>The few framework resources the app names (Android.Resource.*).</summary>
        internal static class Framework
        {
            public static readonly (string Type, string Name, int Id)[] All =
            {
                ("id", "text1", Android.Resource.Id.Text1),
                ("id", "button1", Android.Resource.Id.Button1),
                ("id", "button2", Android.Resource.Id.Button2),
                ("id", "button3", Android.Resource.Id.Button3),
                ("id", "message", Android.Resource.Id.Message),
                ("id", "title", Android.Resource.Id.Title),
                ("layout", "simple_spinner_item", Android.Resource.Layout.SimpleSpinnerItem),
                ("layout", "simple_spinner_dropdown_item", Android.Resource.Layout.SimpleSpinnerDropDownItem),
                ("drawable", "ic_dialog_alert", Android.Resource.Drawable.IcDialogAlert),
            };


            public static bool IsSimpleTextLayout(int layoutId) =>
                layoutId == Android.Resource.Layout.SimpleSpinnerItem
                || layoutId == Android.Resource.Layout.SimpleSpinnerDropDownItem;
        }
    }
}
