/*
 * Lists every product, active or not. Selecting a row fills the fields; Enregistrer sends them
 * with ApiClient.UpdateProductAsync and Activer/Désactiver flips the product's state with
 * ApiClient.SetProductActiveAsync, each followed by a message and a reload. Built with readOnly
 * true, the grid still shows but the editing controls stay disabled.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    /// <summary>
    /// Everything the buttons do goes through _selectedProduct, which the grid's selection sets;
    /// the text fields only supply the new values for Enregistrer.
    /// </summary>
    public class ProductManagementForm : Form
    {
        private DataGridView dgvProducts;
        private TextBox txtBarcode;
        private TextBox txtName;
        private TextBox txtStock;
        private CheckBox chkActive;
        private Button btnSave;
        private Button btnToggleActive;
        private Button btnRefresh;

        /// <summary>
        /// Fixed at construction. It only sets the title and the Enabled state of the editing
        /// controls, never what the grid loads.
        /// </summary>
        private readonly bool _readOnly;
        /// <summary>
        /// The ProductDto bound to the grid's current row, or null when there is none. The id sent
        /// by both buttons comes from here, never from the fields.
        /// </summary>
        private ProductDto _selectedProduct;

        public ProductManagementForm(bool readOnly)
        {
            _readOnly = readOnly;
            InitUI();
            // Chargé une fois la fenêtre créée : une liste liée avant, Mono la relie à la création
            // de la grille et les colonnes perdent leurs titres.
            Load += (s, e) => LoadProducts();
        }

        private void InitUI()
        {
            Text = _readOnly ? "Produits (consultation)" : "Gestion des produits";
            Size = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = UITheme.Background;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            // The grid stays ReadOnly in both modes, since edits go through the fields on the
            // right. FullRowSelect without MultiSelect leaves a single current row for
            // SelectionChanged to follow.
            dgvProducts = new DataGridView
            {
                Location = new Point(10, 10),
                Size = new Size(460, 400),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            dgvProducts.SelectionChanged += DgvProducts_SelectionChanged;
            Controls.Add(dgvProducts);

            var lblBarcode = new Label { Text = "Code-barres :", Location = new Point(490, 30), Size = new Size(100, 25) };
            Controls.Add(lblBarcode);
            txtBarcode = new TextBox { Location = new Point(590, 30), Size = new Size(180, 25) };
            Controls.Add(txtBarcode);

            var lblName = new Label { Text = "Nom :", Location = new Point(490, 70), Size = new Size(100, 25) };
            Controls.Add(lblName);
            txtName = new TextBox { Location = new Point(590, 70), Size = new Size(180, 25) };
            Controls.Add(txtName);

            var lblStock = new Label { Text = "Stock :", Location = new Point(490, 110), Size = new Size(100, 25) };
            Controls.Add(lblStock);
            txtStock = new TextBox { Location = new Point(590, 110), Size = new Size(80, 25) };
            Controls.Add(txtStock);

            chkActive = new CheckBox { Text = "Actif", Location = new Point(590, 150), Size = new Size(100, 25) };
            Controls.Add(chkActive);

            btnSave = new Button { Text = "Enregistrer", Location = new Point(490, 200), Size = new Size(130, 30) };
            UITheme.StylePrimaryButton(btnSave);
            btnSave.Click += BtnSave_Click;
            Controls.Add(btnSave);

            btnToggleActive = new Button { Text = "Activer/Désactiver", Location = new Point(640, 200), Size = new Size(130, 30) };
            UITheme.StyleSecondaryButton(btnToggleActive);
            btnToggleActive.Click += BtnToggleActive_Click;
            Controls.Add(btnToggleActive);

            btnRefresh = new Button { Text = "Rafraîchir", Location = new Point(10, 420), Size = new Size(120, 30) };
            UITheme.StyleSecondaryButton(btnRefresh);
            btnRefresh.Click += (s, e) => LoadProducts();
            Controls.Add(btnRefresh);

            // Only these six controls are disabled in read-only mode, so the grid and Rafraîchir
            // keep working for browsing.
            foreach (Control c in new Control[] { txtBarcode, txtName, txtStock, chkActive, btnSave, btnToggleActive })
                c.Enabled = !_readOnly;
        }

        private async void LoadProducts()
        {
            // Resetting to null before binding drops the previous list and its generated columns.
            // The new columns come with the property names as titles, so the renames below are
            // needed after every load.
            dgvProducts.DataSource = null;
            dgvProducts.DataSource = await ApiClient.GetProductsAsync();

            // A column lookup gives null when the bound list produced no column of that name, for
            // instance when nothing was bound, and that rename is then skipped.
            if (dgvProducts.Columns["id"] != null) dgvProducts.Columns["id"].HeaderText = "ID";
            if (dgvProducts.Columns["barcode"] != null) dgvProducts.Columns["barcode"].HeaderText = "Code-barres";
            if (dgvProducts.Columns["name"] != null) dgvProducts.Columns["name"].HeaderText = "Produit";
            if (dgvProducts.Columns["stock_quantity"] != null) dgvProducts.Columns["stock_quantity"].HeaderText = "Stock";
            if (dgvProducts.Columns["active"] != null) dgvProducts.Columns["active"].HeaderText = "Actif";
        }

        private void DgvProducts_SelectionChanged(object sender, EventArgs e)
        {
            // With no current row, or a row whose item is not a ProductDto, _selectedProduct
            // becomes null and the fields keep their old text. Both buttons then answer
            // "Sélectionnez un produit." whatever the fields show.
            _selectedProduct = dgvProducts.CurrentRow?.DataBoundItem as ProductDto;
            if (_selectedProduct == null) return;

            txtBarcode.Text = _selectedProduct.barcode;
            txtName.Text = _selectedProduct.name;
            txtStock.Text = _selectedProduct.stock_quantity.ToString();
            // active is an integer flag where 1 means active; any other value leaves the box
            // unchecked.
            chkActive.Checked = _selectedProduct.active == 1;
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (_selectedProduct == null)
            {
                MessageBox.Show("Sélectionnez un produit.");
                return;
            }

            // The new values come from the fields, so whatever was typed after the selection is
            // what gets sent with the selected id.
            string barcode = txtBarcode.Text.Trim();
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(barcode) || string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Code-barres et nom sont obligatoires.");
                return;
            }

            // Stock must be a whole number of at least 0: "12" passes, while "-1", "1.5" or an
            // empty field give the message.
            if (!int.TryParse(txtStock.Text.Trim(), out int stock) || stock < 0)
            {
                MessageBox.Show("Stock invalide (mettre un nombre >= 0).");
                return;
            }

            // chkActive goes out with the other fields, so Enregistrer can also change the active
            // state. The awaited call finishes before the reload starts.
            bool ok = await ApiClient.UpdateProductAsync(_selectedProduct.id, barcode, name, stock,
                chkActive.Checked, Session.CurrentUser.Id);
            MessageBox.Show(ok ? "Produit mis à jour." : "Erreur lors de la mise à jour du produit.");
            // The reload runs whether or not the update worked, so the grid is fetched from the
            // server again either way.
            LoadProducts();
        }

        private async void BtnToggleActive_Click(object sender, EventArgs e)
        {
            if (_selectedProduct == null)
            {
                MessageBox.Show("Sélectionnez un produit.");
                return;
            }

            // The requested state is the opposite of the one last loaded, not of the checkbox.
            // Active 0 sends true and shows "Produit activé."; active 1 sends false and shows
            // "Produit désactivé.".
            bool active = _selectedProduct.active != 1;
            bool ok = await ApiClient.SetProductActiveAsync(_selectedProduct.id, active, Session.CurrentUser.Id);
            MessageBox.Show(ok
                ? (active ? "Produit activé." : "Produit désactivé.")
                : "Erreur lors du changement d'état du produit.");
            LoadProducts();
        }
    }
}
