// Stand-in for the CAD host's .NET API (the host is not to be had here): only the members that the
// plug-in calls, plus the few that the stand-in host program and the tests use to play the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>The host creates each type that implements this and calls Initialize on load.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Marks a method that users call at the command line as (GlobalName).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }

        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class ResultBuffer { }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message) => Console.Write(message);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void BeginQuitEventHandler(object sender, EventArgs e);

    public class Document
    {
        public EditorInput.Editor Editor { get; } = new EditorInput.Editor();
    }

    public class DocumentCollection
    {
        private readonly List<Document> open = new List<Document>();

        public int Count => open.Count;
        public Document MdiActiveDocument => open.LastOrDefault();

        public void Open() => open.Add(new Document());
        public void Close() => open.Remove(MdiActiveDocument);
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static void ReloadAllMenus() => Console.WriteLine("Menus reloaded.");
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>();

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Version Version { get; set; } = new Version(24, 3);
        public static event BeginQuitEventHandler BeginQuit;

        public static object GetSystemVariable(string name) => systemVariables[name];
        public static void SetSystemVariable(string name, object value) => systemVariables[name] = value;
        public static void Quit() => BeginQuit?.Invoke(null, EventArgs.Empty);
    }
}

namespace Autodesk.Windows
{
    public class UIElementActivatedEventArgs : EventArgs { }

    public static class ComponentManager
    {
        public static event EventHandler<UIElementActivatedEventArgs> UIElementActivated;

        public static void Activate() => UIElementActivated?.Invoke(null, new UIElementActivatedEventArgs());
    }
}

// The plug-in imports these namespaces and uses nothing from them.
namespace Autodesk.AutoCAD.Windows { internal class Unused { } }
namespace Autodesk.AutoCAD.Geometry { internal class Unused { } }
namespace Autodesk.AutoCAD.Colors { internal class Unused { } }
