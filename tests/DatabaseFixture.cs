using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using braraVia.StadtCAD;
using Microsoft.Win32;
using Xunit;

// the tests share the product's registry key and the open dialogs
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StadtCAD.Tests
{
    /// <summary>
    /// The product's data (data/DBK) copied to a fresh folder, with the registry value "Path" of the product's key
    /// pointing at it and the object profiles read from there. Dispose restores the whole key and deletes the folder.
    /// </summary>
    public sealed class ProductData : IDisposable
    {
        /// <summary>
        /// A new folder for each instance, so no test sees files another one wrote.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "scdb_" + Guid.NewGuid().ToString("N"));
        readonly List<Tuple<string, string, object, RegistryValueKind>> _Saved = new List<Tuple<string, string, object, RegistryValueKind>>();
        readonly bool _HadKey;

        public ProductData()
        {
            string strData = Path.Combine(Host.Bin, "data");
            foreach (string f in Directory.GetFiles(strData, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".cdx")))
            {
                // Keeps the subfolder layout; the +1 drops the separator after the data folder.
                string strTo = Path.Combine(Dir, f.Substring(strData.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(strTo));
                File.Copy(f, strTo);
            }
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ScProduct.ScProductReg))
                if (_HadKey = k != null) Save(k, "");
            // false: no exception when the key is missing. Afterwards the key holds only Path.
            Registry.CurrentUser.DeleteSubKeyTree(ScProduct.ScProductReg, false);
            ScProduct.ScSubKeyValueSet("", "Path", Dir);
            // The profiles are read again from the new Path; Dispose rebuilds them once more after
            // restoring the key.
            ObjectProfiles.Installed.Rebuild();
        }

        /// <summary>The DBK folder (with separator)</summary>
        public string Db => Path.Combine(Dir, "DBK") + Path.DirectorySeparatorChar;

        void Save(RegistryKey k, string strSub)
        {
            // The kind is kept so each value is written back with its registry type; subkeys are
            // saved recursively by relative path.
            foreach (string n in k.GetValueNames()) _Saved.Add(Tuple.Create(strSub, n, k.GetValue(n), k.GetValueKind(n)));
            foreach (string s in k.GetSubKeyNames())
                using (RegistryKey c = k.OpenSubKey(s)) Save(c, strSub == "" ? s : strSub + @"\" + s);
        }

        public void Dispose()
        {
            DBServer.DestroyInstance();
            Registry.CurrentUser.DeleteSubKeyTree(ScProduct.ScProductReg, false);
            // Recreated even when it had no values, so an empty key returns as well.
            if (_HadKey) Registry.CurrentUser.CreateSubKey(ScProduct.ScProductReg).Close();
            foreach (var v in _Saved)
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(v.Item1 == "" ? ScProduct.ScProductReg : ScProduct.ScProductReg + @"\" + v.Item1))
                    k.SetValue(v.Item2, v.Item3, v.Item4);
            if (!_HadKey)       // the parents that only the test made go again
                foreach (string strKey in new[] { @"Software\braraVia\StadtCAD", @"Software\braraVia" })
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(strKey))
                        if (k != null && k.SubKeyCount + k.ValueCount == 0) Registry.CurrentUser.DeleteSubKey(strKey, false);
            ObjectProfiles.Installed.Rebuild();
            // A file still in use leaves the folder behind instead of failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Drives the WinForms dialogs that the code opens: a timer on the dialog's thread hands each step the form on top
    /// when it is of the step's type, until all steps are done. The whole run has a bounded wait.
    /// </summary>
    public static class Dialogs
    {
        public sealed class Step
        {
            public readonly string FormType;
            public readonly Action<Form> Act;
            public Step(string strFormType, Action<Form> act) { FormType = strFormType; Act = act; }
        }

        /// <summary>
        /// Matched by the short type name only.
        /// </summary>
        public static Step On<TForm>(Action<TForm> act) where TForm : Form { return new Step(typeof(TForm).Name, f => act((TForm)f)); }

        /// <summary>Answers the message box on top with the given result after handing its caption to check.</summary>
        public static Step Answer(DialogResult res, Action<string> check = null)
        {
            return new Step("MessageBoxForm", f =>
            {
                check?.Invoke(f.Text);
                // Setting DialogResult on a form shown modally closes it and returns this result
                // from ShowDialog.
                f.DialogResult = res;
            });
        }

        /// <summary>Runs show on a thread of its own while the steps drive its dialogs; returns what show returns.</summary>
        public static T Run<T>(Func<T> show, params Step[] steps)
        {
            T res = default(T);
            Exception err = null;
            int nStep = 0;
            Thread t = new Thread(() =>
            {
                // a step runs outside the tick (the timer does not tick again inside its own handler), so that a
                // dialog it opens gets the next step; a form whose step still runs gets no other
                HashSet<Form> busy = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // The last visible open form is taken as the one on top.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    // Steps run strictly in order: a form of another type waits until its step is
                    // due.
                    if (top == null || busy.Contains(top) || nStep >= steps.Length || top.GetType().Name != steps[nStep].FormType) return;
                    Step st = steps[nStep++];
                    busy.Add(top);
                    top.BeginInvoke((Action)(() =>
                    {
                        try { st.Act(top); }
                        catch (Exception ex) { if (err == null) err = ex; CloseAll(); }
                        finally { busy.Remove(top); }
                    }));
                };
                // the thread's message queue first: else the timer waits until a window of the thread is activated
                Application.DoEvents();
                timer.Start();
                try { res = show(); }
                catch (Exception ex) { if (err == null) err = ex; }
                finally { timer.Stop(); timer.Dispose(); }
            });
            // WinForms dialogs need a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The forms are listed before the abort, for the message.
            if (!t.Join(TimeSpan.FromSeconds(60)))
            {
                string strForms = string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f.Visible ? "" : " (unsichtbar)")));
                t.Abort();
                throw new TimeoutException("Dialog hängt bei Schritt " + nStep + ", offen: " + strForms);
            }
            if (err != null) throw new Exception("Dialog-Schritt " + nStep, err);
            // show may return before every step ran; that counts as a failure too.
            Assert.Equal(steps.Length, nStep);
            return res;
        }

        /// <summary>The host's input while the user works in a window: no line comes until End, then the input ends.</summary>
        public sealed class InputKeptOpen : TextReader
        {
            readonly ManualResetEvent _end = new ManualResetEvent(false);
            /// <summary>
            /// Blocks until End, then returns null, which ends the input.
            /// </summary>
            public override string ReadLine() { _end.WaitOne(); return null; }
            public void End() { _end.Set(); }
        }

        static void CloseAll()
        {
            // Reversed so nested dialogs are cancelled before the forms that opened them.
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.DialogResult = DialogResult.Cancel;
        }

        /// <summary>A private or protected field of the form (controls, state)</summary>
        public static T Field<T>(object o, string strName)
        {
            // GetField does not return private fields declared on a base type, so each base type
            // is searched in turn.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fi != null) return (T)fi.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, strName);
        }

        public static void Invoke(object o, string strMethod, params object[] args)
        {
            // Only non-public instance methods are found.
            o.GetType().GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }
    }
}
