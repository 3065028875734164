using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using eltarel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SytaTor.Tests
{
    /// <summary>
    /// One test's world: the form as Program creates it, shown on the one UI thread that all
    /// tests share, a socat pty pair, and on the pair's other end the radar module stand-in
    /// running the named app (no stand-in for a null app: the test writes that end itself).
    /// </summary>
    sealed class Session
    {
        /// <summary>
        /// This is the only channel into the UI thread, and its queued actions run one at a time in
        /// the order they were added.
        /// </summary>
        static BlockingCollection<Action> ui_work = new BlockingCollection<Action>();

        static Session()
        {
            Thread ui_thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // GetConsumingEnumerable blocks while the queue is empty, so the thread stays
                // alive between tests; IsBackground lets the process exit anyway.
                foreach (Action work in ui_work.GetConsumingEnumerable())
                    work();
            });
            ui_thread.IsBackground = true;
            // Windows Forms controls, dialogs and the clipboard need an STA thread.
            ui_thread.SetApartmentState(ApartmentState.STA);
            ui_thread.Start();
        }

        public Form_config_tool form;
        public string port, module_port, folder;
        Process socat, module;
        FileStream module_end;

        public static void run(string app, Action<Session> test)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ui_work.Add(() =>
            {
                Session session = new Session();
                try
                {
                    session.start(app);
                    test(session);
                }
                catch (Exception e)
                {
                    // Catching the failure here lets stop() still run, so the pty, processes and
                    // folder are released even when the test fails.
                    error = e;
                }
                session.stop();
                done.Set();
            });
            done.WaitOne();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        void start(string app)
        {
            // A fresh GUID-named folder keeps each session's port links and files apart.
            folder = Path.Combine(Path.GetTempPath(), "sytator_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            port = Path.Combine(folder, "sytator");
            module_port = Path.Combine(folder, "module");
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", port, module_port)) { UseShellExecute = false });
            Stopwatch timer = Stopwatch.StartNew();
            // This waits up to 5 s for the link and goes on either way; a missing link only shows
            // up later, when something opens the port.
            while (!File.Exists(module_port) && timer.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            if (app != null)
            {
                string stand_in = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RadarModule.exe");
                module = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", stand_in, app, module_port))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                });
                module.OutputDataReceived += (sender, e) => { };
                module.BeginOutputReadLine();
            }
            form = new Form_config_tool();
            form.Show();
            pump(100);
        }

        void stop()
        {
            if (form != null)
            {
                // The form is closed first, so it lets go of its end of the port before the
                // processes on the other end are killed.
                form.Close();
                form.Dispose();
            }
            if (module_end != null)
                module_end.Dispose();
            foreach (Process process in new[] { module, socat })
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            Directory.Delete(folder, true);
        }

        public T get<T>(string field)
        {
            // Reads a private instance field by its exact name; a wrong name makes GetField return
            // null, and GetValue then fails with a NullReferenceException.
            return (T)typeof(Form_config_tool).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public object call(string method, params object[] args)
        {
            // args must match the private method's parameters, and the result comes back boxed.
            return typeof(Form_config_tool).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        public string status
        {
            get { return get<ToolStripStatusLabel>("toolStripStatusLabel_status").Text; }
        }

        public string param
        {
            get { return get<ComboBox>("comboBox_param").Text; }
        }

        public string[] tab_names()
        {
            return get<TabControl>("tabControl_main").TabPages.Cast<TabPage>().Select(page => page.Text).ToArray();
        }

        public void pump(int milliseconds)
        {
            Stopwatch timer = Stopwatch.StartNew();
            while (timer.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void wait_for(Func<bool> condition, string what, int timeout_ms = 5000)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // The condition is checked before any timeout, so a condition that is already true
            // returns at once. Between checks the messages are pumped every 5 ms, because the
            // form's handlers run only on this thread.
            while (!condition())
            {
                if (timer.ElapsedMilliseconds > timeout_ms)
                    throw new Xunit.Sdk.XunitException("Timed out waiting for " + what + "; status: \"" + status + "\"");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void wait_status(string text, int timeout_ms = 5000)
        {
            wait_for(() => status == text, "status \"" + text + "\"", timeout_ms);
        }

        /// <summary>
        /// Types the port into Comport and presses Connect.
        /// </summary>
        public void press_connect(string port_name)
        {
            get<ComboBox>("comboBox_comport").Text = port_name;
            get<Button>("button_com").PerformClick();
        }

        public void connect()
        {
            press_connect(port);
            wait_status("Get version success");
            // Connecting may send up to three version reads; their replies land first.
            pump(300);
            // The second wait confirms that the status still reads success after the late replies
            // have been handled.
            wait_status("Get version success");
        }

        /// <summary>
        /// Connects with no stand-in on the other end: the test answers the version read itself.
        /// </summary>
        public void connect_answering(string version)
        {
            press_connect(port);
            // The reply is written straight after Connect; it waits in the pty until the form
            // reads it.
            write_raw(frame(0x00, System.Text.Encoding.ASCII.GetBytes(version)));
            wait_status("Get version success");
        }

        public void select_tab(string name)
        {
            TabControl tabs = get<TabControl>("tabControl_main");
            // Single throws if no tab, or more than one tab, has that name, which also catches an
            // app tab that is missing.
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => page.Text == name);
            pump(50);
        }

        public void select_item(string item)
        {
            ComboBox box = get<ComboBox>("comboBox_item");
            // An item not in the list gives index -1, which clears the selection.
            box.SelectedIndex = box.Items.IndexOf(item);
        }

        /// <summary>
        /// Chooses the item, puts the value in the parameter box (a list entry or typed text) and
        /// presses Set.
        /// </summary>
        public void set(string item, string value)
        {
            select_item(item);
            // This lets the item change refill the parameter list before a value is looked up in
            // it.
            pump(100);
            ComboBox box = get<ComboBox>("comboBox_param");
            box.SelectedIndex = box.Items.IndexOf(value);
            if (box.SelectedIndex == -1)
                box.Text = value;
            get<Button>("button_set").PerformClick();
        }

        /// <summary>
        /// A mouse click on the control: its Click, then its MouseClick.
        /// </summary>
        public void click(Control control)
        {
            MethodInfo on_click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo on_mouse_click = typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // Invoking through the Control MethodInfo still dispatches virtually, so a RadioButton
            // or CheckBox override runs and changes Checked as a real click would.
            on_click.Invoke(control, new object[] { EventArgs.Empty });
            on_mouse_click.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        public void console(string line)
        {
            module.StandardInput.WriteLine(line);
            module.StandardInput.Flush();
        }

        /// <summary>
        /// A frame as the module sends it, with the program's own CRC.
        /// </summary>
        public byte[] frame(byte command, byte[] payload)
        {
            // The length goes in as two little-endian bytes, so a payload longer than 65535 bytes
            // would wrap. For example, 16 bytes gives 10 00.
            byte[] packet = new byte[] { 0xD9, command, (byte)payload.Length, (byte)(payload.Length >> 8) }.Concat(payload).ToArray();
            // The CRC covers the start byte, command, length and payload, and is appended low byte
            // first.
            UInt16 crc = (UInt16)call("crc16", packet, packet.Length);
            return packet.Concat(new byte[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// Writes raw bytes on the module's end of the port, as the module would send them.
        /// </summary>
        public void write_raw(byte[] bytes)
        {
            if (module_end == null)
                module_end = new FileStream(module_port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            module_end.Write(bytes, 0, bytes.Length);
            module_end.Flush();
        }
    }
}
