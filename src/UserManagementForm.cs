/*
 * A window that lists users from the API in a grid and edits them through a side panel. Choosing a
 * row copies it into the panel and remembers it in _selectedUser. When that field is null, Save
 * creates a user and requires a password; otherwise it updates the selected user and leaves the
 * password untouched. Password changes go through a separate button that reuses the same text box.
 * After each successful create or update, the list is reloaded from the server, which also clears
 * the panel and the selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    public class UserManagementForm : Form
    {
        private DataGridView dgvUsers;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private ComboBox cboRole;
        private CheckBox chkActive;
        private Button btnNew;
        private Button btnSave;
        private Button btnResetPassword;
        private Button btnRefresh;

        /// <summary>
        /// Bound directly as the grid's DataSource, so each row maps to one of these objects; each
        /// reload replaces the whole list.
        /// </summary>
        private List<UserDto> _users = new List<UserDto>();
        /// <summary>
        /// Null means the panel is in creation mode; row selection sets it and ClearForm clears it.
        /// </summary>
        private UserDto _selectedUser;

        public UserManagementForm()
        {
            InitUI();
            // LoadUsers is async void, so the constructor returns before the list arrives and the
            // grid starts empty.
            LoadUsers();
        }

        #region UI

        private void InitUI()
        {
            // Fenêtre principale
            this.Text = "Gestion des utilisateurs";
            this.Size = new Size(800, 500);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                this.Icon = new Icon("Assets/Ico-petit.ico");
            }

            this.BackColor = UITheme.Background;

            // --- Grille utilisateurs ---
            dgvUsers = new DataGridView
            {
                Location = new Point(10, 10),
                Size = new Size(460, 430),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };

            dgvUsers.SelectionChanged += DgvUsers_SelectionChanged;
            Controls.Add(dgvUsers);

            // --- Formulaire à droite ---
            var lblUsername = new Label
            {
                Text = "Identifiant :",
                Location = new Point(490, 30),
                Size = new Size(100, 25)
            };
            Controls.Add(lblUsername);

            txtUsername = new TextBox
            {
                Location = new Point(590, 30),
                Size = new Size(180, 25)
            };
            Controls.Add(txtUsername);

            var lblPassword = new Label
            {
                Text = "Mot de passe :",
                Location = new Point(490, 70),
                Size = new Size(100, 25)
            };
            Controls.Add(lblPassword);

            txtPassword = new TextBox
            {
                Location = new Point(590, 70),
                Size = new Size(180, 25),
                UseSystemPasswordChar = true
            };
            Controls.Add(txtPassword);

            var lblRole = new Label
            {
                Text = "Rôle :",
                Location = new Point(490, 110),
                Size = new Size(100, 25)
            };
            Controls.Add(lblRole);

            cboRole = new ComboBox
            {
                Location = new Point(590, 110),
                Size = new Size(180, 25),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            cboRole.Items.Add("Admin");
            // Only these two roles can be picked here; a user whose role is neither shows no
            // selection and cannot be saved until a role is chosen.
            cboRole.Items.Add("Operator");
            Controls.Add(cboRole);

            chkActive = new CheckBox
            {
                Location = new Point(590, 150),
                Size = new Size(100, 25),
                Text = "Actif",
                Checked = true
            };
            Controls.Add(chkActive);

            btnNew = new Button
            {
                Location = new Point(490, 200),
                Size = new Size(120, 30),
                Text = "Nouveau"
            };
            UITheme.StyleSecondaryButton(btnNew);
            btnNew.Click += BtnNew_Click;
            Controls.Add(btnNew);

            btnSave = new Button
            {
                Location = new Point(650, 200),
                Size = new Size(120, 30),
                Text = "Enregistrer"
            };
            UITheme.StylePrimaryButton(btnSave);
            btnSave.Click += BtnSave_Click;
            Controls.Add(btnSave);

            btnResetPassword = new Button
            {
                Location = new Point(490, 250),
                Size = new Size(280, 30),
                Text = "Réinitialiser MDP"
            };
            UITheme.StyleSecondaryButton(btnResetPassword);
            btnResetPassword.Click += BtnResetPassword_Click;
            Controls.Add(btnResetPassword);

            btnRefresh = new Button
            {
                Location = new Point(10, 450),
                Size = new Size(120, 30),
                Text = "Rafraîchir"
            };
            UITheme.StyleSecondaryButton(btnRefresh);
            // A reload discards any unsaved edits in the panel, because LoadUsers ends with
            // ClearForm.
            btnRefresh.Click += (s, e) => LoadUsers();
            Controls.Add(btnRefresh);
        }

        #endregion

        #region Chargement / sélection

        private async void LoadUsers()
        {
            // Clearing the source first empties the grid while the request runs.
            dgvUsers.DataSource = null;
            // A non-"ok" reply yields an empty list, so the grid simply shows no rows.
            _users = await ApiClient.GetUsersAsync();
            dgvUsers.DataSource = _users;

            // Optionnel : masquer password_hash
            if (dgvUsers.Columns.Contains("password_hash"))
            {
                dgvUsers.Columns["password_hash"].Visible = false;
            }

            // Libellés propres
            if (dgvUsers.Columns.Contains("id"))
                dgvUsers.Columns["id"].HeaderText = "ID";

            if (dgvUsers.Columns.Contains("username"))
                dgvUsers.Columns["username"].HeaderText = "Identifiant";

            if (dgvUsers.Columns.Contains("role"))
                dgvUsers.Columns["role"].HeaderText = "Rôle";

            if (dgvUsers.Columns.Contains("active"))
                dgvUsers.Columns["active"].HeaderText = "Actif";

            if (dgvUsers.Columns.Contains("created_at"))
                dgvUsers.Columns["created_at"].HeaderText = "Créé le";

            // Runs after binding so that a row selected while the grid filled is not left as the
            // edit target; the panel returns to creation mode.
            ClearForm();
        }

        private void ClearForm()
        {
            _selectedUser = null;
            txtUsername.Text = "";
            txtPassword.Text = "";
            // Index -1 leaves no role chosen, so Save refuses until one is picked.
            cboRole.SelectedIndex = -1;
            chkActive.Checked = true;
        }

        private void DgvUsers_SelectionChanged(object sender, EventArgs e)
        {
            // SelectionChanged can fire while the grid is being rebound or emptied; without a
            // bound row, the panel is left as it is.
            if (dgvUsers.CurrentRow == null || dgvUsers.CurrentRow.DataBoundItem == null) return;

            var user = dgvUsers.CurrentRow.DataBoundItem as UserDto;
            _selectedUser = user;
            if (user == null) return;

            txtUsername.Text = user.username;
            // IndexOf returns -1 for a role not in the list, which clears the combo box rather
            // than throwing.
            cboRole.SelectedIndex = cboRole.Items.IndexOf(user.role);
            // The server's numeric flag maps to checked only when it equals 1.
            chkActive.Checked = user.active == 1;
            // Emptying the password box keeps an earlier entry from being sent as a reset for a
            // different user.
            txtPassword.Text = ""; // ne pas afficher le hash
        }

        #endregion

        #region Boutons

        private void BtnNew_Click(object sender, EventArgs e)
        {
            ClearForm();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            string username = txtUsername.Text.Trim();
            string role = cboRole.SelectedItem?.ToString();
            bool active = chkActive.Checked;
            // Unlike UserEditForm, this panel trims the password before sending it, so leading and
            // trailing spaces are removed.
            string password = txtPassword.Text.Trim();

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(role))
            {
                MessageBox.Show("Identifiant et rôle sont obligatoires.");
                return;
            }

            if (_selectedUser == null)
            {
                // CREATION
                if (string.IsNullOrEmpty(password))
                {
                    MessageBox.Show("Un mot de passe est obligatoire pour un nouvel utilisateur.");
                    return;
                }

                var resp = await ApiClient.CreateUserAsync(username, password, role, active);
                // resp is never null here, since the client substitutes an empty BaseResponse; its
                // null status lands in this branch with an empty message.
                if (resp.status != "ok")
                {
                    MessageBox.Show("Erreur lors de la création : " + resp.message);
                    return;
                }

                MessageBox.Show("Utilisateur créé.");
                // Reloading refreshes the grid and returns the panel to creation mode through
                // ClearForm.
                LoadUsers();
            }
            else
            {
                // MISE A JOUR (sans changer le mot de passe)
                var resp = await ApiClient.UpdateUserAsync(_selectedUser.id, username, role, active);
                if (resp.status != "ok")
                {
                    MessageBox.Show("Erreur lors de la mise à jour : " + resp.message);
                    return;
                }

                MessageBox.Show("Utilisateur mis à jour.");
                LoadUsers();
            }
        }

        private async void BtnResetPassword_Click(object sender, EventArgs e)
        {
            if (_selectedUser == null)
            {
                MessageBox.Show("Sélectionnez un utilisateur.");
                return;
            }

            // The new password comes from the same box the panel uses for creation, and selecting
            // a row empties it, so it must be typed after choosing the user.
            string newPassword = txtPassword.Text.Trim();
            if (string.IsNullOrEmpty(newPassword))
            {
                MessageBox.Show("Entrez un nouveau mot de passe dans le champ prévu.");
                return;
            }

            // Only the password changes; identifier, role and active-flag edits still in the panel
            // are not sent.
            var resp = await ApiClient.SetUserPasswordAsync(_selectedUser.id, newPassword);
            if (resp.status != "ok")
            {
                MessageBox.Show("Erreur lors du changement de mot de passe : " + resp.message);
                return;
            }

            MessageBox.Show("Mot de passe mis à jour.");
            // The list is not reloaded, so the selected user and the other panel fields stay in
            // place.
            txtPassword.Text = "";
        }

        #endregion
    }
}
