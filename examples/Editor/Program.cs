// Does the editor's part for the editor extensions 003, 004, 009, 012 and 017: loads them (InitializeOnLoad),
// runs their menu items, draws their inspectors (picking an entry in the readme's popup), drawer and toolbar
// button, and collects the ad network ids from a project's packages. Usage: Editor.Example.exe [listing-url]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Cloud.Collaborate;
using UnityEditor;
using UnityEngine;
using UnityEngine.Advertisements.Editor;

static class Program
{
    /// <summary>
    /// The extensions' assemblies, each reached through a type it declares. Every scan below looks
    /// only at types in these assemblies.
    /// </summary>
    static readonly Assembly[] Parts = {
        typeof(BELBENEXToolbarButton).Assembly, typeof(AkEventPlayableInspector).Assembly,
        typeof(SkAdNetworkParser).Assembly, typeof(ReadmeEditor).Assembly, typeof(AkPluginActivator).Assembly,
    };

    /// <summary>
    /// Printing and then clearing GUI.Log means the next section's control count starts from zero.
    /// </summary>
    static void PrintDrawn()
    {
        foreach (var line in GUI.Log)
            Console.WriteLine("    | " + line);
        GUI.Log.Clear();
    }

    static void Main(string[] args)
    {
        // One type list, built once, serves every section below.
        var types = Parts.SelectMany(a => a.GetTypes()).ToList();

        Console.WriteLine("Editor load:");
        foreach (var type in types.Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute)))) {
            // This runs the static constructor the way an editor load does for InitializeOnLoad.
            // The runtime runs it at most once per type.
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            Console.WriteLine("  [InitializeOnLoad] " + type.Name);
        }
        // Public and non-public static methods are searched. Each is invoked with no arguments, so
        // each must be parameterless.
        foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                     .Where(m => m.IsDefined(typeof(InitializeOnLoadMethodAttribute)))) {
            method.Invoke(null, null);
            Console.WriteLine("  [InitializeOnLoadMethod] " + method.DeclaringType.Name + "." + method.Name);
        }

        Console.WriteLine("Menu items:");
        // Each MenuItem attribute on a static method becomes its own entry. Entries are ordered by
        // ascending priority, and OrderBy is stable, so equal priorities keep the scan order.
        var items = types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            .SelectMany(m => m.GetCustomAttributes<MenuItem>().Select(a => new { m, a }))
            .OrderBy(i => i.a.priority);
        foreach (var item in items) {
            item.m.Invoke(null, null);
            Console.WriteLine($"  {item.a.menuItem} ({item.a.priority}) -> {item.m.DeclaringType.Name}.{item.m.Name} ran");
        }

        Console.WriteLine("Inspectors:");
        foreach (var type in types.Where(t => typeof(Editor).IsAssignableFrom(t))) {
            // Each Editor subclass found is expected to carry CustomEditor. The inspected object
            // is created fresh and named after its type.
            var inspected = type.GetCustomAttribute<CustomEditor>().inspectedType;
            var target = (UnityEngine.Object)Activator.CreateInstance(inspected);
            target.name = inspected.Name;
            var editor = (Editor)Activator.CreateInstance(type);
            editor.target = target;
            editor.DrawHeader();
            editor.OnInspectorGUI();
            // The count covers every control drawn by both DrawHeader and OnInspectorGUI.
            Console.WriteLine($"  {type.Name} drew {inspected.Name} ({GUI.Log.Count} controls, GUI.changed={GUI.changed})");
            PrintDrawn();
            // Resetting the flag makes the next inspector's GUI.changed reflect only its own
            // drawing.
            GUI.changed = false;
        }

        Console.WriteLine("Readme import popup:");
        var readme = new Readme();
        var readmeEditor = new ReadmeEditor { target = readme };
        readmeEditor.OnInspectorGUI();
        Console.WriteLine($"  drawn: \"{GUI.Log[0]}\", ImportClicked={readme.ImportClicked}");
        const string alreadyImported = "READ ME - Already Imported 'Examples' and 'Documentation(Japanese)'";
        // The popup returns this entry on the next draw, so the second OnInspectorGUI sees the
        // user's pick and can set ImportClicked.
        EditorGUILayout.SetPopupChoice(alreadyImported);
        readmeEditor.OnInspectorGUI();
        Console.WriteLine($"  picked \"{alreadyImported}\": ImportClicked={readme.ImportClicked}");
        // This section's controls are cleared without being printed, and the flag is reset for the
        // drawer below.
        GUI.Log.Clear();
        GUI.changed = false;

        Console.WriteLine("Property drawer:");
        var spawner = new Spawner();
        // The SerializedProperty wraps the spawner's targetTag field, so any value the drawer
        // writes shows up in spawner.targetTag.
        new TagSelectorPropertyDrawer().OnGUI(new Rect(0, 0, 300, 18), new SerializedProperty(spawner, "targetTag"), new GUIContent("Target Tag"));
        Console.WriteLine("  TagSelectorPropertyDrawer drew Spawner.targetTag, now \"" + spawner.targetTag + "\"");
        PrintDrawn();

        Console.WriteLine("Toolbar:");
        var container = new Rect(0, 0, 400, 40);
        var button = new BELBENEXToolbarButton();
        // A Repaint event only draws. The MouseDown that follows at (200, 15) falls inside the
        // 400×40 container and acts as the click.
        Event.current = new Event { type = EventType.Repaint };
        button.OnGUI(container);
        Console.WriteLine("  repaint: focused window " + (EditorWindow.focusedWindow?.GetType().Name ?? "none"));
        Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(200, 15) };
        button.OnGUI(container);
        Console.WriteLine("  click at (200, 15): focused window " + (EditorWindow.focusedWindow?.GetType().Name ?? "none"));
        PrintDrawn();

        Console.WriteLine("Ad network ids:");
        // The "N" format gives 32 hex digits with no hyphens, so each run gets its own project
        // folder.
        var project = Path.Combine(Path.GetTempPath(), "editor-example-" + Guid.NewGuid().ToString("N"));
        var data = Path.Combine(project, "Packages", "com.example.ads", "Editor", "SkAdNetworks");
        Directory.CreateDirectory(data);
        // The package holds two sources under Editor/SkAdNetworks: a JSON file with two ids and a
        // plist with one.
        File.WriteAllText(Path.Combine(project, "Packages", "com.example.ads", "package.json"), "{\"name\":\"com.example.ads\"}");
        File.WriteAllText(Path.Combine(data, "SKAdNetworks.json"),
            "{\"skadnetwork_ids\":[{\"skadnetwork_id\":\"4dzt52r2t5.skadnetwork\"},{\"skadnetwork_id\":\"bvpn9ufa9b.skadnetwork\"}]}");
        File.WriteAllText(Path.Combine(data, "SKAdNetworks.xml"),
            "<?xml version=\"1.0\"?><plist version=\"1.0\"><dict><key>SKAdNetworkItems</key><array>"
            + "<dict><key>SKAdNetworkIdentifier</key><string>v72qych5uu.skadnetwork</string></dict></array></dict></plist>");
        // The local source provider is called with the project as the current directory, as it
        // would be inside an editor.
        Directory.SetCurrentDirectory(project);
        foreach (var parser in SkAdNetworkParser.GetAllParsers()) {
            foreach (var source in new SkAdNetworkLocalSourceProvider().GetSources("SKAdNetworks", parser.GetExtension())) {
                var ids = parser.ParseSource(source);
                // Substring removes the project path and its separator, leaving a path relative to
                // the project.
                Console.WriteLine($"  {source.Path.Substring(project.Length + 1)}: {string.Join(", ", ids)}");
            }
        }
        // An optional listing URL in args[0] is read through the URL parser as well.
        if (args.Length > 0) {
            var remote = new SkAdNetworkRemoteSource { Path = args[0] };
            Console.WriteLine($"  {remote.Path}: {string.Join(", ", new SkAdNetworkUrlParser().ParseSource(remote))}");
        }
        // The project is left before it is deleted, so it is no longer the current directory
        // during the deletion.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(project, true);
    }
}
