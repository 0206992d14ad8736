/*
 * Exercises every screen of the stock application with an Admin login. Each test clicks and fills
 * controls by name, then checks two things: the ordered list of message texts the run yields, and
 * the data read back through ApiClient. Products and movements a test needs are created through
 * ApiClient before its scenario starts. Inside a scenario, awaited conditions such as a message
 * count or a DialogResult put the steps in order. A second lambda, where given, fills or closes
 * the forms the scenario leads to. Each expected message array therefore also fixes the order in
 * which the actions must finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using StockApp.Services;
using Xunit;

namespace StockApp.Tests
{
    public class ScreenTests : ApiTest
    {
        /// <summary>
        /// Runs before each test, so every scenario in this class starts after LogInAs with the
        /// Admin role.
        /// </summary>
        public ScreenTests() => LogInAs(1, "admin", "Admin");

        /// <summary>
        /// Reads the whole product list and picks the one with this barcode; Single throws when
        /// none or several match, so a missing or duplicated barcode fails the test.
        /// </summary>
        private static async Task<ProductDto> Stock(string barcode) =>
            (await ApiClient.GetProductsAsync()).Single(p => p.barcode == barcode);

        /// <summary>
        /// Shows the form and hands it back, so a test can open a screen and keep a reference to it
        /// in one expression.
        /// </summary>
        private static T Shown<T>(T form) where T : Form
        {
            form.Show();
            return form;
        }

        /// <summary>
        /// Only visible columns count, so a column the screen hides never shows up among the
        /// expected headers.
        /// </summary>
        private static string[] Headers(DataGridView grid) =>
            grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText).ToArray();

        [Fact]
        public void MainWindowButtonsAndMenusOpenTheirScreens()
        {
            var opened = new List<string>();
            Ui.Run(async msgs =>
            {
                var main = Shown(new MainForm());
                // Seven buttons, each expected to open one screen; their order must match
                // EntryForm through UserManagementForm in the assertion below.
                foreach (var button in new[] { "btnEntry", "btnExit", "btnStocks", "btnStats", "btnProducts", "btnHistory", "btnUsers" })
                    Ui.Click(main, button);
                // Top-level menu items are clicked directly, except Aide, whose first entry is
                // clicked instead; of these clicks only AboutForm and ConfigForm are expected to
                // appear.
                foreach (ToolStripMenuItem item in main.MainMenuStrip.Items)
                    (item.Text == "Aide" ? item.DropDownItems[0] : item).PerformClick();
                // A fixed pause rather than a condition ends this scenario, so every screen has to
                // have opened within 300 ms.
                await Task.Delay(300);
            },
            form =>
            {
                // Recording the type name and closing the form at once keeps each screen from
                // staying open behind the next click.
                opened.Add(form.GetType().Name);
                form.Close();
            });

            // MainForm heads the list, then one screen per button in click order, then the two
            // menu screens.
            Assert.Equal(new[] { "MainForm", "EntryForm", "ExitForm", "StockListForm", "StatsForm", "ProductManagementForm",
                "MovementHistoryForm", "UserManagementForm", "AboutForm", "ConfigForm" }, opened);
        }

        [Fact]
        public async Task EntryOfANewBarcodeCreatesTheProductAndOfAKnownOneRaisesItsStock()
        {
            var messages = Ui.Run(async msgs =>
            {
                var entry = Shown(new EntryForm());
                // Barcode 111 is unknown at this point, so validating leads to a NewProductForm
                // instead of a plain entry.
                Ui.Fill(entry, "txtBarcode", "111", "txtQuantity", "1");
                Ui.Click(entry, "btnValidate");
                await Ui.Until(() => entry.DialogResult == DialogResult.OK);

                // A fresh EntryForm is needed because the first one has already finished with
                // DialogResult.OK.
                entry = Shown(new EntryForm());
                Ui.Fill(entry, "txtBarcode", "111", "txtQuantity", "3");
                Ui.Click(entry, "btnValidate");
                await Ui.Until(() => entry.DialogResult == DialogResult.OK);
            },
            form =>
            {
                // Only the new-product form is handled. Its initial stock of 4 is what counts: the
                // first entry's quantity of 1 adds nothing on top.
                if (!(form is NewProductForm)) return;
                Ui.Fill(form, "txtName", "Vis", "txtInitialStock", "4");
                Ui.Click(form, "btnOk");
            });

            // Worked total: 4 from creation plus 3 from the second entry gives 7. Both the
            // creation and the entry are logged as ENTREE movements.
            Assert.Equal(new[] { "Produit créé : Vis (stock 4).", "Entrée enregistrée : Vis +3." }, messages);
            Assert.Equal(7, (await Stock("111")).stock_quantity);
            Assert.Equal(new[] { "ENTREE", "ENTREE" }, (await ApiClient.GetMovementHistoryAsync()).Select(m => m.movement_type));
        }

        [Fact]
        public void StockFormsRefuseAnEmptyBarcodeAndAQuantityThatIsNotAboveZero()
        {
            var messages = Ui.Run(async msgs =>
            {
                var entry = Shown(new EntryForm());
                // A barcode of only a space is expected to be refused as empty.
                Ui.Fill(entry, "txtBarcode", " ");
                Ui.Click(entry, "btnValidate");
                // Zero is the boundary here: the quantity must be strictly above 0.
                Ui.Fill(entry, "txtBarcode", "111", "txtQuantity", "0");
                Ui.Click(entry, "btnValidate");
                await Ui.Until(() => msgs.Count == 2);
                // Both refusals leave the form open for correction.
                Assert.False(entry.IsDisposed);
            });

            Assert.Equal(new[] { "Merci de saisir un code-barres.", "Quantité invalide (mettre un nombre entier > 0)." }, messages);
        }

        [Fact]
        public async Task ExitOfAnUnknownBarcodeOrOfMoreThanTheStockKeepsTheFormAndTheStock()
        {
            await ApiClient.CreateProductAsync("111", "Vis", 3, 1);
            var messages = Ui.Run(async msgs =>
            {
                // The product holds 3 units. The test tries an unknown barcode first, then 5
                // units, more than the 3 in stock.
                var exit = Shown(new ExitForm());
                Ui.Fill(exit, "txtBarcode", "999", "txtQuantity", "1");
                Ui.Click(exit, "btnValidate");
                await Ui.Until(() => msgs.Count == 1);
                Ui.Fill(exit, "txtBarcode", "111", "txtQuantity", "5");
                Ui.Click(exit, "btnValidate");
                await Ui.Until(() => msgs.Count == 2);
                // DialogResult stays None after both refusals, so the form is still waiting for
                // valid input.
                Assert.Equal(DialogResult.None, exit.DialogResult);
            });

            Assert.Equal(new[] { "Produit introuvable.", "Sortie refusée (stock disponible : 3)." }, messages);
            // Neither refused exit changed the stock read back from the server.
            Assert.Equal(3, (await Stock("111")).stock_quantity);
        }

        [Fact]
        public async Task ExitFromTheMainWindowLowersTheStockAndBringsTheLowStockBoxOnce()
        {
            await ApiClient.CreateProductAsync("111", "Vis", 7, 1);
            // One quantity per ExitForm, in the order the two clicks open them: 7 - 2 = 5 reaches
            // the threshold of 5, then 5 - 1 = 4 stays below it.
            var quantities = new Queue<string>(new[] { "2", "1" });
            var messages = Ui.Run(async msgs =>
            {
                var main = Shown(new MainForm());
                Ui.Click(main, "btnExit");
                // Only the first exit is expected to raise the low-stock box, so the test waits
                // for it before the second click.
                await Ui.Until(() => msgs.Count == 1);
                Ui.Click(main, "btnExit");
                // No message is expected from the second exit, so the scenario just waits 500 ms;
                // a second box would show up as an extra message.
                await Task.Delay(500);
            },
            form =>
            {
                if (!(form is ExitForm)) return;
                Ui.Fill(form, "txtBarcode", "111", "txtQuantity", quantities.Dequeue());
                Ui.Click(form, "btnValidate");
            });

            // A single box names Vis at 5 units; the later drop to 4 does not bring another box
            // for the same product.
            Assert.Equal(new[] { "Stock faible (≤ 5) :\n\n- Vis (5)" }, messages);
            Assert.Equal(4, (await Stock("111")).stock_quantity);
        }

        [Fact]
        public async Task StockListShowsEveryProductUnderFrenchHeaders()
        {
            await ApiClient.CreateProductAsync("111", "Vis", 3, 1);
            await ApiClient.CreateProductAsync("222", "Clou", 9, 1);
            Ui.Run(async msgs =>
            {
                // The grid fills after the form is shown, so the test waits for both rows before
                // reading them.
                var grid = Ui.Get<DataGridView>(Shown(new StockListForm()), "dgvStocks");
                await Ui.Until(() => grid.Rows.Count == 2);
                Assert.Equal(new[] { "ID", "Code-barres", "Produit", "Stock", "Actif" }, Headers(grid));
                // Rows follow creation order here: 111 Vis first, 222 Clou second.
                Assert.Equal("Clou", grid.Rows[1].Cells["name"].Value);
            });
        }

        [Fact]
        public async Task ProductsAreEditedAndDeactivatedAndOnlyShownWithoutTheRight()
        {
            await ApiClient.CreateProductAsync("111", "Vis", 3, 1);
            await ApiClient.CreateProductAsync("222", "Clou", 9, 1);
            var messages = Ui.Run(async msgs =>
            {
                // false gives the editable form; true, used further down, gives one whose name box
                // and buttons are disabled.
                var form = Shown(new ProductManagementForm(false));
                var grid = Ui.Get<DataGridView>(form, "dgvProducts");
                await Ui.Until(() => grid.Rows.Count == 2);
                // Moving the current cell selects a product and copies it into the edit fields, as
                // the barcode 222 check shows.
                grid.CurrentCell = grid.Rows[1].Cells["name"];
                Assert.Equal("222", Ui.Get<TextBox>(form, "txtBarcode").Text);
                grid.CurrentCell = grid.Rows[0].Cells["name"];

                // A stock of x is refused before any save, giving the first message.
                Ui.Fill(form, "txtStock", "x");
                Ui.Click(form, "btnSave");
                // Giving Vis the barcode 222, which Clou already holds, is expected to make the
                // update fail.
                Ui.Fill(form, "txtBarcode", "222", "txtStock", "9");
                Ui.Click(form, "btnSave");
                // Each reload selects the first row again, which fills the fields from the stand-in.
                await Ui.Until(() => msgs.Count == 2 && Ui.Get<TextBox>(form, "txtBarcode").Text == "111");
                // Name Vis inox and stock 12 are saved for the reselected 111 row.
                Ui.Fill(form, "txtName", "Vis inox", "txtStock", "12");
                Ui.Click(form, "btnSave");
                // The wait also requires the private _selectedProduct to carry the new name, so
                // the toggle below runs only after the saved product is selected again.
                await Ui.Until(() => msgs.Count == 3 && Ui.Get<ProductDto>(form, "_selectedProduct")?.name == "Vis inox");
                // Toggling a product that is still active deactivates it, giving the fourth
                // message.
                Ui.Click(form, "btnToggleActive");
                await Ui.Until(() => msgs.Count == 4);

                var readOnly = Shown(new ProductManagementForm(true));
                var readOnlyGrid = Ui.Get<DataGridView>(readOnly, "dgvProducts");
                await Ui.Until(() => readOnlyGrid.Rows.Count == 2);
                // In the read-only form, editing is closed off while the grid still lists both
                // products.
                Assert.False(Ui.Get<TextBox>(readOnly, "txtName").Enabled);
                Assert.False(Ui.Get<Button>(readOnly, "btnSave").Enabled);
                Assert.False(Ui.Get<Button>(readOnly, "btnToggleActive").Enabled);
            });

            Assert.Equal(new[] { "Stock invalide (mettre un nombre >= 0).", "Erreur lors de la mise à jour du produit.",
                "Produit mis à jour.", "Produit désactivé." }, messages);
            var vis = await Stock("111");
            // active reads back as 0, the deactivated state, next to the saved name and stock.
            Assert.Equal(("Vis inox", 12, 0), (vis.name, vis.stock_quantity, vis.active));
        }

        [Fact]
        public async Task StatsTotalTheMovementsOfTheRangeAndRefuseAStartAfterTheEnd()
        {
            // Worked numbers: creation at 4, an entry of 3 and an exit of 2 leave a stock of 5.
            // Entries total 4 + 3 = 7 and exits total 2.
            var vis = await ApiClient.CreateProductAsync("111", "Vis", 4, 1);
            await ApiClient.StockInAsync(vis.id, 3, 1);
            await ApiClient.StockOutAsync(vis.id, 2, 1);
            var messages = Ui.Run(async msgs =>
            {
                var form = Shown(new StatsForm(Session.CurrentUser));
                var grid = Ui.Get<DataGridView>(form, "dgvStats");
                Ui.Click(form, "btnShow");
                await Ui.Until(() => grid.Rows.Count == 1);
                Assert.Equal(new[] { "Produit", "Code-barres", "Stock", "Entrées", "Sorties" }, Headers(grid));
                // The first cell is left out; the five remaining values line up with the five
                // visible headers.
                Assert.Equal(new object[] { "Vis", "111", 5, 7, 2 }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Skip(1).Select(c => c.Value));

                // A start date of tomorrow lies after the end of the range, which the screen
                // refuses.
                Ui.Get<DateTimePicker>(form, "dtpFrom").Value = DateTime.Today.AddDays(1);
                // Clearing the grid first means an empty grid afterwards shows that the refused
                // range loaded nothing.
                grid.DataSource = null;
                Ui.Click(form, "btnShow");
                // No row is expected, so a fixed pause replaces a condition.
                await Task.Delay(300);
                Assert.Equal(0, grid.Rows.Count);
            });

            Assert.Equal(new[] { "La date de début doit précéder la date de fin." }, messages);
        }

        [Fact]
        public async Task HistoryListsTheMovementsAndExportsThemToAPdfWithLogoTitleAndUser()
        {
            var messages = Ui.Run(async msgs =>
            {
                // With no movements yet, the export is refused with a message.
                Ui.Click(Shown(new MovementHistoryForm()), "btnExportPdf");
                await Ui.Until(() => msgs.Count == 1);
            });
            Assert.Equal(new[] { "Aucune donnée à exporter." }, messages);

            var vis = await ApiClient.CreateProductAsync("111", "Vis", 4, 1);
            // The creation and one exit give two movements to list.
            await ApiClient.StockOutAsync(vis.id, 1, 1);
            string pdf = Path.GetTempFileName();
            Ui.Run(async msgs =>
            {
                var form = Shown(new MovementHistoryForm());
                var grid = Ui.Get<DataGridView>(form, "dgvHistory");
                await Ui.Until(() => grid.Rows.Count == 2);
                // The newest movement, the exit, is expected on the first row.
                Assert.Equal("SORTIE", grid.Rows[0].Cells["movement_type"].Value);
                // ExportHistoryPdf is private and takes the file path, so it is reached by
                // reflection and pointed at the temp file.
                form.GetType().GetMethod("ExportHistoryPdf", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { pdf });
            });

            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            // PDF text operators hold strings in parentheses, hence searches such as (Vis);
            // decoding as ISO-8859-1 maps every byte to one character.
            string page = Encoding.GetEncoding("ISO-8859-1").GetString(reader.GetPageContent(1));
            foreach (var text in new[] { "(Historique des mouvements)", " par admin)", "(Code-barres)", "(Utilisateur)", "(SORTIE)", "(ENTREE)", "(Vis)" })
                Assert.Contains(text, page);
            // Do is the PDF operator that draws an image XObject, here /img0, the logo named in
            // the test title.
            Assert.Contains("/img0 Do", page);
            File.Delete(pdf);
        }

        [Fact]
        public async Task UsersAreCreatedGivenANewPasswordAndDeactivatedFromTheUserScreen()
        {
            var messages = Ui.Run(async msgs =>
            {
                var form = Shown(new UserManagementForm());
                var grid = Ui.Get<DataGridView>(form, "dgvUsers");
                // The grid starts with the Admin account alone.
                await Ui.Until(() => grid.Rows.Count == 1);
                // admin already exists, so that save fails, while marie and luc are created; luc
                // is saved inactive.
                foreach (var name in new[] { "admin", "marie", "luc" })
                {
                    Ui.Fill(form, "txtUsername", name, "txtPassword", "m-pass");
                    Ui.Get<ComboBox>(form, "cboRole").SelectedItem = "Operator";
                    Ui.Get<CheckBox>(form, "chkActive").Checked = name != "luc";
                    Ui.Click(form, "btnSave");
                    // Messages and rows grow in step: 1 and 1 after admin, 2 and 2 after marie, 3
                    // and 3 after luc. The failed save adds a message but no row.
                    await Ui.Until(() => msgs.Count == grid.Rows.Count && grid.Rows.Count == (name == "admin" ? 1 : name == "marie" ? 2 : 3));
                }
                Assert.Equal("ok", (await ApiClient.LoginAsync("marie", "m-pass")).status);
                Assert.Equal(0, (await ApiClient.GetUsersAsync()).Single(u => u.username == "luc").active);

                // Row 1 is marie, so the new password goes to her.
                grid.CurrentCell = grid.Rows[1].Cells["username"];
                Ui.Fill(form, "txtPassword", "new-pass");
                Ui.Click(form, "btnResetPassword");
                await Ui.Until(() => msgs.Count == 4);
                // After the reset the old password fails, and the new one logs in with the
                // Operator role kept.
                Assert.NotEqual("ok", (await ApiClient.LoginAsync("marie", "m-pass")).status);
                Assert.Equal("Operator", (await ApiClient.LoginAsync("marie", "new-pass")).role);

                // Unticking Active and saving deactivates marie, so even her new password is
                // refused at the end.
                Ui.Get<CheckBox>(form, "chkActive").Checked = false;
                Ui.Click(form, "btnSave");
                await Ui.Until(() => msgs.Count == 5);
            });

            Assert.Equal(new[] { "Erreur lors de la création : Cet identifiant existe déjà.", "Utilisateur créé.", "Utilisateur créé.",
                "Mot de passe mis à jour.", "Utilisateur mis à jour." }, messages);
            Assert.NotEqual("ok", (await ApiClient.LoginAsync("marie", "new-pass")).status);
        }

        [Fact]
        public async Task ConfigSavesTheThresholdThatTheNextLowStockCheckUsesAndCancelKeepsIt()
        {
            // Vis at 7 is above the default threshold of 5 but within 8, so a box appears only if
            // 8 was saved.
            await ApiClient.CreateProductAsync("111", "Vis", 7, 1);
            try
            {
                var messages = Ui.Run(async msgs =>
                {
                    var config = Shown(new ConfigForm());
                    // The form opens showing the current threshold, 5.
                    Assert.Equal(5, Ui.Get<NumericUpDown>(config, "numThreshold").Value);
                    Ui.Get<NumericUpDown>(config, "numThreshold").Value = 8;
                    Ui.Click(config, "btnSave");
                    config = Shown(new ConfigForm());
                    Ui.Get<NumericUpDown>(config, "numThreshold").Value = 2;
                    // Cancel drops the value 2, so the saved 8 stays.
                    Ui.Click(config, "btnCancel");

                    Shown(new MainForm());
                    await Ui.Until(() => msgs.Count == 1);
                });

                Assert.Equal(8, AppConfig.LowStockThreshold);
                Assert.StartsWith("Certains produits sont en stock faible (≤ 8)", messages.Single());
            }
            finally
            {
                // LowStockThreshold is read and set through the type itself, so it is set back to
                // 5 for the tests that follow.
                AppConfig.LowStockThreshold = 5;
            }
        }
    }
}
