/*
 * A modal dialog for entering one user's identifier, role and active flag, plus an initial
 * password when creating. The two constructors set the mode before building the controls; the
 * editing one then copies an existing user's values into them and disables the password boxes. On
 * OK the input is validated and copied into properties that only this form can set, and the dialog
 * closes with DialogResult.OK. The caller reads those properties afterwards and does any saving
 * itself, since nothing here calls the API.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace StockApp
{
    public class UserEditForm : Form
    {
        private TextBox txtUsername;
        private TextBox txtPassword;
        private TextBox txtPasswordConfirm;
        private CheckBox chkActive;
        private ComboBox cboRole;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Fixed by the constructor, then read by InitUI for the window title and by BtnOk_Click to
        /// decide whether a password is required.
        /// </summary>
        private readonly bool _isEdit;
        private readonly Models.User _originalUser;

        public string Username { get; private set; }
        public bool IsActive { get; private set; }
        public string Role { get; private set; }
        /// <summary>
        /// Set only in creation mode, after both password boxes match; it stays null when editing.
        /// </summary>
        public string InitialPassword { get; private set; }

        // Création
        public UserEditForm()
        {
            _isEdit = false;
            InitUI();
        }

        // Édition
        public UserEditForm(Models.User user)
        {
            // Set before InitUI so the title reads as editing; the field values below can only be
            // assigned after InitUI has created the controls.
            _isEdit = true;
            _originalUser = user;
            InitUI();

            txtUsername.Text = user.Username;
            chkActive.Checked = user.IsActive;
            // A null role falls back to "User", the second of the two choices InitUI offers.
            cboRole.SelectedItem = user.Role ?? "User";

            // Mot de passe géré ailleurs (bouton "Réinitialiser MDP")
            txtPassword.Enabled = false;
            txtPasswordConfirm.Enabled = false;
        }

        private void InitUI()
        {
            // 1) TITRE
            this.Text = _isEdit
                ? "Modifier l'utilisateur"
                : "Nouvel utilisateur";

            // 2) STYLE DE LA FENÊTRE
            this.Size = new Size(420, 260);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = UITheme.Background;

            // A relative path resolves against the process's current directory, so the icon is
            // skipped without error when it is not found there.
            if (File.Exists("Assets/Ico-petit.ico"))
            {
                this.Icon = new Icon("Assets/Ico-petit.ico");
            }

            int labelX = 20;
            int controlX = 130;
            // y advances row by row through 20, 60, 100 and 135, which places the buttons at 135 +
            // 45 = 180, inside the 260-pixel-high window.
            int y = 20;

            // --- Identifiant ---
            var lblUser = new Label
            {
                Text = "Identifiant :",
                Location = new Point(labelX, y),
                Size = new Size(100, 25)
            };
            Controls.Add(lblUser);

            txtUsername = new TextBox
            {
                Location = new Point(controlX, y),
                Size = new Size(240, 25)
            };
            Controls.Add(txtUsername);
            y += 40;

            // --- Rôle + Actif ---
            var lblRole = new Label
            {
                Text = "Rôle :",
                Location = new Point(labelX, y),
                Size = new Size(100, 25)
            };
            Controls.Add(lblRole);

            cboRole = new ComboBox
            {
                Location = new Point(controlX, y),
                Size = new Size(150, 25),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            cboRole.Items.Add("Admin");
            cboRole.Items.Add("User");
            // Index 1 preselects "User" as the default role for a new account.
            cboRole.SelectedIndex = 1;
            Controls.Add(cboRole);

            chkActive = new CheckBox
            {
                Text = "Actif",
                Location = new Point(controlX + 170, y),
                Size = new Size(80, 25),
                Checked = true
            };
            Controls.Add(chkActive);
            y += 40;

            // --- Mot de passe ---
            var lblPwd = new Label
            {
                Text = "Mot de passe :",
                Location = new Point(labelX, y),
                Size = new Size(100, 25)
            };
            Controls.Add(lblPwd);

            txtPassword = new TextBox
            {
                Location = new Point(controlX, y),
                Size = new Size(240, 25),
                UseSystemPasswordChar = true
            };
            Controls.Add(txtPassword);
            y += 35;

            var lblPwd2 = new Label
            {
                Text = "Confirmer :",
                Location = new Point(labelX, y),
                Size = new Size(100, 25)
            };
            Controls.Add(lblPwd2);

            txtPasswordConfirm = new TextBox
            {
                Location = new Point(controlX, y),
                Size = new Size(240, 25),
                UseSystemPasswordChar = true
            };
            Controls.Add(txtPasswordConfirm);

            // --- Boutons OK / Annuler ---
            btnOk = new Button
            {
                Text = "OK",
                Location = new Point(80, y + 45),
                Size = new Size(100, 30)
            };
            UITheme.StylePrimaryButton(btnOk);
            btnOk.Click += BtnOk_Click;
            // Pressing Enter in any field triggers OK and runs the same validation.
            AcceptButton = btnOk;
            Controls.Add(btnOk);

            btnCancel = new Button
            {
                Text = "Annuler",
                Location = new Point(220, y + 45),
                Size = new Size(100, 30)
            };
            UITheme.StyleSecondaryButton(btnCancel);
            btnCancel.Click += (s, e) =>
            {
                // Closing with Cancel leaves the output properties null or false, so the caller
                // should read them only after OK.
                DialogResult = DialogResult.Cancel;
                Close();
            };
            Controls.Add(btnCancel);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // The identifier is trimmed, but the password boxes are compared exactly as typed.
            string username = txtUsername.Text.Trim();
            string role = cboRole.SelectedItem?.ToString() ?? "User";
            bool active = chkActive.Checked;

            if (string.IsNullOrEmpty(username))
            {
                MessageBox.Show("Merci de saisir un identifiant.");
                return;
            }

            if (!_isEdit)
            {
                // Création : mot de passe obligatoire
                string pwd = txtPassword.Text;
                string pwd2 = txtPasswordConfirm.Text;

                if (string.IsNullOrEmpty(pwd))
                {
                    MessageBox.Show("Merci de saisir un mot de passe.");
                    return;
                }
                // A mismatch aborts before any property is set, so the dialog stays open with what
                // the user typed.
                if (pwd != pwd2)
                {
                    MessageBox.Show("Les mots de passe ne correspondent pas.");
                    return;
                }

                InitialPassword = pwd;
            }

            // The outputs are assigned only once every check has passed, just before the dialog
            // closes with OK.
            Username = username;
            Role = role;
            IsActive = active;

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
