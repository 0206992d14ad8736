/*
 * Modal dialog that shows a barcode and asks for a product name and an initial stock. OK, or
 * Enter, checks both fields. Only when both are valid does it store them in ProductName and
 * InitialStock and close with DialogResult.OK. A caller should read those properties only after
 * that result; otherwise they keep their defaults, null and 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StockApp
{
    public class NewProductForm : Form
    {
        private TextBox txtName;
        private TextBox txtInitialStock;
        private Button btnOk, btnCancel;

        public string ProductName { get; private set; }
        public int InitialStock { get; private set; }

        public NewProductForm(string barcode)
        {
            InitUI(barcode);
        }

        private void InitUI(string barcode)
        {
            Text = "Nouveau produit";
            Size = new Size(400, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            var lblCode = new Label()
            {
                Text = "Code-barres : " + barcode,
                Location = new Point(20, 20),
                Size = new Size(350, 25)
            };
            Controls.Add(lblCode);

            var lblName = new Label()
            {
                Text = "Nom du produit :",
                Location = new Point(20, 60),
                Size = new Size(120, 25)
            };
            Controls.Add(lblName);

            txtName = new TextBox()
            {
                Location = new Point(150, 60),
                Size = new Size(200, 25)
            };
            Controls.Add(txtName);

            var lblStock = new Label()
            {
                Text = "Stock initial :",
                Location = new Point(20, 95),
                Size = new Size(120, 25)
            };
            Controls.Add(lblStock);

            txtInitialStock = new TextBox()
            {
                Location = new Point(150, 95),
                Size = new Size(80, 25),
                Text = "0"
            };
            Controls.Add(txtInitialStock);

            btnOk = new Button()
            {
                Text = "OK",
                Location = new Point(80, 140),
                Size = new Size(100, 30)
            };
            btnOk.Click += BtnOk_Click;
            // AcceptButton makes Enter run BtnOk_Click, so Enter goes through the same validation
            // as a click.
            AcceptButton = btnOk;
            Controls.Add(btnOk);

            btnCancel = new Button()
            {
                Text = "Annuler",
                Location = new Point(200, 140),
                Size = new Size(100, 30)
            };
            // Cancel sets the result explicitly and leaves ProductName and InitialStock unset.
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(btnCancel);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Trimming makes a name of only spaces count as empty and strips surrounding spaces
            // from the stored name.
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Merci de saisir un nom de produit.");
                return;
            }

            // For example, "12" is accepted; "-3" parses but fails the non-negative test; "abc",
            // "1.5" and values beyond int range fail TryParse. The form stays open in each failing
            // case.
            if (!int.TryParse(txtInitialStock.Text.Trim(), out int stock) || stock < 0)
            {
                MessageBox.Show("Stock initial invalide (mettre un nombre >= 0).");
                return;
            }

            ProductName = name;
            InitialStock = stock;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
