/*
 * Lets the user pick a date range, by default the last 30 days up to today. On Afficher it fetches
 * per-product totals through ApiClient.GetStatsAsync and binds them to a read-only grid with
 * French titles. The user passed to the constructor only appears in the window title; the request
 * does not include it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    /// <summary>
    /// Entries and exits of each product between two dates, both days included, as totalled by
    /// ApiClient.GetStatsAsync.
    /// </summary>
    public class StatsForm : Form
    {
        private DateTimePicker dtpFrom;
        private DateTimePicker dtpTo;
        private Button btnShow;
        private DataGridView dgvStats;

        /// <summary>
        /// user may be null: the ?. then yields null, which string concatenation turns into an
        /// empty name, giving the title "Statistiques - ".
        /// </summary>
        public StatsForm(Models.User user)
        {
            InitUI(user);
        }

        private void InitUI(Models.User user)
        {
            Text = "Statistiques - " + user?.Username;
            Size = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = UITheme.Background;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            var lblFrom = new Label { Text = "Du :", Location = new Point(10, 15), Size = new Size(40, 25) };
            Controls.Add(lblFrom);

            // Today minus 30 days, so with dtpTo left at today the default range covers 31
            // calendar days, counting both ends.
            dtpFrom = new DateTimePicker
            {
                Location = new Point(50, 12),
                Size = new Size(200, 25),
                Format = DateTimePickerFormat.Short,
                Value = DateTime.Today.AddDays(-30)
            };
            Controls.Add(dtpFrom);

            var lblTo = new Label { Text = "Au :", Location = new Point(270, 15), Size = new Size(40, 25) };
            Controls.Add(lblTo);

            dtpTo = new DateTimePicker
            {
                Location = new Point(310, 12),
                Size = new Size(200, 25),
                Format = DateTimePickerFormat.Short,
                Value = DateTime.Today
            };
            Controls.Add(dtpTo);

            btnShow = new Button
            {
                Text = "Afficher",
                Location = new Point(530, 10),
                Size = new Size(120, 30)
            };
            UITheme.StylePrimaryButton(btnShow);
            btnShow.Click += BtnShow_Click;
            Controls.Add(btnShow);

            // Nothing is bound here; the grid stays empty until the first valid click on Afficher.
            dgvStats = new DataGridView
            {
                Location = new Point(10, 50),
                Size = new Size(760, 390),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            Controls.Add(dgvStats);
        }

        private async void BtnShow_Click(object sender, EventArgs e)
        {
            // The .Date parts drop any time of day the pickers hold, so both the check and the
            // request work on whole days. The same date on both sides passes and asks for a single
            // day.
            if (dtpFrom.Value.Date > dtpTo.Value.Date)
            {
                MessageBox.Show("La date de début doit précéder la date de fin.");
                return;
            }

            // Clearing DataSource first unbinds the previous result before the new totals are
            // bound.
            dgvStats.DataSource = null;
            dgvStats.DataSource = await ApiClient.GetStatsAsync(dtpFrom.Value.Date, dtpTo.Value.Date);

            // id stays in the bound rows but is hidden. Each column is handled only when the bound
            // list produced it, so a result with no columns is left untouched.
            if (dgvStats.Columns["id"] != null) dgvStats.Columns["id"].Visible = false;
            if (dgvStats.Columns["name"] != null) dgvStats.Columns["name"].HeaderText = "Produit";
            if (dgvStats.Columns["barcode"] != null) dgvStats.Columns["barcode"].HeaderText = "Code-barres";
            if (dgvStats.Columns["stock_quantity"] != null) dgvStats.Columns["stock_quantity"].HeaderText = "Stock";
            if (dgvStats.Columns["total_in"] != null) dgvStats.Columns["total_in"].HeaderText = "Entrées";
            if (dgvStats.Columns["total_out"] != null) dgvStats.Columns["total_out"].HeaderText = "Sorties";
        }
    }
}
