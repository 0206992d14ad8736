/*
 * Builds the main menu window: a menu bar with help, configuration and logout, and a panel of
 * buttons that each open a modal form. Each button is enabled from a Security flag read while the
 * controls are built, and each click handler checks the same flag again at click time. Once the
 * window is first shown, it fetches products and warns about active ones at or below the
 * configured threshold. After an exit dialog returns OK it checks again, but reports only products
 * whose ids are not yet in Session.LowStockAlreadyAlerted, a set that both checks fill.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    public class MainForm : Form
    {
        private Button btnEntry, btnExit, btnStocks, btnStats,btnProducts,btnUsers,btnHistory;
        private ToolStripMenuItem _configMenuItem;

        public MainForm()
        {
            InitializeComponent();
            // Shown fires the first time the window is displayed, so the warning box appears over
            // the visible menu and the constructor itself stays synchronous.
            this.Shown += async (s, e) =>
            {
                await ShowLowStockAlertAsync();
            };

        }
        /// <summary>
        /// Permissions are copied onto the controls once, here; a later change to the Security
        /// flags does not re-enable or hide anything until a new MainForm is built.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Nexus Stock - " + Session.CurrentUser?.Username;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(800, 450);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = UITheme.Background;

            //  iCONE
            if (System.IO.File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new System.Drawing.Icon("Assets/Ico-petit.ico");
            }
          

            // --- MENU ---
            MenuStrip menu = new MenuStrip();
         
            ToolStripMenuItem helpMenu = new ToolStripMenuItem("Aide");

            ToolStripMenuItem aboutItem =
                new ToolStripMenuItem("À propos de Nexus Stock");

            aboutItem.Click += (s, e) =>
            {
                using (var about = new AboutForm())
                    about.ShowDialog(this);
            };

            helpMenu.DropDownItems.Add(aboutItem);

            menu.Items.Add(helpMenu);

            _configMenuItem =
                new ToolStripMenuItem("Configuration");

            _configMenuItem.Click +=
                ConfigMenuItem_Click;

            menu.Items.Add(_configMenuItem);

            ToolStripMenuItem logoutItem =
                new ToolStripMenuItem("Déconnexion");

            logoutItem.Click +=
                LogoutItem_Click;

            menu.Items.Add(logoutItem);

            _configMenuItem.Enabled =
                Security.CanConfig;

            _configMenuItem.Visible =
                Security.CanConfig;
            MainMenuStrip = menu;
            Controls.Add(menu);
            // --- LOGO ---
            PictureBox logo = new PictureBox
            {
                Image = System.IO.File.Exists("Assets/Logo.png") ? Image.FromFile("Assets/Logo.png") : null,
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(20, 40),
                Size = new Size(260, 90)
            };
            Controls.Add(logo);

            // --- PANEL ---
            Panel panel = new Panel
            {
                Location = new Point(320, 40),
                Size = new Size(440, 320),
                BackColor = Color.White
              
            };
            Controls.Add(panel);

            // --- ENTRÉE ---
            btnEntry = new Button()
            {
                Text = "ENTRÉE",
                Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold),
                Size = new Size(180, 60),
                Location = new Point(30, 30)
            };
            UITheme.StylePrimaryButton(btnEntry);
            btnEntry.Click += BtnEntry_Click;

            // --- SORTIE ---
            btnExit = new Button()
            {
                Text = "SORTIE",
                Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold),
                Size = new Size(180, 60),
                Location = new Point(230, 30)
            };
            UITheme.StylePrimaryButton(btnExit);
            btnExit.Click += BtnExit_Click;

            // --- VOIR STOCKS ---
            btnStocks = new Button()
            {
                Text = "VOIR LES STOCKS",
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold),
                Size = new Size(180, 50),
                Location = new Point(30, 120)
            };
            UITheme.StyleSecondaryButton(btnStocks);
            btnStocks.Click += BtnStocks_Click;

            // --- STATISTIQUES ---
            btnStats = new Button()
            {
                Text = "STATISTIQUES",
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold),
                Size = new Size(180, 50),
                Location = new Point(230, 120)
            };
            UITheme.StyleSecondaryButton(btnStats);
            btnStats.Click += BtnStats_Click;
            //Bouton Produits
            // --- PRODUITS ---
            btnProducts = new Button()
            {
                Text = "PRODUITS",
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold),
                Size = new Size(380, 40),
                Location = new Point(30, 190)
            };
            UITheme.StyleSecondaryButton(btnProducts);
            btnProducts.Click += BtnProducts_Click;
            //Bouton Historique des mouvements
            // --- HISTORIQUE ---
            btnHistory = new Button()
            {
                Text = "HISTORIQUE",
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold),
                Size = new Size(180, 50),
                Location = new Point(30, 240)
            };
            UITheme.StyleSecondaryButton(btnHistory);
            btnHistory.Click += BtnHistory_Click;
            //Bouton Utilisateur
            // --- UTILISATEURS ---
            btnUsers = new Button()
            {
                Text = "UTILISATEURS",
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold),
                Size = new Size(180, 50),
                Location = new Point(230, 240)
            };
            UITheme.StyleSecondaryButton(btnUsers);
            btnUsers.Click += BtnUsers_Click;

            // Ajout des boutons au panel
            panel.Controls.Add(btnEntry);
            panel.Controls.Add(btnExit);
            panel.Controls.Add(btnStocks);
            panel.Controls.Add(btnStats);
            panel.Controls.Add(btnProducts);
            panel.Controls.Add(btnHistory);
            panel.Controls.Add(btnUsers);
            //Rôles/permissions
            btnEntry.Enabled = Security.CanStockInOut;
            btnExit.Enabled = Security.CanStockInOut;
            btnStocks.Enabled = Security.CanViewProducts;
            btnHistory.Enabled = Security.CanViewHistory;
            btnStats.Enabled = Security.CanViewStats;
            btnProducts.Enabled = Security.CanViewProducts;
            btnUsers.Enabled = Security.CanManageUsers;

            btnUsers.Visible =
                Security.CanManageUsers;
        }
        /// <summary>
        /// Lists active products with quantity at or below the threshold, lowest first; for
        /// example, with a threshold of 5 and quantities 2, 5 and 7, it lists 2 then 5 and skips 7.
        /// </summary>
        private async Task ShowLowStockAlertAsync()
        {
            try
            {
                int threshold = AppConfig.LowStockThreshold;
                var products = await ApiClient.GetProductsAsync();

                var low = products
                    .Where(p => p.active == 1)
                    .Where(p => p.stock_quantity <= threshold)
                    .OrderBy(p => p.stock_quantity)
                    .ToList();

                // Returns before touching the session set, so nothing is recorded when no product
                // is low.
                if (low.Count == 0) return;

                // Every low product is recorded, including those past the twentieth that are not
                // printed, so the post-operation check stays silent about all of them.
                foreach (var p in low)
                    Session.LowStockAlreadyAlerted.Add(p.id);

                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"Certains produits sont en stock faible (≤ {threshold}) :");
                sb.AppendLine();

                foreach (var p in low.Take(20))
                    sb.AppendLine($"- {p.name} ({p.stock_quantity})");

                // For example, 23 low products print 20 lines followed by "... et 3 autres."
                if (low.Count > 20)
                    sb.AppendLine($"\n... et {low.Count - 20} autres.");

                MessageBox.Show(sb.ToString(),
                    "Alerte stock faible",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch
            {
                // alerte non bloquante
            }
        }
        /// <summary>
        /// Uses the startup filter plus an exclusion of ids already in the session set, so a
        /// product is reported at most once while its id remains in the set.
        /// </summary>
        private async Task CheckLowStockAfterOperationAsync()
        {
            try
            {
                int threshold = AppConfig.LowStockThreshold;
                var products = await ApiClient.GetProductsAsync();

                var low = products
                    .Where(p => p.active == 1)
                    .Where(p => p.stock_quantity <= threshold)
                    .Where(p => !Session.LowStockAlreadyAlerted.Contains(p.id))
                    .OrderBy(p => p.stock_quantity)
                    .ToList();

                if (low.Count == 0) return;

                // Ids are recorded before the message is shown, so a later exit that leaves the
                // same product low does not repeat the warning.
                foreach (var p in low)
                    Session.LowStockAlreadyAlerted.Add(p.id);

                var lines = low.Take(20)
                    .Select(p => $"- {p.name} ({p.stock_quantity})");

                string msg =
                    $"Stock faible (≤ {threshold}) :\n\n" +
                    string.Join("\n", lines);

                if (low.Count > 20)
                    msg += $"\n\n... et {low.Count - 20} autres.";

                MessageBox.Show(msg,
                    "Alerte stock faible",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch
            {
                // alerte non bloquante
            }
        }

        private void LogoutItem_Click(
            object sender,
            EventArgs e)
        {
            DialogResult result =
                MessageBox.Show(
                    "Voulez-vous vraiment vous déconnecter ?",
                    "Déconnexion",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

            // Any answer other than Yes, including closing the box, leaves the session untouched.
            if (result != DialogResult.Yes)
                return;

            // Close alone looks the same as closing the window normally; this session flag is what
            // marks the close as a logout.
            Session.LogoutRequested = true;
            Close();
        }
        private void ConfigMenuItem_Click(
            object sender,
            EventArgs e)
        {
            // Re-checked even though the item is hidden without the permission, because the flag
            // is read at click time rather than when the menu was built.
            if (!Security.CanConfig)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            using (var frm = new ConfigForm())
            {
                frm.StartPosition =
                    FormStartPosition.CenterParent;

                frm.ShowDialog(this);
            }
        }
        private void BtnProducts_Click(object sender, EventArgs e)
        {
            if (!Security.CanViewProducts)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            // The constructor argument is true when the user has CanViewProducts but not
            // CanManageProducts.
            using (var frm = new ProductManagementForm(!Security.CanManageProducts))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }

        private void BtnEntry_Click(object sender, EventArgs e)
        {
            if (!Security.CanStockInOut)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            using (var f = new EntryForm())
            { 
                f.StartPosition = FormStartPosition.CenterParent;
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// async void is needed to await inside an event handler; the await runs only after the
        /// exit dialog has closed.
        /// </summary>
        private async void BtnExit_Click(object sender, EventArgs e)
        {
            if (!Security.CanStockInOut)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            using (var f = new ExitForm())
            {
                f.StartPosition = FormStartPosition.CenterParent;
                var dr = f.ShowDialog(this);

                // Only an exit that returns OK triggers the re-check; a cancelled dialog skips it,
                // and BtnEntry_Click never runs it.
                if (dr == DialogResult.OK)
                {
                    await CheckLowStockAfterOperationAsync();
                }
            }
        }
        //Nouveau formulaire Historique des mouvements
        private void BtnHistory_Click(object sender, EventArgs e)
        {
            if (!Security.CanViewHistory)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            using (var f = new MovementHistoryForm())
            {
                f.StartPosition = FormStartPosition.CenterParent;
                f.ShowDialog(this);
            }
        }


        private void BtnUsers_Click(object sender, EventArgs e)
        {
            if (!Security.CanManageUsers)
            {
                MessageBox.Show("Seul un utilisateur avec le rôle 'Admin' peut gérer les utilisateurs.");
                return;
            }

            using (var f = new UserManagementForm())
            {
                f.StartPosition = FormStartPosition.CenterParent;
                f.ShowDialog(this);
            }
        }

        private void BtnStocks_Click(object sender, EventArgs e)
        {
            if (!Security.CanViewProducts)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            using (var f = new StockListForm())
            {
                f.StartPosition = FormStartPosition.CenterParent;
                f.ShowDialog(this);
            }
        }

        private void BtnStats_Click(object sender, EventArgs e)
        {
            if (!Security.CanViewStats)
            {
                MessageBox.Show("Accès interdit.");
                return;
            }

            using (var f = new StatsForm(Session.CurrentUser))
            {
                f.StartPosition = FormStartPosition.CenterParent;
                f.ShowDialog(this);
            }
        }
    }
}
