/*
 * Edits the main customization (.cuix) file named by the MENUNAME system variable to add or remove
 * a LorreZo ribbon tab and its Setup panel, and exposes each edit as an AutoLISP function. Each
 * entry point opens its own CustomizationSection and looks up every element by its ID. It creates
 * only what it cannot find, and it saves and reloads menus only when the section reports a change.
 * smAddLorreZoTab puts the tab in every workspace, and smAddSetupPanel builds the panel and
 * references the tab in the current workspace. smRemoveTab unloads matching partial menus, clears
 * tab references from all workspaces and then deletes the tab and both panels. An exception
 * anywhere ends the call silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.ApplicationServices;

using acadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.IO;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace LorreZo
{
    /// <summary>
    /// Holds only static members. The IDs ID_LorreZoAppHome, Id_LorreZoAppSetup and
    /// Id_LorreZoAppHelp are the keys shared by the add and remove methods, so a changed ID must be
    /// changed in every method or the remove step will miss what the add steps created.
    /// </summary>
    internal class SMCUI
    {
        // *****************************************
        private static RibbonPanelSource getRibbonPanel(RibbonRoot ribbonRoot, string panelName) {

            // Get the ribbon panel collections.
            RibbonPanelSourceCollection ribbonSourcePanels = ribbonRoot.RibbonPanelSources;

            // Declare a ribbon panel source.
            RibbonPanelSource ribbonSourcePanel = null;

            // Iterate through each ribbon panel source looking for a panel with the specified name.
            foreach (RibbonPanelSource ribbonPanels in ribbonSourcePanels)
            {

                // Check for a match.
                if (ribbonPanels.ElementID == panelName)
                {

                    // Set the ribbon Panel.
                    ribbonSourcePanel = ribbonPanels;

                    // Quit checking.
                    break;
                }
            }

            // Return the ribbon panel.
            return ribbonSourcePanel;
        }
        // *****************************************

        [LispFunction("SM_AddLorreZoTab")]
        public static void smAddLorreZoTab(ResultBuffer resBuf)
        {
            // Pointers to Ribbon Tabs.
            WSRibbonTabSourceReference ribbonTabSourceReference = null;
            // Neither reference is used after the loops below fill it; each only records a match
            // inside this method.
            RibbonPanelSourceReference ribbonPanelSourceReference = null;

            // A missing workspace, an unreadable file or a failed save throws into the empty catch
            // at the end, so the LISP caller gets no error and may see no change.
            try
            {
                // WSCURRENT gives the active workspace name, used below to index into the
                // workspace collection.
                string wsCurrent = (string)acadApp.GetSystemVariable("WSCURRENT");
                string menuName = (string)acadApp.GetSystemVariable("MENUNAME");
                // MENUNAME has no extension, so .cuix is appended to form the file name that
                // CustomizationSection opens.
                menuName += ".cuix";

                // Loads an in-memory copy of the file; edits reach the running session only
                // through Save and ReloadAllMenus at the end.
                CustomizationSection cs = new CustomizationSection(menuName);
                string resPath = Path.Combine(SMDefaults.AssemblyLoadDirectory, "Resources");

                RibbonRoot ribbonRootR1 = cs.MenuGroup.RibbonRoot;

                //************ Tab Create *********************
                RibbonTabSource rTabSrc1 = ribbonRootR1.FindTab("ID_LorreZoAppHome");
                // Because FindTab searches by ElementID, the tab is created on the first call
                // only, and later calls reuse it.
                if (rTabSrc1 == null)
                {
                    rTabSrc1 = new RibbonTabSource(ribbonRootR1);
                    rTabSrc1.Name = "LorreZo Home";
                    rTabSrc1.Text = "LorreZo Apps";
                    rTabSrc1.Aliases.Add("LORREZOAPPHOMETAB");
                    rTabSrc1.DefaultDisplay = DefaultDisplay.Default;
                    // The tab is not added to workspaces automatically; the loop below adds a
                    // reference to each workspace explicitly.
                    rTabSrc1.WorkspaceBehavior = TabWorkspaceBehavior.DoNotModifyAutomatically;
                    rTabSrc1.KeyTip = "";
                    // This ElementID must match the FindTab argument and every TabId check in this
                    // class, or each call would add another tab.
                    rTabSrc1.ElementID = "ID_LorreZoAppHome";

                    RibbonTabSourceCollection tabCol1 = ribbonRootR1.RibbonTabSources;
                    tabCol1.Add(rTabSrc1);
                }

                //*************do it with all the workspaces ********************
                ribbonTabSourceReference = null;
                ribbonPanelSourceReference = null;
                int index = cs.Workspaces.IndexOfWorkspaceName(wsCurrent);
                WSRibbonRoot wsRibbonRootR1 = cs.Workspaces[index].WorkspaceRibbonRoot;

                WorkspaceCollection wsCol = cs.Workspaces;
                // A workspace shows the tab only if its own ribbon root holds a reference to it,
                // so every workspace is checked separately.
                foreach (Workspace ws in wsCol)
                {
                    WSRibbonRoot wsRibbonRoot = ws.WorkspaceRibbonRoot;
                    WorkspaceRibbonTabCollection wsTabCol = wsRibbonRoot.WorkspaceTabs;

                    // Reset for each workspace, so a match found in one workspace does not stop a
                    // reference being created in the next.
                    ribbonTabSourceReference = null;
                    foreach (WSRibbonTabSourceReference tabRef in wsTabCol)
                    {
                        if (tabRef.TabId == "ID_LorreZoAppHome")
                        {
                            ribbonTabSourceReference = tabRef;
                            // An existing but hidden reference is made visible, which marks the
                            // section as modified and leads to the save below.
                            if (!tabRef.Show)
                                tabRef.Show = true;
                            break;
                        }
                    }

                    if (ribbonTabSourceReference == null)
                    {
                        // Create builds a reference to the tab source, and SetParent plus Add
                        // attach it to this workspace's ribbon root.
                        ribbonTabSourceReference = WSRibbonTabSourceReference.Create(rTabSrc1);
                        ribbonTabSourceReference.SetParent(wsRibbonRoot);
                        wsRibbonRoot.WorkspaceTabs.Add(ribbonTabSourceReference);
                    }
                }
                //*************do it with all the workspaces ********************

                //******** Find Panel ************
                RibbonPanelSourceReferenceCollection ribPanSrcRefCol = rTabSrc1.Items;
                foreach (RibbonPanelSourceReference rsSrcRef in ribPanSrcRefCol)
                {
                    if (rsSrcRef.PanelId == "Id_LorreZoAppHelp")
                    {
                        ribbonPanelSourceReference = rsSrcRef;
                        break;
                    }
                }

                //******** Save Changes
                if (cs.IsModified)
                {
                    // Save writes the .cuix and ReloadAllMenus makes the running session show it.
                    // Both are skipped when nothing was created or unhidden, so a repeated call
                    // writes no file.
                    cs.Save();
                    Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                }
            }
            catch { }
        }

        /// <summary>
        /// Callable from AutoLISP as SM_AddSetupPanel. The ResultBuffer argument is not read. The
        /// method builds the Setup panel source, makes sure the tab exists and is referenced in the
        /// current workspace, and then attaches the panel to the tab.
        /// </summary>
        [LispFunction("SM_AddSetupPanel")]
        public static void smAddSetupPanel(ResultBuffer resBuf)
        {
            // Pointers to Ribbon Tab and Panel.
            WSRibbonTabSourceReference ribbonTabSourceReference = null;
            RibbonPanelSourceReference ribbonPanelSourceReference = null;

            try
            {
                string wsCurrent = (string)acadApp.GetSystemVariable("WSCURRENT");
                string menuName = (string)acadApp.GetSystemVariable("MENUNAME");
                menuName += ".cuix";

                CustomizationSection cs = new CustomizationSection(menuName);
                RibbonRoot ribbonRootR1 = cs.MenuGroup.RibbonRoot;

                //************ Create Smart Setup *********************
                RibbonPanelSource rPanSrc = getRibbonPanel(ribbonRootR1, "Id_LorreZoAppSetup");
                // Only a missing panel is built. An existing panel with this ElementID keeps its
                // rows and buttons unchanged, so edits to the button definitions below do not
                // reach panels already saved.
                if (rPanSrc == null)
                {
                    rPanSrc = new RibbonPanelSource(ribbonRootR1);
                    rPanSrc.Text = "Setup";
                    rPanSrc.ElementID = "Id_LorreZoAppSetup";
                    rPanSrc.Name = "LorreZo Setup";
                    rPanSrc.Aliases.Add("LORREZOAPPSETUP");

                    // New macros are created in the first macro group of the main menu group.
                    MacroGroup macG = cs.MenuGroup.MacroGroups[0];
                    rPanSrc.Items.Clear();

                    // Each button gets its own row, so the panel stacks Drawing Setup above the
                    // template manager.
                    RibbonRow setupRow = new RibbonRow();
                    rPanSrc.Items.Add(setupRow);

                    RibbonCommandButton setupButton = new RibbonCommandButton(setupRow);
                    setupButton.Text = "Drawing Setup";
                    // The ^C^C prefix cancels any running command twice before SM_SETUP starts, so
                    // the button works even mid-command.
                    MenuMacro m1 = macG.CreateMenuMacro("Drawing Setup", "^C^CSM_SETUP", "Id_SMBSETUP", "Display drawing setip options. ", MacroType.Standard, "SM_SETUP.bmp", "SM_SETUP.bmp", "Id_SMSETUP");
                    m1.macro.CLICommand = "SM_SETUP";
                    // The button is linked to its macro by the macro's ElementID, not by holding
                    // the macro object.
                    setupButton.MacroID = m1.ElementID;
                    // The first button is large and the second, below, is small.
                    setupButton.ButtonStyle = RibbonButtonStyle.LargeWithText;
                    setupButton.KeyTip = "";
                    setupButton.TooltipTitle = "Drawing Setup...";
                    setupRow.Items.Add(setupButton);

                    RibbonRow ctmRow = new RibbonRow();
                    rPanSrc.Items.Add(ctmRow);

                    RibbonCommandButton ctmButton = new RibbonCommandButton(ctmRow);
                    ctmButton.Text = "Customization Template Manager";
                    // Same pattern as the first button: ^C^C cancels any active command before
                    // SM_CTM runs.
                    MenuMacro m2 = macG.CreateMenuMacro("Customization Template Manager", "^C^CSM_CTM", "Id_SMBCTM", "Create or modify customization templates", MacroType.Standard, "SM_CTM.BMP", "SM_CTM.BMP", "Id_SMCTM");
                    m2.macro.CLICommand = "SM_CTM";
                    ctmButton.MacroID = m2.ElementID;
                    ctmButton.ButtonStyle = RibbonButtonStyle.SmallWithText;
                    ctmButton.KeyTip = "";
                    ctmButton.TooltipTitle = "Customization Template Manager";
                    ctmRow.Items.Add(ctmButton);

                    // The panel source is registered with the ribbon root only after its rows are
                    // filled. The tab refers to it by ElementID further down.
                    ribbonRootR1.RibbonPanelSources.Add(rPanSrc);
                }
                //************ Create Smart Setup *********************

                RibbonTabSource rTabSrc1 = ribbonRootR1.FindTab("ID_LorreZoAppHome");
                // Same tab creation as in smAddLorreZoTab, so this method also works when that
                // one has not run.
                if (rTabSrc1 == null)
                {
                    // This block is repeated from smAddLorreZoTab with the same ID, names and
                    // alias, so whichever method runs first creates a tab identical to the
                    // other's.
                    rTabSrc1 = new RibbonTabSource(ribbonRootR1);
                    rTabSrc1.Name = "LorreZo Home";
                    rTabSrc1.Text = "LorreZo Apps";
                    rTabSrc1.Aliases.Add("LORREZOAPPHOMETAB");
                    rTabSrc1.DefaultDisplay = DefaultDisplay.Default;
                    rTabSrc1.WorkspaceBehavior = TabWorkspaceBehavior.DoNotModifyAutomatically;
                    rTabSrc1.KeyTip = "";
                    rTabSrc1.ElementID = "ID_LorreZoAppHome";

                    RibbonTabSourceCollection tabCol1 = ribbonRootR1.RibbonTabSources;
                    tabCol1.Add(rTabSrc1);
                }

                //************* current workspace ********************
                ribbonTabSourceReference = null;
                ribbonPanelSourceReference = null;
                // Unlike smAddLorreZoTab, only the current workspace gets the tab reference here.
                int index = cs.Workspaces.IndexOfWorkspaceName(wsCurrent);
                // The ribbon root of the workspace named by WSCURRENT. Its tab list alone is
                // checked and extended below.
                WSRibbonRoot wsRibbonRootR1 = cs.Workspaces[index].WorkspaceRibbonRoot;

                WorkspaceRibbonTabCollection tabCol = wsRibbonRootR1.WorkspaceTabs;

                // Same match-and-unhide logic as smAddLorreZoTab, applied to one workspace.
                ribbonTabSourceReference = null;
                foreach (WSRibbonTabSourceReference tabRef in tabCol)
                {
                    if (tabRef.TabId == "ID_LorreZoAppHome")
                    {
                        ribbonTabSourceReference = tabRef;
                        if (!tabRef.Show)
                            tabRef.Show = true;
                        break;
                    }
                }

                if (ribbonTabSourceReference == null)
                {
                    // The new reference is attached to the current workspace's ribbon root, so
                    // other workspaces keep whatever tab list they had.
                    ribbonTabSourceReference = WSRibbonTabSourceReference.Create(rTabSrc1);
                    ribbonTabSourceReference.SetParent(wsRibbonRootR1);
                    wsRibbonRootR1.WorkspaceTabs.Add(ribbonTabSourceReference);
                }

                // Matching by PanelId stops the Setup panel from being added to the tab twice on
                // repeated calls.
                RibbonPanelSourceReferenceCollection ribPanSrcRefCol = rTabSrc1.Items;
                foreach (RibbonPanelSourceReference rsSrcRef in ribPanSrcRefCol)
                {
                    if (rsSrcRef.PanelId == "Id_LorreZoAppSetup")
                    {
                        ribbonPanelSourceReference = rsSrcRef;
                        break;
                    }
                }
                //************ Add panel to tab *********************
                if (ribbonPanelSourceReference == null)
                {
                    // The panel reference is stored on the tab source itself, with PanelId
                    // pointing at the panel's ElementID, so every workspace that shows the tab
                    // also shows the panel.
                    ribbonPanelSourceReference = new RibbonPanelSourceReference(rTabSrc1);
                    ribbonPanelSourceReference.PanelId = rPanSrc.ElementID;
                    // Fixed ElementID for the reference itself. It is separate from the PanelId
                    // that does the linking.
                    ribbonPanelSourceReference.ElementID = "LorreZoAppId2";
                    rTabSrc1.Items.Add(ribbonPanelSourceReference);
                }

                //******** Save Changes
                if (cs.IsModified)
                {
                    // Writes and reloads only if the panel, tab, workspace reference or panel
                    // reference was created or unhidden in this call.
                    cs.Save();
                    Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                }
            }
            catch { }
        }


        //*******************************************************
        [LispFunction("SmartRemoveAppTab")]
        public static void smRemoveTab(ResultBuffer resBuf)
        {
            // Errors in the partial-menu step, the workspace lookup or either save all end the
            // method here silently.
            try
            {
                string wsCurrent = (string)acadApp.GetSystemVariable("WSCURRENT");
                string menuName = (string)acadApp.GetSystemVariable("MENUNAME");
                menuName += ".cuix";

                // The same main .cuix as the add methods, opened afresh so earlier in-memory
                // copies play no part.
                CustomizationSection cs = new CustomizationSection(menuName);

                //** Remove Partial Menus. Check if it has been loaded
                List<string> removeFiles = new List<string>();
                // Partial menus are matched on file name only, case-insensitively through ToUpper,
                // and only when the file still exists. For example, LorreZoApp2.cuix matches
                // because LORREZOAPP2.CUIX contains LORREZOAPP. A name containing both strings is
                // listed twice.
                string partString = "";
                foreach (string partFile in cs.PartialCuiFiles)
                {
                    partString = Path.GetFileName(partFile);
                    if (File.Exists(partFile) && partString.ToUpper().Contains("LORREZOAPP"))
                    {
                        removeFiles.Add(partFile);
                    }
                    if (File.Exists(partFile) && partString.ToUpper().Contains("SMARTSETUP"))
                    {
                        removeFiles.Add(partFile);
                    }
                }
                // Removal runs in a second loop, so PartialCuiFiles is not changed while it is
                // being enumerated.
                foreach (string filePath in removeFiles)
                {
                    try
                    {
                        // Each removal has its own catch, so one failing partial menu does not
                        // stop the others from being removed.
                        cs.RemovePartialMenu(filePath, cs.MenuGroupName);
                    }
                    catch { }
                }

                //******** Save Changes
                if (cs.IsModified)
                {
                    // This first save and reload covers the partial menus only. The ribbon edits
                    // that follow are saved separately at the end.
                    cs.Save();
                    Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                }

                //*******************************************************
                RibbonRoot ribbonRootR1 = cs.MenuGroup.RibbonRoot;
                // Reset for every workspace inside the loop below.
                WSRibbonTabSourceReference ribbonTabSourceReference = null;

                // If the current workspace name is not found, the indexer throws and the catch ends
                // the method before the tab is removed. Every workspace loses its tab reference, as
                // smAddLorreZoTab gives one to each, so none is left pointing at the removed tab.
                int index = cs.Workspaces.IndexOfWorkspaceName(wsCurrent);
                WSRibbonRoot wsRibbonRootR1 = cs.Workspaces[index].WorkspaceRibbonRoot;

                foreach (Workspace ws in cs.Workspaces)
                {
                    WorkspaceRibbonTabCollection wsTabCol = ws.WorkspaceRibbonRoot.WorkspaceTabs;
                    ribbonTabSourceReference = null;
                    foreach (WSRibbonTabSourceReference tabRef in wsTabCol)
                    {
                        if (tabRef.TabId == "ID_LorreZoAppHome")
                        {
                            ribbonTabSourceReference = tabRef;
                            break;
                        }
                    }
                    if (ribbonTabSourceReference != null)
                    {
                        // The reference is removed only after the inner loop has ended with break,
                        // so the collection is not changed during its enumeration.
                        wsTabCol.Remove(ribbonTabSourceReference);
                    }
                }

                //************ Remove tab and panels *********************
                RibbonTabSource rTabSrc1 = ribbonRootR1.FindTab("ID_LorreZoAppHome");
                // FindTab returns null when the tab was never created, and then the removal is
                // skipped.
                if (rTabSrc1 != null)
                {
                    ribbonRootR1.RibbonTabSources.Remove(rTabSrc1);
                }
                // The Setup and Help panels are each deleted if present. getRibbonPanel returns
                // null when no panel source has the ID, which skips RemovePanel.
                RibbonPanelSource rPanSrc = getRibbonPanel(ribbonRootR1, "Id_LorreZoAppSetup");
                if (rPanSrc != null)
                {
                    ribbonRootR1.RemovePanel(rPanSrc);
                }
                rPanSrc = getRibbonPanel(ribbonRootR1, "Id_LorreZoAppHelp");
                if (rPanSrc != null)
                {
                    ribbonRootR1.RemovePanel(rPanSrc);
                }

                //******** Save Changes
                if (cs.IsModified)
                {
                    // Saved without ReloadAllMenus, unlike the earlier saves, so the running
                    // session's menus are not reloaded after the ribbon removal.
                    cs.Save();
                }
            }
            catch { }
        }
    }
}
