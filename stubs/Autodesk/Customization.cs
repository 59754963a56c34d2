// Stand-in for the CAD host's menu customization API (the host is not to be had here). The menu
// file is plain XML of this stand-in's own shape, read and written with XmlSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Autodesk.AutoCAD.Customization
{
    public enum DefaultDisplay { Default }
    public enum TabWorkspaceBehavior { DoNotModifyAutomatically }
    public enum RibbonButtonStyle { LargeWithText, SmallWithText }
    public enum MacroType { Standard }

    /// <summary>The main menu file: read on construction, written by Save.</summary>
    public class CustomizationSection
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CustomizationSection));
        private readonly string path;
        private string saved;

        private CustomizationSection() { }

        /// <summary>Throws when the file is missing or is not a menu.</summary>
        public CustomizationSection(string path)
        {
            this.path = path;
            // A real .cuix file is a zip package, which this reader cannot open.
            CustomizationSection read = (CustomizationSection)serializer.Deserialize(new StringReader(File.ReadAllText(path)));
            MenuGroupName = read.MenuGroupName;
            PartialCuiFiles = read.PartialCuiFiles;
            MenuGroup = read.MenuGroup;
            Workspaces = read.Workspaces;
            saved = ToXml();
        }

        public string MenuGroupName { get; set; }
        public List<string> PartialCuiFiles { get; set; } = new List<string>();
        public MenuGroup MenuGroup { get; set; } = new MenuGroup();
        public WorkspaceCollection Workspaces { get; set; } = new WorkspaceCollection();

        /// <summary>True when the menu in memory differs from what was read or last saved.</summary>
        public bool IsModified => ToXml() != saved;

        public void RemovePartialMenu(string fileName, string menuGroupName)
        {
            if (menuGroupName != MenuGroupName || !PartialCuiFiles.Remove(fileName))
                throw new ArgumentException("No such partial menu: " + fileName);
        }

        public void Save()
        {
            saved = ToXml();
            File.WriteAllText(path, saved);
        }

        private string ToXml()
        {
            StringWriter writer = new StringWriter();
            using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                serializer.Serialize(xml, this, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            return writer.ToString();
        }
    }

    /// <summary>ElementID, and the parent that a constructor or SetParent records.</summary>
    public class CustomizationElement
    {
        internal object Parent;

        public string ElementID { get; set; }
    }

    public class MenuGroup
    {
        public List<MacroGroup> MacroGroups { get; set; } = new List<MacroGroup>();
        public RibbonRoot RibbonRoot { get; set; } = new RibbonRoot();
    }

    public class MacroGroup
    {
        public string Name { get; set; }
        public List<MenuMacro> MenuMacros { get; set; } = new List<MenuMacro>();

        public MenuMacro CreateMenuMacro(string name, string command, string tag, string helpString,
            MacroType type, string smallImage, string largeImage, string labelId)
        {
            MenuMacro menuMacro = new MenuMacro
            {
                ElementID = tag,
                macro = new Macro
                {
                    Name = name, Command = command, HelpString = helpString, Type = type,
                    SmallImage = smallImage, LargeImage = largeImage, LabelId = labelId
                }
            };
            MenuMacros.Add(menuMacro);
            return menuMacro;
        }
    }

    public class MenuMacro : CustomizationElement
    {
        public Macro macro { get; set; }
    }

    public class Macro
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string HelpString { get; set; }
        public MacroType Type { get; set; }
        public string SmallImage { get; set; }
        public string LargeImage { get; set; }
        public string LabelId { get; set; }
        public string CLICommand { get; set; }
    }

    public class RibbonRoot
    {
        public RibbonTabSourceCollection RibbonTabSources { get; set; } = new RibbonTabSourceCollection();
        public RibbonPanelSourceCollection RibbonPanelSources { get; set; } = new RibbonPanelSourceCollection();

        /// <summary>The tab with this ElementID, or null.</summary>
        public RibbonTabSource FindTab(string elementId) => RibbonTabSources.Find(tab => tab.ElementID == elementId);

        public void RemovePanel(RibbonPanelSource panel) => RibbonPanelSources.Remove(panel);
    }

    public class RibbonTabSource : CustomizationElement
    {
        private RibbonTabSource() { }

        public RibbonTabSource(RibbonRoot root) { Parent = root; }

        public string Name { get; set; }
        public string Text { get; set; }
        public List<string> Aliases { get; set; } = new List<string>();
        public DefaultDisplay DefaultDisplay { get; set; }
        public TabWorkspaceBehavior WorkspaceBehavior { get; set; }
        public string KeyTip { get; set; }
        public RibbonPanelSourceReferenceCollection Items { get; set; } = new RibbonPanelSourceReferenceCollection();
    }

    public class RibbonPanelSource : CustomizationElement
    {
        private RibbonPanelSource() { }

        public RibbonPanelSource(RibbonRoot root) { Parent = root; }

        public string Name { get; set; }
        public string Text { get; set; }
        public List<string> Aliases { get; set; } = new List<string>();
        public List<RibbonRow> Items { get; set; } = new List<RibbonRow>();
    }

    public class RibbonPanelSourceReference : CustomizationElement
    {
        private RibbonPanelSourceReference() { }

        public RibbonPanelSourceReference(RibbonTabSource tab) { Parent = tab; }

        public string PanelId { get; set; }
    }

    public class RibbonRow
    {
        public List<RibbonCommandButton> Items { get; set; } = new List<RibbonCommandButton>();
    }

    public class RibbonCommandButton : CustomizationElement
    {
        private RibbonCommandButton() { }

        public RibbonCommandButton(RibbonRow row) { Parent = row; }

        public string Text { get; set; }
        public string MacroID { get; set; }
        public RibbonButtonStyle ButtonStyle { get; set; }
        public string KeyTip { get; set; }
        public string TooltipTitle { get; set; }
    }

    public class Workspace
    {
        public string Name { get; set; }
        public WSRibbonRoot WorkspaceRibbonRoot { get; set; } = new WSRibbonRoot();
    }

    public class WSRibbonRoot
    {
        public WorkspaceRibbonTabCollection WorkspaceTabs { get; set; } = new WorkspaceRibbonTabCollection();
    }

    public class WSRibbonTabSourceReference : CustomizationElement
    {
        public string TabId { get; set; }
        public bool Show { get; set; }

        /// <summary>A shown reference to the tab.</summary>
        public static WSRibbonTabSourceReference Create(RibbonTabSource tab) =>
            new WSRibbonTabSourceReference { TabId = tab.ElementID, Show = true };

        public void SetParent(WSRibbonRoot root) { Parent = root; }
    }

    // List<T> enumerators throw when the list changes inside a foreach over it.
    public class RibbonTabSourceCollection : List<RibbonTabSource> { }
    public class RibbonPanelSourceCollection : List<RibbonPanelSource> { }
    public class RibbonPanelSourceReferenceCollection : List<RibbonPanelSourceReference> { }
    public class WorkspaceRibbonTabCollection : List<WSRibbonTabSourceReference> { }

    public class WorkspaceCollection : List<Workspace>
    {
        /// <summary>The index of the named workspace, or -1.</summary>
        public int IndexOfWorkspaceName(string name) => FindIndex(workspace => workspace.Name == name);
    }
}
