/*
 * Loads the statistics module into AutoCAD as an extension application and exposes its commands
 * and LISP functions. Initialize hooks the application's Idle event and prints a loading message;
 * the first idle callback sets IsInit and unhooks itself, so IsInit turns true only once AutoCAD
 * has gone idle after loading. The commands open, close or relayer the statistics palette and
 * register or unregister the running assembly.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;

namespace braraVia
{
    public class ScStatistic : IExtensionApplication
    {
        private static bool _IsInit = false;
        /// <summary>
        /// Gets IsInit.
        /// </summary>
        public static bool IsInit
        {
            get { return _IsInit; }
        }

        public void Initialize()
        {
            Application.Idle += OnIdle;
            braraVia.AutoCAD.Docs.CurrentEd.WriteMessage("\n" + braraVia.Properties.Version.Name + "-Statistik wird geladen...");
        }

        private void OnIdle(object sender, EventArgs e)
        {
            _IsInit = true;
            // Unsubscribing inside the handler makes it run once; IsInit then stays true for the
            // session.
            Application.Idle -= OnIdle;
        }


        public void Terminate()
        {
            // Removes the handler in case no idle event arrived before unloading; removing a
            // handler that is not attached has no effect.
            Application.Idle -= OnIdle;
        }

        #region Commands
        [CommandMethod("ScStatistic")]
        public static void CmdScStatistic()
        {
            braraVia.Forms.StatisticPalette.Show(null);
        }

        [CommandMethod("ScStatisticChangeLayer", CommandFlags.NoHistory)]
        public static void CmdScStatisticChangeLayer()
        {
            string sNewLayer = braraVia.AutoCAD.Layer.Manager(null, false);
            // A null result leaves the palette's layer unchanged.
            if (sNewLayer != null)
                braraVia.Forms.StatisticPalette.ChangeLayer(sNewLayer);
        }

        [CommandMethod("ScStatisticClose")]
        public static void CmdScStatisticClose()
        {
            braraVia.Forms.StatisticPalette.Close();
        }

        [CommandMethod("ScStatisticRegister", CommandFlags.NoHistory)]
        public static void CmdScDllRegister()
        {
            braraVia.ScAssembly.DllRegister(System.Reflection.Assembly.GetExecutingAssembly());
        }

        [CommandMethod("ScStatisticUnRegister", CommandFlags.NoHistory)]
        public static void CmdScDllUnRegister()
        {
            braraVia.ScAssembly.DllUnRegister(System.Reflection.Assembly.GetExecutingAssembly());
        }
        #endregion

        #region LISP-DEFUNS
        [LispFunction("stadtcad_statistic_register")]
        public static void LispScDllRegister(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            // The LISP wrappers ignore the result buffer argument and simply run the matching
            // command.
            CmdScDllRegister();
        }

        [LispFunction("stadtcad_statistic_unregister")]
        public static void LispScDllUnRegister(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            CmdScDllUnRegister();
        }
        #endregion
    }
}
