/*
 * Shows the products returned by ApiClient.GetProductsAsync in a read-only grid with French column
 * titles. It loads them when the window opens and again on each Rafraîchir click, and nothing here
 * can be edited.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    public class StockListForm : Form
    {
        private DataGridView dgvStocks;
        private Button btnRefresh;

        public StockListForm()
        {
            InitUI();
            // Chargé une fois la fenêtre créée : une liste liée avant, Mono la relie à la création
            // de la grille et les colonnes perdent leurs titres.
            Load += (s, e) => LoadStocks();
        }

        private void InitUI()
        {
            Text = "Stocks";
            Size = new Size(700, 500);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = UITheme.Background;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            // ReadOnly blocks cell edits, and AllowUserToAddRows false removes the blank row a
            // bound grid would otherwise offer at the bottom.
            dgvStocks = new DataGridView
            {
                Location = new Point(10, 10),
                Size = new Size(660, 400),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            Controls.Add(dgvStocks);

            btnRefresh = new Button
            {
                Text = "Rafraîchir",
                Location = new Point(10, 420),
                Size = new Size(120, 30)
            };
            UITheme.StyleSecondaryButton(btnRefresh);
            // Rafraîchir runs the same loader as the Load event, so each click fetches the full
            // list again.
            btnRefresh.Click += (s, e) => LoadStocks();
            Controls.Add(btnRefresh);
        }

        private async void LoadStocks()
        {
            // Setting DataSource to null before the new list removes the columns generated for the
            // old one. The new columns carry property names as titles, which is why the renames
            // follow every load.
            dgvStocks.DataSource = null;
            dgvStocks.DataSource = await ApiClient.GetProductsAsync();

            if (dgvStocks.Columns["id"] != null) dgvStocks.Columns["id"].HeaderText = "ID";
            if (dgvStocks.Columns["barcode"] != null) dgvStocks.Columns["barcode"].HeaderText = "Code-barres";
            if (dgvStocks.Columns["name"] != null) dgvStocks.Columns["name"].HeaderText = "Produit";
            if (dgvStocks.Columns["stock_quantity"] != null) dgvStocks.Columns["stock_quantity"].HeaderText = "Stock";
            if (dgvStocks.Columns["active"] != null) dgvStocks.Columns["active"].HeaderText = "Actif";
        }
    }
}
