/*
 * Test helpers for the StockApp tests. ApiTest gives every test a freshly started InventoryServer
 * and clears the static Session. Ui runs test bodies on one long-lived STA thread. Run queues the
 * body there and waits for it, while a timer on the same thread answers message boxes and passes
 * other forms to a callback. Ui's static fields are reset by each Run and read by that timer, so
 * tests must run one at a time, which the assembly attribute below enforces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using StubInventory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StockApp.Tests
{
    /// <summary>
    /// Each test gets a fresh stand-in on the address and key of the tests' App.config, holding
    /// only the Admin "admin" / "admin-pass", and an empty session.
    /// </summary>
    public abstract class ApiTest : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own server, and
        /// Dispose stops it before the next test starts on the same port.
        /// </summary>
        private readonly InventoryServer _server = new InventoryServer(18080, "test-key", "admin", "admin-pass");

        protected ApiTest()
        {
            _server.Start();
            // Session is static and outlives test instances, so without these resets a user,
            // logout flag or alert set by one test would carry into the next.
            Session.CurrentUser = null;
            Session.LogoutRequested = false;
            Session.LowStockAlreadyAlerted.Clear();
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Sets the user directly without calling the server, so a test can start already logged in
        /// with any id and role.
        /// </summary>
        protected static void LogInAs(int id, string name, string role) =>
            Session.CurrentUser = new Models.User { Id = id, Username = name, Role = role, IsActive = true };
    }

    /// <summary>
    /// Drives the forms on one STA thread, as the program has, pumping its messages while a test's
    /// body runs. Every message box that opens is recorded and answered; any other form that opens
    /// is handed once to onForm. Forms still open when the body ends are disposed.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        /// <summary>
        /// Seen.Add returns false for a form already handled, so each form is recorded or passed on
        /// only once, however many ticks find it visible.
        /// </summary>
        private static readonly HashSet<Form> Seen = new HashSet<Form>();
        /// <summary>
        /// These four fields are set at the start of each Run and read by the timer; both happen on
        /// the UI thread, so no locking is needed.
        /// </summary>
        private static List<string> _messages;
        private static Action<Form> _onForm;
        private static DialogResult _answer;
        private static Exception _formError;

        static Ui()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && Seen.Add(f)).ToList())
                    {
                        // A message box is recognised by its private msgbox_text field; any form
                        // without that field takes the other branch.
                        var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null)
                        {
                            _messages.Add((string)text.GetValue(form));
                            // Setting DialogResult on a modally shown form closes it, which
                            // returns that value to whatever code opened the box.
                            form.DialogResult = _answer;
                        }
                        else
                        {
                            // Handed on after the tick: Mono does not tick a timer again while its
                            // handler runs, so a box opened from within it would never be answered.
                            var onForm = _onForm;
                            form.BeginInvoke(new Action(() =>
                            {
                                try { onForm?.Invoke(form); }
                                catch (Exception ex) { _formError = _formError ?? ex; }
                            }));
                        }
                    }
                };
                timer.Start();
                // This loop never ends; because the thread is a background thread, it does not
                // keep the test process alive.
                foreach (var work in Work.GetConsumingEnumerable()) work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static List<string> Run(Func<List<string>, Task> body, Action<Form> onForm = null,
            DialogResult answer = DialogResult.OK)
        {
            var messages = new List<string>();
            var done = new ManualResetEventSlim();
            Exception error = null;
            Work.Add(() =>
            {
                _messages = messages;
                _onForm = onForm;
                _answer = answer;
                _formError = null;
                try
                {
                    // Awaits inside the body resume on this thread through the
                    // WindowsFormsSynchronizationContext set above, and the DoEvents loop runs
                    // those continuations along with the timer ticks.
                    var task = body(messages);
                    while (!task.IsCompleted)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    // GetResult rethrows the body's own exception rather than an
                    // AggregateException.
                    task.GetAwaiter().GetResult();
                }
                catch (Exception ex) { error = ex; }
                // An exception from the body takes precedence; an error from onForm is reported
                // only if the body succeeded.
                error = error ?? _formError;
                // Forms left open are disposed so the next Run does not see or answer them.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                Application.DoEvents();
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the forms did not finish");
            if (error != null) throw new Exception("in the UI thread", error);
            return messages;
        }

        /// <summary>
        /// Checks every 20 ms and gives up after 15 s; awaited inside a Run body, it resumes on the
        /// UI thread, so the condition can read form state.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(15)) throw new TimeoutException("condition never met");
                await Task.Delay(20);
            }
        }

        public static T Get<T>(object owner, string field)
        {
            var type = owner.GetType();
            while (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null) type = type.BaseType;
            return (T)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Fill(Form form, params string[] fieldsAndTexts)
        {
            // Arguments come in pairs of field name and text, so Fill(f, "a", "x", "b", "y") sets
            // two controls.
            for (int i = 0; i < fieldsAndTexts.Length; i += 2)
                Get<Control>(form, fieldsAndTexts[i]).Text = fieldsAndTexts[i + 1];
        }

        public static void Click(Form form, string button) => Get<Button>(form, button).PerformClick();
    }
}
