// Stand-in for the CAD host: opens one drawing, loads the plug-in as the host does, then takes one
// typed command a line: (NAME) calls a LispFunction, CLOSE closes the drawing, RIBBON clicks a
// ribbon element, QUIT or the end of input quits.
// Arguments: the main menu file's path without ".cuix", the current workspace, the host version.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;

Application.SetSystemVariable("MENUNAME", args[0]);
Application.SetSystemVariable("WSCURRENT", args[1]);
Application.Version = new Version(args.Length > 2 ? args[2] : "24.3");
Application.DocumentManager.Open();

Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "ManagedApplication.dll"));
IExtensionApplication[] apps = plugin.GetTypes()
    .Where(type => typeof(IExtensionApplication).IsAssignableFrom(type))
    .Select(type => (IExtensionApplication)Activator.CreateInstance(type)).ToArray();
try
{
    foreach (IExtensionApplication app in apps)
        app.Initialize();
}
catch (Exception)
{
    Console.WriteLine("\nLoad failed: ManagedApplication.dll");
    return 1;
}

string line;
while ((line = Console.ReadLine()?.Trim()) != null && line != "QUIT")
{
    if (line == "CLOSE")
        Application.DocumentManager.Close();
    else if (line == "RIBBON")
        ComponentManager.Activate();
    else if (line.StartsWith("("))
    {
        string name = line.Trim('(', ')');
        MethodInfo function = plugin.GetTypes().SelectMany(type => type.GetMethods())
            .FirstOrDefault(method => method.GetCustomAttribute<LispFunctionAttribute>()?.GlobalName == name);
        if (function == null)
            Console.WriteLine("; error: no function definition: " + name);
        else
            function.Invoke(null, new object[] { new ResultBuffer() });
    }
}

Application.Quit();
foreach (IExtensionApplication app in apps)
    app.Terminate();
return 0;
