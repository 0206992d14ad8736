/*
 * Edits the low-stock threshold. The field starts from AppConfig.LowStockThreshold, and
 * Enregistrer writes it back, which persists it at once, then closes with OK. Annuler, Escape or
 * the window's close box leave the setting as it was, and the dialog returns Cancel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace StockApp
{
    public class ConfigForm : Form
    {
        /// <summary>
        /// The initializer of numThreshold sets Minimum and Maximum before Value, because object
        /// initializers assign in order. With Value first, a saved threshold above the control's
        /// default maximum of 100 would be rejected.
        /// </summary>
        private NumericUpDown numThreshold;
        private Button btnSave, btnCancel;

        public ConfigForm()
        {
            InitUI();
        }

        private void InitUI()
        {
            Text = "Configuration";
            Size = new Size(380, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = UITheme.Background;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            var lblThreshold = new Label
            {
                Text = "Seuil de stock faible :",
                Location = new Point(20, 30),
                Size = new Size(160, 25)
            };
            Controls.Add(lblThreshold);

            // Un nombre entier >= 0 : le contrôle refuse tout autre valeur.
            numThreshold = new NumericUpDown
            {
                Location = new Point(190, 30),
                Size = new Size(100, 25),
                Minimum = 0,
                Maximum = 1000000,
                Value = AppConfig.LowStockThreshold
            };
            Controls.Add(numThreshold);

            btnSave = new Button
            {
                Text = "Enregistrer",
                Location = new Point(60, 85),
                Size = new Size(110, 30)
            };
            UITheme.StylePrimaryButton(btnSave);
            btnSave.Click += BtnSave_Click;
            // Unlike btnCancel, btnSave has no DialogResult of its own, so Enter or a click runs
            // BtnSave_Click, which saves before setting OK.
            AcceptButton = btnSave;
            Controls.Add(btnSave);

            btnCancel = new Button
            {
                Text = "Annuler",
                Location = new Point(190, 85),
                Size = new Size(110, 30),
                DialogResult = DialogResult.Cancel
            };
            UITheme.StyleSecondaryButton(btnCancel);
            CancelButton = btnCancel;
            Controls.Add(btnCancel);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // The cast truncates any fraction of the decimal Value toward zero, and the allowed
            // range always fits an int.
            AppConfig.LowStockThreshold = (int)numThreshold.Value;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
