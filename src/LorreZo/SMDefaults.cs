/*
 * Gives the folder the calling assembly was loaded from, as a local path ending in a backslash.
 */
using System;
using System.IO;

using System.Windows;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace LorreZo
{
    public class SMDefaults
    {
        public static string AssemblyLoadDirectory
        {
            get
            {
                string instPath = System.Reflection.Assembly.GetCallingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(instPath);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\";
            }
        }
    }
}
