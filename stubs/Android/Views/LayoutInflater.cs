// A plain stand-in of the Android platform for running the app on .NET: LayoutInflater. It builds
// a view tree from the app's layout XML: the tag names the view class (simple names are platform
// widgets, dotted names are full class names, matched case-insensitively or by [Register] name),
// <fragment android:name> creates and starts that fragment, <include> and <merge> are honoured.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly object TypesGate = new object();
        private static Dictionary<string, Type> _viewTypes;
        private static int _assemblyCount;

        internal LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) =>
            context is Activity activity ? activity.LayoutInflater : new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the layout; attached to root it returns root, else the layout's own root view.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            if (ResourceTable.Framework.IsSimpleTextLayout(resource))
            {
                var text = new Android.Widget.TextView(Context) { Id = Android.Resource.Id.Text1 };
                return Attach(text, root, attachToRoot);
            }
            var element = ResourceTable.LoadXml(resource, "layout").Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root);
                return root;
            }
            var view = CreateView(element, root);
            if (view is ViewGroup group) InflateChildren(element, group);
            return Attach(view, root, attachToRoot);
        }

        private static View Attach(View view, ViewGroup root, bool attachToRoot)
        {
            if (root == null) return view;
            // The view gets root.LayoutParamsForChild(), which is given none of the element's
            // attributes, so layout_width, layout_height and the other layout_* values are not
            // read. Android builds these params from them through the root's generateLayoutParams.
            view.LayoutParameters ??= root.LayoutParamsForChild();
            if (!attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        private void InflateChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                var tag = child.Name.LocalName;
                // Both tags are skipped here. Android makes the parent request focus for
                // <requestFocus>, and sets a keyed tag on the parent for <tag>.
                if (tag == "requestFocus" || tag == "tag") continue;
                if (tag == "include")
                {
                    Include(child, parent);
                    continue;
                }
                if (tag == "fragment" || (child.Attribute(ResourceTable.AndroidNs + "name") != null && tag.EndsWith("FragmentContainerView")))
                {
                    AddFragment(child, parent);
                    continue;
                }
                var view = CreateView(child, parent);
                // As in Attach, the child's layout_* attributes do not shape its params.
                view.LayoutParameters = parent.LayoutParamsForChild();
                parent.AddView(view);
                if (view is ViewGroup group) InflateChildren(child, group);
            }
        }

        private void Include(XElement include, ViewGroup parent)
        {
            var layout = ResourceTable.ResolveReference((string)include.Attribute("layout"));
            var before = parent.ChildCount;
            var element = ResourceTable.LoadXml(layout, "layout").Root;
            if (element.Name.LocalName == "merge")
            {
                InflateChildren(element, parent);
                return;
            }
            var view = Inflate(layout, parent, false);
            parent.AddView(view);
            // Only android:id and android:visibility of the <include> carry over to the included
            // root. Android also applies the include's layout_* attributes, which are dropped
            // here.
            var attrs = new XmlAttributeSet(include);
            var id = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "id");
            if (id != null) view.Id = int.Parse(id.Substring(1));
            var visibility = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "visibility");
            if (visibility != null)
                view.Visibility = visibility switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
        }

        private void AddFragment(XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            var className = (string)element.Attribute(ResourceTable.AndroidNs + "name") ?? (string)element.Attribute("class");
            var type = FindType(className, typeof(AndroidX.Fragment.App.Fragment))
                ?? throw new InvalidOperationException($"no fragment class '{className}'");
            var id = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "id");
            var activity = Context as Activity
                ?? throw new InvalidOperationException($"<fragment> {className} needs an activity to inflate into");
            var fragment = (AndroidX.Fragment.App.Fragment)Activator.CreateInstance(type);
            activity.Fragments.AddFromLayout(fragment, id == null ? View.NoId : int.Parse(id.Substring(1)),
                (string)element.Attribute(ResourceTable.AndroidNs + "tag"), parent);
        }

        private View CreateView(XElement element, ViewGroup parent)
        {
            var tag = element.Name.LocalName;
            if (tag == "view") tag = (string)element.Attribute("class") ?? tag;
            var type = tag.Contains('.') ? FindType(tag, typeof(View)) : FindPlatformWidget(tag);
            if (type == null)
            {
                ResourceTable.Warn("tag/" + tag, $"no view class for <{tag}>; a plain {(element.HasElements ? "FrameLayout" : "View")} stands in");
                type = element.HasElements ? typeof(Android.Widget.FrameLayout) : typeof(View);
            }
            var attrs = new XmlAttributeSet(element);
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (withAttrs != null) return (View)withAttrs.Invoke(new object[] { Context, attrs });
            var plain = type.GetConstructor(new[] { typeof(Context) })
                ?? throw new InvalidOperationException($"{type.FullName} has no (Context) or (Context, IAttributeSet) constructor");
            var view = (View)plain.Invoke(new object[] { Context });
            view.ApplyAttributes(attrs);
            return view;
        }

        private static Type FindPlatformWidget(string simpleName)
        {
            var asm = typeof(View).Assembly;
            foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
            {
                var t = asm.GetType(ns + simpleName, false);
                if (t != null && typeof(View).IsAssignableFrom(t)) return t;
            }
            return null;
        }

        /// <summary>A class by full name (any case) or [Register] name; else the only one with that simple name.</summary>
        internal static Type FindType(string name, Type baseType)
        {
            for (var pass = 0; pass < 2; pass++)
            {
                var types = KnownTypes(pass == 1);
                if (types.TryGetValue(name, out var t) && baseType.IsAssignableFrom(t)) return t;
                if (name.StartsWith("com.google.android.material.", StringComparison.OrdinalIgnoreCase)
                    && types.TryGetValue("Google.Android.Material." + name.Substring(28), out t) && baseType.IsAssignableFrom(t))
                    return t;
                var simple = name.Substring(name.LastIndexOf('.') + 1);
                // Android loads a dotted tag only by its exact class name. This fallback also
                // accepts any letter case, and a single class that shares the simple name.
                var bySimple = types.Values.Distinct().Where(x => baseType.IsAssignableFrom(x) && string.Equals(x.Name, simple, StringComparison.OrdinalIgnoreCase)).ToList();
                if (bySimple.Count == 1) return bySimple[0];
            }
            return null;
        }

        private static Dictionary<string, Type> KnownTypes(bool loadReferences)
        {
            lock (TypesGate)
            {
                if (loadReferences)
                {
                    // Libraries the app references but has not touched yet.
                    var entry = Assembly.GetEntryAssembly();
                    var apps = AppDomain.CurrentDomain.GetAssemblies()
                        .Where(a => a.GetCustomAttributes<ResourceDesignerAttribute>().Any()).Append(entry).Where(a => a != null);
                    foreach (var app in apps.ToList())
                        foreach (var reference in app.GetReferencedAssemblies())
                        {
                            try { Assembly.Load(reference); }
                            catch { /* not there: skip */ }
                        }
                }
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (_viewTypes != null && assemblies.Length == _assemblyCount) return _viewTypes;
                var map = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (var asm in assemblies)
                {
                    if (asm.IsDynamic) continue;
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                    {
                        if (!t.IsClass || t.IsAbstract || t.FullName == null) continue;
                        if (!typeof(View).IsAssignableFrom(t) && !typeof(AndroidX.Fragment.App.Fragment).IsAssignableFrom(t)) continue;
                        map.TryAdd(t.FullName.Replace('+', '.'), t);
                        var register = t.GetCustomAttribute<RegisterAttribute>(false);
                        if (register != null) map.TryAdd(register.Name.Replace('/', '.'), t);
                    }
                }
                _assemblyCount = assemblies.Length;
                _viewTypes = map;
                return map;
            }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        string GetAttributeValue(string namespaceURI, string name);
    }

    /// <summary>A layout element's attributes; resource references come back as "@" + id, as on the platform.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly XElement _element;

        public XmlAttributeSet(XElement element) { _element = element; }

        public string GetAttributeValue(string namespaceURI, string name)
        {
            var value = (string)_element.Attribute(XName.Get(name, namespaceURI ?? ""));
            if (value == null) return null;
            if (value.StartsWith("@") && !value.StartsWith("@null") && ResourceTable.TryParseReference(value, out _, out _, out _))
                return "@" + ResourceTable.ResolveReference(value);
            return value;
        }
    }
}
