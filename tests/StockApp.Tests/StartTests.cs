/*
 * Checks start-up and rights: the login screen's refusals and success, and a full run of the
 * program's entry point through a logout and a second login. It also covers the rights the
 * Security flags give each role, and the low-stock box shown when the main window first appears.
 * Unlike the screen tests, no login happens up front. Each test logs in itself, through the login
 * screen, the entry point or LogInAs, and then reads Session to see what the scenario left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using StockApp.Services;
using Xunit;

namespace StockApp.Tests
{
    public class StartTests : ApiTest
    {
        [Fact]
        public void LoginRefusesEmptyFieldsAndWrongPasswordThenAcceptsAdmin()
        {
            var messages = Ui.Run(async msgs =>
            {
                var login = new LoginForm();
                login.Show();
                // Clicking with both fields empty gives the first refusal.
                Ui.Click(login, "btnLogin");
                await Ui.Until(() => msgs.Count == 1);

                Ui.Fill(login, "txtUsername", "admin", "txtPassword", "wrong");
                Ui.Click(login, "btnLogin");
                await Ui.Until(() => msgs.Count == 2);
                // A wrong password leaves no one logged in.
                Assert.Null(Session.CurrentUser);

                Ui.Fill(login, "txtPassword", "admin-pass");
                Ui.Click(login, "btnLogin");
                await Ui.Until(() => login.DialogResult == DialogResult.OK);
            });

            Assert.Equal(new[] { "Merci de saisir l'identifiant et le mot de passe.", "Identifiant ou mot de passe incorrect." }, messages);
            Assert.Equal("admin", Session.CurrentUser.Username);
            Assert.Equal("Admin", Session.CurrentUser.Role);
        }

        /// <summary>
        /// Sums up one main window as its title, each button's text with on/off and hidden, and
        /// whether the Configuration menu is shown. This lets one string compare a whole role
        /// layout.
        /// </summary>
        private static string Describe(MainForm main)
        {
            var buttons = new[] { "btnEntry", "btnExit", "btnStocks", "btnStats", "btnProducts", "btnHistory", "btnUsers" }
                .Select(b => Ui.Get<Button>(main, b))
                .Select(b => $"{b.Text}:{(b.Enabled ? "on" : "off")}{(b.Visible ? "" : ",hidden")}");
            var config = Ui.Get<ToolStripMenuItem>(main, "_configMenuItem");
            return $"{main.Text} | {string.Join(" ", buttons)} | Configuration:{(config.Visible ? "shown" : "hidden")}";
        }

        [Fact]
        public async Task ProgramLogsInAdminThenLogsOutToLoginAnOperatorAndEndsWhenTheWindowCloses()
        {
            string folder = Environment.CurrentDirectory;
            // paul is created up front so the second login has an Operator account.
            Assert.Equal("ok", (await ApiClient.CreateUserAsync("paul", "op-pass", "Operator", true)).status);
            // Credentials in login order: admin first, then paul after the logout.
            var logins = new Queue<string[]>(new[] { new[] { "admin", "admin-pass" }, new[] { "paul", "op-pass" } });
            var windows = new List<string>();
            int alertedBeforeLogout = -1;

            var messages = Ui.Run(msgs =>
            {
                Environment.CurrentDirectory = Path.GetTempPath(); // started from elsewhere: no Assets/ at hand
                // Runs the program's entry point inside the scenario; the test expects it to end
                // once the second main window closes.
                try { typeof(MainForm).Assembly.EntryPoint.Invoke(null, null); }
                finally { Environment.CurrentDirectory = folder; }
                return Task.CompletedTask;
            },
            form =>
            {
                if (form is LoginForm)
                {
                    var user = logins.Dequeue();
                    Ui.Fill(form, "txtUsername", user[0], "txtPassword", user[1]);
                    Ui.Click(form, "btnLogin");
                }
                else if (form is MainForm main)
                {
                    windows.Add(Describe(main));
                    // With both logins used this is paul's window, and closing it ends the
                    // program.
                    if (logins.Count == 0) { main.Close(); return; }
                    // Adding 42 makes the logout's effect on the set visible: the count is 1 just
                    // before, and the set is empty afterwards.
                    Session.LowStockAlreadyAlerted.Add(42);
                    alertedBeforeLogout = Session.LowStockAlreadyAlerted.Count;
                    // Clicking Déconnexion asks for confirmation, which the DialogResult.Yes given
                    // to the run answers, so a new login follows.
                    main.MainMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Déconnexion").PerformClick();
                }
            }, DialogResult.Yes);

            Assert.Equal(new[] { "Voulez-vous vraiment vous déconnecter ?" }, messages);
            // Admin gets every button and the Configuration menu; paul's Users button is disabled
            // and hidden, and Configuration is hidden.
            Assert.Equal(new[]
            {
                "Nexus Stock - admin | ENTRÉE:on SORTIE:on VOIR LES STOCKS:on STATISTIQUES:on PRODUITS:on HISTORIQUE:on UTILISATEURS:on | Configuration:shown",
                "Nexus Stock - paul | ENTRÉE:on SORTIE:on VOIR LES STOCKS:on STATISTIQUES:on PRODUITS:on HISTORIQUE:on UTILISATEURS:off,hidden | Configuration:hidden"
            }, windows);
            Assert.Equal(1, alertedBeforeLogout);
            Assert.Empty(Session.LowStockAlreadyAlerted);
            Assert.Equal("paul", Session.CurrentUser.Username);
            // After the ordinary close the logout flag is clear.
            Assert.False(Session.LogoutRequested);
        }

        [Fact]
        public void SecurityGivesManagementToAdminAloneAndNothingToNobody()
        {
            // Seven rights in a fixed order, read anew on each call so each login is reflected.
            Func<bool[]> flags = () => new[]
            {
                Security.CanStockInOut, Security.CanViewProducts, Security.CanViewHistory, Security.CanViewStats,
                Security.CanManageProducts, Security.CanConfig, Security.CanManageUsers
            };
            // Before any login every right is false.
            Assert.All(flags(), Assert.False);
            LogInAs(1, "admin", "Admin");
            Assert.All(flags(), Assert.True);
            LogInAs(2, "paul", "Operator");
            // Operator keeps stock movements and viewing but loses product management,
            // configuration and user management.
            Assert.Equal(new[] { true, true, true, true, false, false, false }, flags());
        }

        [Fact]
        public async Task LowStockBoxAtFirstShowListsActiveProductsAtOrBelowTheThresholdLowestFirst()
        {
            // At the default threshold of 5, Vis at 5 and Clou at 2 qualify and Ecrou at 7 does
            // not; Rivet at 1 is made inactive, so it is left out.
            await ApiClient.CreateProductAsync("100", "Vis", 5, 1);
            await ApiClient.CreateProductAsync("200", "Clou", 2, 1);
            await ApiClient.CreateProductAsync("300", "Ecrou", 7, 1);
            var rivet = await ApiClient.CreateProductAsync("400", "Rivet", 1, 1);
            await ApiClient.SetProductActiveAsync(rivet.id, false, 1);
            LogInAs(1, "admin", "Admin");

            var messages = Ui.Run(async msgs =>
            {
                using (var main = new MainForm())
                {
                    main.Show();
                    await Ui.Until(() => msgs.Count == 1);
                }
            });

            // Clou (2) comes before Vis (5) although it was created later, so the list is sorted
            // by stock, lowest first.
            Assert.Equal("Certains produits sont en stock faible (≤ 5) :" + Environment.NewLine + Environment.NewLine
                + "- Clou (2)" + Environment.NewLine + "- Vis (5)" + Environment.NewLine, messages.Single());
            // Both listed products are recorded as already alerted.
            Assert.Equal(2, Session.LowStockAlreadyAlerted.Count);
        }
    }
}
