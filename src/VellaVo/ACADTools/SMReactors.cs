/*
 * Hooks AutoCAD events that keep the LorreZo ribbon tab in step with the session. A one-shot
 * handler on ComponentManager.UIElementActivated calls smAddLorreZoTab on the first UI activation
 * and then unsubscribes itself. The BeginQuit handler calls smRemoveTab when quitting with no
 * documents open.
 */
using System;
using System.Windows;

using LorreZo;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using acapp = Autodesk.AutoCAD.ApplicationServices.Application;
using DateTime = System.DateTime;
using Exception = System.Exception;
using Autodesk.AutoCAD.Customization;
using Windows = System.Windows;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace VellaVo.ACADTools
{
    public class SMReactors
    {
        /// <summary>
        /// Each call adds another BeginQuit handler, so this is called once, from Initialize.
        /// </summary>
        public static void LorreZoReactors()
        {
            //** Wire up the application quit event
            acadApp.BeginQuit += new Autodesk.AutoCAD.ApplicationServices.BeginQuitEventHandler(Application_BeginQuit);
        }
        public static void LorreZoReactorsNew()
        {
            Autodesk.Windows.ComponentManager.UIElementActivated += new EventHandler<Autodesk.Windows.UIElementActivatedEventArgs>(ApplicationMenu_Opening);
        }

        public static void LorreZoReactorRemove()
        {
            // A new delegate to the same static method compares equal to the one added, so this
            // removes the handler attached by LorreZoReactorsNew.
            Autodesk.Windows.ComponentManager.UIElementActivated -= new EventHandler<Autodesk.Windows.UIElementActivatedEventArgs>(ApplicationMenu_Opening);
        }

        //<<<<<<<<<<<<<<*********** DOCUMENT MANAGER *****************>>>>>>>>>>>>>>>>
        private static void Application_BeginQuit(object sender, EventArgs e)
        {
            // Access the global document manager singleton
            DocumentCollection dm = acapp.DocumentManager;

            //** Get the number of open documents
            int nDocs = dm.Count;

            //** Remove the tab when no document is left open
            if (nDocs == 0)
            {
                // Reached only when no document is open at BeginQuit. Otherwise the tab and the
                // partial menus stay in the saved .cuix.
                SMCUI.smRemoveTab(new ResultBuffer());
            }
        }

        private static void ApplicationMenu_Opening(object sender, EventArgs e)
        {
            // Adds the tab again on the first UI activation after load, then detaches so later
            // activations do not repeat the file work.
            SMCUI.smAddLorreZoTab(new ResultBuffer());
            LorreZoReactorRemove();
        }
        //*****************************************************
    }
}
