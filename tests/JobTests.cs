using System;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using LorreZo;
using Xunit;

// The stand-in host's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagedApplication.Tests
{
    /// <summary>
    /// Each test works on its own copy of the sample menu (no tab, workspaces "Drafting &amp;
    /// Annotation" and "3D Modeling"), with one drawing open in the first workspace on version 24.3.
    /// </summary>
    public class JobTests : IDisposable
    {
        private const string TabId = "ID_LorreZoAppHome";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own temporary folder
        /// and menu copy.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly string menu;

        public JobTests()
        {
            menu = Path.Combine(folder, "acad.cuix");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample.cuix"), menu);
            Application.SetSystemVariable("MENUNAME", Path.Combine(folder, "acad"));
            Application.SetSystemVariable("WSCURRENT", "Drafting & Annotation");
            Application.Version = new Version(24, 3);
            // The drawing list is static and outlives earlier tests; the quit test, for example,
            // closes its drawing. Emptying the list first leaves exactly one drawing open.
            while (Application.DocumentManager.Count > 0)
                Application.DocumentManager.Close();
            Application.DocumentManager.Open();
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A fresh parse every time, so no state held in memory by the plug-in or an earlier Read
        /// can hide a missing save.
        /// </summary>
        private CustomizationSection Read() => new CustomizationSection(menu);

        /// <summary>
        /// Single fails when a workspace has no reference to the tab or has two, so this checks
        /// exactly one shown reference in each workspace.
        /// </summary>
        private static void AssertOneShownTabReferenceEach(CustomizationSection cs) =>
            Assert.All(cs.Workspaces, ws => Assert.True(ws.WorkspaceRibbonRoot.WorkspaceTabs.Single(r => r.TabId == TabId).Show));

        [Fact]
        public void Load_AddsTabToEveryWorkspace()
        {
            new Initialization().Initialize();

            CustomizationSection cs = Read();
            Assert.Equal("LorreZo Apps", cs.MenuGroup.RibbonRoot.FindTab(TabId).Text);
            AssertOneShownTabReferenceEach(cs);
        }

        [Theory]
        [InlineData(23, 0)]
        [InlineData(25, 1)]
        public void Load_OnUnsupportedVersion_WarnsThrowsAndLeavesMenu(int major, int minor)
        {
            Application.Version = new Version(major, minor);
            string before = File.ReadAllText(menu);
            StringWriter output = new StringWriter();
            // Catches the warning the plug-in writes to the console.
            Console.SetOut(output);

            Assert.ThrowsAny<Exception>(() => new Initialization().Initialize());

            Assert.Contains("Warning: Cannot load", output.ToString());
            // Identical text shows that the failed load saved nothing.
            Assert.Equal(before, File.ReadAllText(menu));
        }

        [Fact]
        public void AddLorreZoTab_AddsOnceAndShowsHiddenReference()
        {
            SMCUI.smAddLorreZoTab(new ResultBuffer());
            CustomizationSection cs = Read();
            // Hides the first tab reference in the second workspace, so the next call has to show
            // it again.
            cs.Workspaces[1].WorkspaceRibbonRoot.WorkspaceTabs[0].Show = false;
            cs.Save();

            SMCUI.smAddLorreZoTab(new ResultBuffer());
            cs = Read();
            // The repeat call must not add a second tab.
            Assert.Single(cs.MenuGroup.RibbonRoot.RibbonTabSources);
            AssertOneShownTabReferenceEach(cs);

            // A call that changes nothing does not save.
            File.SetLastWriteTimeUtc(menu, DateTime.UnixEpoch);
            SMCUI.smAddLorreZoTab(new ResultBuffer());
            Assert.Equal(DateTime.UnixEpoch, File.GetLastWriteTimeUtc(menu));
        }

        [Fact]
        public void AddLorreZoTab_WithUnknownWorkspace_LeavesMenu()
        {
            // No workspace has this name.
            Application.SetSystemVariable("WSCURRENT", "Unknown");
            string before = File.ReadAllText(menu);

            SMCUI.smAddLorreZoTab(new ResultBuffer());

            Assert.Equal(before, File.ReadAllText(menu));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AddSetupPanel_AddsPanelButtonsMacrosAndReferenceOnce(bool tabFirst)
        {
            // When tabFirst is false, the panel command must create the tab itself; the next
            // assertion checks the tab then holds exactly one panel reference.
            if (tabFirst)
                SMCUI.smAddLorreZoTab(new ResultBuffer());
            SMCUI.smAddSetupPanel(new ResultBuffer());
            Assert.Equal("Id_LorreZoAppSetup", Read().MenuGroup.RibbonRoot.FindTab(TabId).Items.Single().PanelId);
            // The second call checks that nothing is duplicated: one panel, two one-button rows,
            // two macros and a single panel reference.
            SMCUI.smAddSetupPanel(new ResultBuffer());

            CustomizationSection cs = Read();
            RibbonRoot root = cs.MenuGroup.RibbonRoot;
            RibbonPanelSource panel = root.RibbonPanelSources.Single(p => p.ElementID == "Id_LorreZoAppSetup");
            string[] macroIds = { "Id_SMBSETUP", "Id_SMBCTM" };
            // Rows keep the order SETUP then CTM, and Single requires one button per row.
            Assert.Equal(macroIds, panel.Items.Select(row => row.Items.Single().MacroID));
            Assert.Equal(macroIds, cs.MenuGroup.MacroGroups[0].MenuMacros.Select(m => m.ElementID));
            Assert.Equal(new[] { "SM_SETUP", "SM_CTM" }, cs.MenuGroup.MacroGroups[0].MenuMacros.Select(m => m.macro.CLICommand));
            Assert.Equal("Id_LorreZoAppSetup", root.FindTab(TabId).Items.Single().PanelId);
        }

        [Fact]
        public void SmartRemoveAppTab_RemovesAppMenusReferencesTabAndPanels()
        {
            SMCUI.smAddLorreZoTab(new ResultBuffer());
            SMCUI.smAddSetupPanel(new ResultBuffer());
            CustomizationSection cs = Read();
            // Two of these names are expected to be removed and "Other.cuix" to stay.
            string[] partials = new[] { "LorreZoApp.cuix", "smartsetup.cuix", "Other.cuix" }.Select(name => Path.Combine(folder, name)).ToArray();
            foreach (string partial in partials)
                File.WriteAllText(partial, "");
            // Listed in the menu but never created on disk. It is expected to survive the removal
            // even though its name starts like an app menu, so removal depends on the file
            // existing.
            string missing = Path.Combine(folder, "LorreZoAppGone.cuix");
            cs.PartialCuiFiles.AddRange(partials.Append(missing));
            // A second app panel that no tab refers to; the final check expects it removed as
            // well, leaving no panels at all.
            cs.MenuGroup.RibbonRoot.RibbonPanelSources.Add(new RibbonPanelSource(cs.MenuGroup.RibbonRoot) { ElementID = "Id_LorreZoAppHelp" });
            cs.Save();

            SMCUI.smRemoveTab(new ResultBuffer());

            cs = Read();
            Assert.Equal(new[] { partials[2], missing }, cs.PartialCuiFiles);
            Assert.All(cs.Workspaces, ws => Assert.Empty(ws.WorkspaceRibbonRoot.WorkspaceTabs));
            Assert.Null(cs.MenuGroup.RibbonRoot.FindTab(TabId));
            Assert.Empty(cs.MenuGroup.RibbonRoot.RibbonPanelSources);
        }

        [Fact]
        public void Quit_RemovesTabOnlyWithNoDrawingOpen()
        {
            new Initialization().Initialize();

            // With the drawing still open, quitting must leave the tab in place.
            Application.Quit();
            Assert.NotNull(Read().MenuGroup.RibbonRoot.FindTab(TabId));

            // Only after this Close, with zero drawings open, does quitting remove the tab.
            Application.DocumentManager.Close();
            Application.Quit();
            Assert.Null(Read().MenuGroup.RibbonRoot.FindTab(TabId));
        }

        [Fact]
        public void FirstActivationOnly_PutsRemovedTabBack()
        {
            new Initialization().Initialize();

            SMCUI.smRemoveTab(new ResultBuffer());
            // The first activation after loading puts the removed tab back. The same steps
            // repeated below leave it removed, so the handler acts only once.
            ComponentManager.Activate();
            Assert.NotNull(Read().MenuGroup.RibbonRoot.FindTab(TabId));

            SMCUI.smRemoveTab(new ResultBuffer());
            ComponentManager.Activate();
            Assert.Null(Read().MenuGroup.RibbonRoot.FindTab(TabId));
        }
    }
}
