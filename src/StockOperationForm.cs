/*
 * Common part of EntryForm and ExitForm: a barcode, a quantity and Valider (or Enter). An empty
 * barcode, or a quantity that is not a whole number above zero, gives a message and the form stays.
 * Otherwise the product with that barcode is looked up in ApiClient.GetProductsAsync (null when
 * none) and handed to ProcessAsync with the quantity.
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
    public abstract class StockOperationForm : Form
    {
        private TextBox txtBarcode;
        private TextBox txtQuantity;
        private Button btnValidate;

        protected StockOperationForm(string title)
        {
            InitUI(title);
        }

        private void InitUI(string title)
        {
            Text = title;
            Size = new Size(400, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = UITheme.Background;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            var lblBarcode = new Label
            {
                Text = "Code-barres :",
                Location = new Point(20, 25),
                Size = new Size(110, 25)
            };
            Controls.Add(lblBarcode);

            txtBarcode = new TextBox
            {
                Location = new Point(140, 25),
                Size = new Size(220, 25)
            };
            Controls.Add(txtBarcode);

            var lblQuantity = new Label
            {
                Text = "Quantité :",
                Location = new Point(20, 65),
                Size = new Size(110, 25)
            };
            Controls.Add(lblQuantity);

            txtQuantity = new TextBox
            {
                Location = new Point(140, 65),
                Size = new Size(80, 25),
                Text = "1"
            };
            Controls.Add(txtQuantity);

            btnValidate = new Button
            {
                Text = "Valider",
                Location = new Point(140, 110),
                Size = new Size(120, 32)
            };
            UITheme.StylePrimaryButton(btnValidate);
            btnValidate.Click += BtnValidate_Click;
            // Entrée valide, comme un clic (un lecteur de code-barres termine par Entrée)
            AcceptButton = btnValidate;
            Controls.Add(btnValidate);
        }

        private async void BtnValidate_Click(object sender, EventArgs e)
        {
            string barcode = txtBarcode.Text.Trim();
            if (string.IsNullOrEmpty(barcode))
            {
                MessageBox.Show("Merci de saisir un code-barres.");
                return;
            }

            if (!int.TryParse(txtQuantity.Text.Trim(), out int quantity) || quantity <= 0)
            {
                MessageBox.Show("Quantité invalide (mettre un nombre entier > 0).");
                return;
            }

            var products = await ApiClient.GetProductsAsync();
            var product = products.FirstOrDefault(p => p.barcode == barcode);
            await ProcessAsync(product, barcode, quantity);
        }

        protected abstract Task ProcessAsync(ProductDto product, string barcode, int quantity);
    }
}
