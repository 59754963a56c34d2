/*
 * Runs when AutoCAD loads the assembly. It rejects versions outside a fixed range, then makes sure
 * the LorreZo tab exists and registers the handlers that re-add the tab on the first UI activation
 * and remove it at quit.
 */
using System;
using System.ComponentModel;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using acadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using LorreZo;
using Autodesk.AutoCAD.ApplicationServices.Core;
using VellaVo.ACADTools;

namespace ManagedApplication
{
    public class Initialization : IExtensionApplication
    {
        public void Initialize()
        {
            //Version check
            Editor ed = acadApp.DocumentManager.MdiActiveDocument.Editor;
            System.Version ver = acadApp.Version;
            // Combines the version into one number, e.g. Major 24 and Minor 3 give 24.3. Only
            // values from 23.1 to 25.0 pass.
            double dver = ver.Major + ver.Minor / 10d;
            if (dver < 23.1 || 25 < dver)
            {
                ed.WriteMessage(
                    "\nWarning: Cannot load SmartSMCUI24.dll. It was written for AutoCAD 2020 to 2025. "
                );
                // The exception ends Initialize before the tab and the event handlers are set up.
                throw new System.Exception();
            }

            // The empty ResultBuffer only satisfies the LISP signature; smAddLorreZoTab does not
            // read it.
            SMCUI.smAddLorreZoTab(new ResultBuffer());
            SMReactors.LorreZoReactors();
            SMReactors.LorreZoReactorsNew();
        }

        public void Terminate()
        {
        }
    }
}
