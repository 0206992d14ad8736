using System;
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
        private readonly InventoryServer _server = new InventoryServer(18080, "test-key", "admin", "admin-pass");

        protected ApiTest()
        {
            _server.Start();
            Session.CurrentUser = null;
            Session.LogoutRequested = false;
            Session.LowStockAlreadyAlerted.Clear();
        }

        public void Dispose() => _server.Dispose();

        protected static void LogInAs(int id, string name, string role) =>
            Session.CurrentUser = new Models.User { Id = id, Username = name, Role = role, IsActive = true };
    }

    /// <summary>
    /// Drives the forms on an STA thread with a message loop. Every message box that opens is
    /// recorded and answered; any other form that opens is handed once to onForm.
    /// </summary>
    internal static class Ui
    {
        public static List<string> Run(Func<List<string>, Task> body, Action<Form> onForm = null,
            DialogResult answer = DialogResult.OK)
        {
            var messages = new List<string>();
            Exception error = null;
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                var seen = new HashSet<Form>();
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToList())
                    {
                        var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text == null) { onForm?.Invoke(form); continue; }
                        messages.Add((string)text.GetValue(form));
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                try
                {
                    var task = body(messages);
                    if (!task.IsCompleted)
                    {
                        task.ContinueWith(_ => Application.ExitThread(), TaskScheduler.FromCurrentSynchronizationContext());
                        Application.Run();
                    }
                    task.GetAwaiter().GetResult();
                }
                catch (Exception ex) { error = ex; }
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the forms did not finish");
            if (error != null) throw new Exception("in the UI thread", error);
            return messages;
        }

        public static async Task Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(15)) throw new TimeoutException("condition never met");
                await Task.Delay(20);
            }
        }

        public static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static void Fill(Form form, params string[] fieldsAndTexts)
        {
            for (int i = 0; i < fieldsAndTexts.Length; i += 2)
                Get<Control>(form, fieldsAndTexts[i]).Text = fieldsAndTexts[i + 1];
        }

        public static void Click(Form form, string button) => Get<Button>(form, button).PerformClick();
    }
}
