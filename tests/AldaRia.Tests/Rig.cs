using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AldaRia.Tests {
    /// <summary>
    /// Runs each test on one UI thread, as the program's own message loop would; answers message
    /// boxes and file dialogs like a user; starts the device stand-ins from stubs/; and reaches
    /// frmMain's controls and handlers as its designer code wires them.
    /// </summary>
    public static class Rig {
        const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        const string REGISTRY = @"Software\Northwind Alarm Co\RX900";

        static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        static readonly Queue<string> _answers = new Queue<string>();
        /// <summary>The text of every message box shown, in order.</summary>
        public static readonly List<string> Messages = new List<string>();
        static readonly string Stubs = _findStubs();
        static string _unexpected;
        static ExceptionDispatchInfo _laterError;

        static Rig() {
            Thread t = new Thread(() => {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                timer.Tick += delegate { _answerDialogs(); };
                timer.Start();
                foreach (Action a in _work.GetConsumingEnumerable())
                    a();
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// Runs a test on the UI thread, in a fresh working folder, with no settings and no documents
        /// folder, as on a machine where the program never ran.
        /// </summary>
        public static void Run(Action body) {
            ExceptionDispatchInfo err = null;
            ManualResetEvent done = new ManualResetEvent(false);
            _work.Add(() => {
                try {
                    _answers.Clear();
                    Messages.Clear();
                    _unexpected = null;
                    _laterError = null;
                    Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
                    Registry.CurrentUser.DeleteSubKeyTree(REGISTRY, false);
                    if (Directory.Exists(VersionInfo.docsPath()))
                        Directory.Delete(VersionInfo.docsPath(), true);
                    body();
                    if (_laterError != null)
                        _laterError.Throw();
                } catch (Exception e) {
                    err = _laterError ?? ExceptionDispatchInfo.Capture(e);
                } finally {
                    foreach (Form f in new ArrayList(Application.OpenForms))
                        f.Dispose();
                    done.Set();
                }
            });
            done.WaitOne();
            if (err != null)
                err.Throw();
            if (_unexpected != null)
                throw new InvalidOperationException("unanswered dialog " + _unexpected);
        }

        /// <summary>The settings a first start leaves, with a short wait for the stand-ins' replies.</summary>
        public static void Settings() {
            WinReg.SetValue("Application", "FirstRun", "False");
            WinReg.SetValue("Application", "TransIDLen", "6");
            string[] comm = { "Port", "1", "Baud", "9600", "Parity", "None", "DataBits", "8", "StopBits", "2", "WaitTime", "20" };
            for (int i = 0; i < comm.Length; i += 2)
                WinReg.SetValue("Comm", comm[i], comm[i + 1]);
        }

        /// <summary>Starts the program: frmMain shown, its Load run.</summary>
        public static frmMain Start() {
            // Windows lists the present ports there; the stand-in bus is COM1.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM", @"\Device\Serial0", "COM1");
            // A new process starts with frmMain's static flags at their initial values.
            foreach (string name in new string[] { "m_bStop", "m_bPause", "m_bInProgress", "m_bBackupComplete", "m_bSelectAll" })
                typeof(frmMain).GetField(name, ANY).SetValue(null, false);
            typeof(frmMain).GetField("m_bClearComplete", ANY).SetValue(null, true);
            typeof(frmMain).GetField("m_iClear", ANY).SetValue(null, 0);
            frmMain f = new frmMain();
            // As frmMain.Main does: the window is created before the form is shown.
            IntPtr handle = f.Handle;
            f.Show();
            Application.DoEvents();
            return f;
        }

        /// <summary>The stand-in mux bus, linked as COM1 in the working folder.</summary>
        public static Stand Bus(params string[] args) {
            return new Stand("rx900_bus.py", "COM1 " + string.Join(" ", args), "COM1");
        }

        /// <summary>The stand-in TRL8080 board, linked where the TRL8080 dialog looks for ports.</summary>
        public static Stand Board(string link) {
            return new Stand("trl8080_board.py", link, link);
        }

        /// <summary>A stand-in from stubs/, running until disposed.</summary>
        public sealed class Stand : IDisposable {
            readonly Process _p;
            readonly string _link;

            public Stand(string script, string args, string link) {
                _link = link;
                File.Delete(link);
                ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, script) + "\" " + args);
                psi.UseShellExecute = false;
                _p = Process.Start(psi);
                WaitFor(() => File.Exists(link), 10);
            }

            /// <summary>Sends the stand-in a signal; STOP makes it a device that has gone silent.</summary>
            public void Signal(string signal) {
                Process.Start("kill", "-" + signal + " " + _p.Id).WaitForExit();
            }

            public void Dispose() {
                _p.Kill();
                _p.WaitForExit();
                File.Delete(_link);
            }
        }

        /// <summary>The next message box or file dialog is answered with the button of this text.</summary>
        public static void Answer(params string[] buttons) {
            foreach (string b in buttons)
                _answers.Enqueue(b);
        }

        /// <summary>Runs the action once, from the UI thread's message loop, after ms.</summary>
        public static void Later(int ms, Action action) {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = ms;
            t.Tick += delegate {
                t.Stop();
                t.Dispose();
                try {
                    action();
                } catch (Exception e) {
                    // Reported when the test ends; the dialogs it left open are closed.
                    _laterError = _laterError ?? ExceptionDispatchInfo.Capture(e);
                    foreach (Form f in new ArrayList(Application.OpenForms))
                        if (f.Modal)
                            f.Close();
                }
            };
            t.Start();
        }

        public static void WaitFor(Func<bool> cond, int seconds = 30) {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!cond()) {
                if (DateTime.Now > until)
                    throw new TimeoutException("waited " + seconds + " s");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Get<T>(object o, string field) {
            return (T)o.GetType().GetField(field, ANY).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args) {
            try {
                return o.GetType().GetMethod(method, ANY).Invoke(o, args);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Clicks a menu item, button or picture of the form, raising its Click event.</summary>
        public static void Click(object form, string control) {
            object c = Get<object>(form, control);
            if (c is MenuItem)
                ((MenuItem)c).PerformClick();
            else
                c.GetType().GetMethod("OnClick", ANY, null, new Type[] { typeof(EventArgs) }, null).Invoke(c, new object[] { EventArgs.Empty });
        }

        public static string Log() {
            string path = libSelrotra.StrUtils.joinPath(VersionInfo.docsPath(), "RX900UT.LOG");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static Form OpenForm(Type t) {
            foreach (Form f in Application.OpenForms)
                if (f.GetType() == t)
                    return f;
            return null;
        }

        static void _answerDialogs() {
            foreach (Form f in new ArrayList(Application.OpenForms)) {
                string kind = f.GetType().Name;
                if (kind != "MessageBoxForm" && kind != "DialogForm")
                    continue;
                if (kind == "MessageBoxForm")
                    Messages.Add(Get<string>(f, "msgbox_text"));
                // An unexpected dialog is closed, and the test then fails.
                string answer = _answers.Count > 0 ? _answers.Dequeue() : null;
                if (answer == null)
                    _unexpected = f.Text + ": " + string.Join(" | ", Messages);
                foreach (Control c in f.Controls)
                    if (c is Button && (c.Text == answer || answer == null && (c.Text == "No" || c.Text == "OK" || c.Text == "Cancel")))
                        ((Button)c).PerformClick();
            }
        }

        static string _findStubs() {
            string d = Path.GetDirectoryName(new Uri(typeof(Rig).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(d, "stubs")))
                d = Path.GetDirectoryName(d);
            return Path.Combine(d, "stubs");
        }
    }
}
