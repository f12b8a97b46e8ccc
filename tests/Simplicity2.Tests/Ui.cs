/*
 * Runs every test on one background STA thread fed by a blocking queue, so WinForms objects are
 * made and used on the same thread from test to test. Start rewrites three XML data files to add
 * or strip a declaration, stops leftover answer timers, clears the static lists and flags of Form1
 * and Module, then builds and shows a form; Stop disconnects and closes it. Get, Set and Call
 * reach members by reflection, and Toolbar, Click, Select and AddConnection drive the form through
 * them. Answer and Reply queue timers that poll open forms for a dialog, so they must be set up
 * before the call that shows it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs each test on one UI thread, starts Form1 as Main does, and reaches its private parts.
/// </summary>
public static class Ui
{
    /// <summary>
    /// Consumed in order by the single thread; GetConsumingEnumerable blocks while the queue is
    /// empty, so the thread lives until the process ends.
    /// </summary>
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    /// <summary>
    /// Made on the first call to Do and never replaced.
    /// </summary>
    private static Thread thread;
    /// <summary>
    /// Start makes this the current directory, so it must be set in the environment before any test
    /// starts a form.
    /// </summary>
    public static readonly string Run = Environment.GetEnvironmentVariable("SIMPLICITY_RUN");
    /// <summary>
    /// Matched as exact text including the newline, so a declaration written any other way is not
    /// stripped.
    /// </summary>
    private const string Declaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
    /// <summary>
    /// Timers made by Answer, kept so Start can stop those that never fired in an earlier test.
    /// </summary>
    private static readonly System.Collections.ArrayList answers = new System.Collections.ArrayList();

    public static void Do(Action test)
    {
        // Assembly-level DisableTestParallelization means Do is entered by one test at a time, so
        // the lazy start runs once.
        if (thread == null)
        {
            thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            // WinForms dialogs need a single-threaded apartment, and the state must be set before
            // Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
        Exception error = null;
        ManualResetEvent done = new ManualResetEvent(false);
        // Set is called after the catch, so the waiting test wakes even when the test throws.
        work.Add(() => { try { test(); } catch (Exception ex) { error = ex; } done.Set(); });
        done.WaitOne();
        // Wrapping in ToString carries the UI thread's stack trace into the message.
        if (error != null) throw new Exception(error.ToString());
    }

    /// <summary>
    /// Starts Form1 as Main does; the data files named in declared begin with an XML declaration.
    /// </summary>
    public static Form1 Start(params string[] declared)
    {
        // Relative paths used by the form then resolve in the run directory.
        Directory.SetCurrentDirectory(Run);
        foreach (string file in new[] { "Alarms.xml", "Devices.xml", "milleniumDefaults.xml" })
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            // Stripping before writing keeps a repeated Start from adding a second declaration;
            // Start("Devices.xml") writes Devices.xml with it and the other two without.
            string plain = File.ReadAllText(path).Replace(Declaration, "");
            File.WriteAllText(path, (Array.IndexOf(declared, file) >= 0 ? Declaration : "") + plain);
        }
        // A timer left from an earlier test could otherwise answer this test's dialogs.
        foreach (System.Windows.Forms.Timer left in answers) left.Stop();
        answers.Clear();
        // These statics outlive a form, so each test begins with empty lists.
        Form1.globalConnections.Clear();
        Form1.alarmList.Clear();
        Form1.jabberRoster.Clear();
        Form1.onlineJabberRoster.Clear();
        Module.fileChanged = Module.connectedToInternet = Module.jabberReconnecting = false;
        Form1 form = new Form1();
        // Under the test host Mono sets the menu before it has made the window's handle.
        IntPtr handle = form.Handle;
        form.Show();
        // Handles messages queued by Show before the test goes on.
        Application.DoEvents();
        return form;
    }

    public static void Stop(Form1 form)
    {
        Module.fileChanged = false;
        // The form's own handler is called while connected; WaitFor then gives up after 15 seconds
        // without failing.
        if (Module.connectedToInternet) Call(form, "connectToInternet");
        WaitFor(() => !Module.connectedToInternet);
        form.Close();
        form.Dispose();
    }

    public static T Get<T>(object target, string name)
    {
        // Field returns null for an unknown name, which ends in a NullReferenceException here.
        return (T)Field(target, name).GetValue(target);
    }

    public static void Set(object target, string name, object value)
    {
        Field(target, name).SetValue(target, value);
    }

    private static FieldInfo Field(object target, string name)
    {
        // Base-class private fields are not found by this lookup.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
    }

    public static object Call(object target, string name, params object[] args)
    {
        // An overloaded name makes GetMethod throw AmbiguousMatchException.
        MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        // Unwrapping lets the test see the handler's own exception type.
        try { return method.Invoke(target, args); }
        catch (TargetInvocationException ex) { throw ex.InnerException; }
    }

    /// <summary>
    /// Presses a toolbar button: 1 Add Connection ... 7 Connect.
    /// </summary>
    public static void Toolbar(Form1 form, int button)
    {
        // Button 7 reads field toolBarButton7; the form is passed as sender.
        Call(form, "toolBarButtonClicked", form, new ToolBarButtonClickEventArgs(Get<ToolBarButton>(form, "toolBarButton" + button)));
    }

    public static void Click(object form, string handler)
    {
        // The handler must take (object, EventArgs).
        Call(form, handler, form, EventArgs.Empty);
    }

    /// <summary>
    /// Answers the next dialog of type T (a MessageBox when T is Form) once it is shown.
    /// </summary>
    public static void Answer<T>(Action<T> answer, Func<T, bool> accept = null) where T : Form
    {
        // A WinForms timer ticks on this thread, including inside a modal dialog's message loop.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        answers.Add(timer);
        timer.Interval = 100;
        timer.Tick += delegate
        {
            foreach (Form open in Application.OpenForms)
            {
                // When T is Form only boxes whose type name holds MessageBox match; the timer
                // stops before answering so it acts once.
                if (open is T && !(open is Form1) && open.Visible && (typeof(T) != typeof(Form) || open.GetType().Name.Contains("MessageBox")) && (accept == null || accept((T)open)))
                {
                    timer.Stop();
                    answer((T)open);
                    return;
                }
            }
        };
        timer.Start();
    }

    /// <summary>
    /// Answers the next MessageBox with the button of that text, and keeps what it said.
    /// </summary>
    public static void Reply(string button, Action<string> said = null)
    {
        // The accept filter skips boxes lacking the named button.
        Answer<Form>(box =>
        {
            string text = "";
            // All private string fields are joined, so said may get the caption along with the
            // message.
            foreach (FieldInfo f in box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.FieldType == typeof(string)) text += f.GetValue(box);
            if (said != null) said(text);
            // Mnemonic ampersands are ignored, so "&Yes" matches "Yes".
            foreach (Control c in box.Controls) if (c is Button && c.Text.Replace("&", "") == button) ((Button)c).PerformClick();
        }, box => { foreach (Control c in box.Controls) if (c is Button && c.Text.Replace("&", "") == button) return true; return false; });
    }

    public static void WaitFor(Func<bool> condition, int seconds = 15)
    {
        // A timeout just returns; callers check the state themselves.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
        {
            // Pumping lets timers and form handlers run while waiting.
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    public static TreeNode Root(Form1 form)
    {
        // Connections are children of this first top-level node.
        return Get<TreeView>(form, "treeView1").Nodes[0];
    }

    public static void Select(Form1 form, TreeNode node)
    {
        Get<TreeView>(form, "treeView1").SelectedNode = node;
        Application.DoEvents();
    }

    /// <summary>
    /// Adds a connection through the toolbar and the connection dialog: a serial port number for
    /// RS232, else an SNID.
    /// </summary>
    public static TreeNode AddConnection(Form1 form, string name, int serialPort, string snid, int numberDevices)
    {
        // Registered before the toolbar press, because the modal dialog blocks that call until it
        // closes.
        Answer<connectionDlg>(dialog =>
        {
            Get<TextBox>(dialog, "nameTextBox").Text = name;
            Get<RadioButton>(dialog, serialPort > 0 ? "rs232RadioButton" : "internetRadioButton").Checked = true;
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside its range.
            if (serialPort > 0) Get<NumericUpDown>(dialog, "serialPortUpDown").Value = serialPort;
            Get<ComboBox>(dialog, "snidComboBox").Text = snid;
            Get<NumericUpDown>(dialog, "numberDevicesUpDown").Value = numberDevices;
            Get<Button>(dialog, "okButton").PerformClick();
        });
        Toolbar(form, 1);
        TreeNode root = Root(form);
        // The new connection is taken to be the last child of the root.
        return root.Nodes[root.Nodes.Count - 1];
    }
}
