/*
 * Collects an identifier and a password and checks them with ApiClient.LoginAsync. On success it
 * fills Session.CurrentUser from the answer and closes with DialogResult OK, which is the caller's
 * only sign of a successful login. Every failure shows a message and leaves the form open for
 * another try.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    public class LoginForm : Form
    {
        private TextBox txtUsername;
        private TextBox txtPassword;
        private Button btnLogin;

        public LoginForm()
        {
            InitUI();
        }

        private void InitUI()
        {
            Text = "Nexus Stock - Connexion";
            Size = new Size(380, 220);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            BackColor = UITheme.Background;

            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            var lblUsername = new Label
            {
                Text = "Identifiant :",
                Location = new Point(30, 30),
                Size = new Size(100, 25)
            };
            Controls.Add(lblUsername);

            txtUsername = new TextBox
            {
                Location = new Point(140, 30),
                Size = new Size(190, 25)
            };
            Controls.Add(txtUsername);

            var lblPassword = new Label
            {
                Text = "Mot de passe :",
                Location = new Point(30, 70),
                Size = new Size(100, 25)
            };
            Controls.Add(lblPassword);

            // UseSystemPasswordChar hides the typed characters behind the system's password
            // symbol.
            txtPassword = new TextBox
            {
                Location = new Point(140, 70),
                Size = new Size(190, 25),
                UseSystemPasswordChar = true
            };
            Controls.Add(txtPassword);

            btnLogin = new Button
            {
                Text = "Se connecter",
                Location = new Point(140, 115),
                Size = new Size(190, 35)
            };
            UITheme.StylePrimaryButton(btnLogin);
            btnLogin.Click += BtnLogin_Click;
            // Entrée lance la connexion
            AcceptButton = btnLogin;
            Controls.Add(btnLogin);
        }

        private async void BtnLogin_Click(object sender, EventArgs e)
        {
            // Only the identifier is trimmed; the password goes out exactly as typed, so leading
            // or trailing spaces stay part of it.
            string username = txtUsername.Text.Trim();
            string password = txtPassword.Text;

            // An identifier made only of spaces is empty after Trim, so it is refused here without
            // any server call.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Merci de saisir l'identifiant et le mot de passe.");
                return;
            }

            var result = await ApiClient.LoginAsync(username, password);
            // A null result and any status other than "ok" get the same message, so the user is
            // not told which of the two happened.
            if (result == null || result.status != "ok")
            {
                MessageBox.Show("Identifiant ou mot de passe incorrect.");
                return;
            }

            // IsActive is set to true here rather than taken from the result.
            Session.CurrentUser = new Models.User
            {
                Id = result.id,
                Username = result.username,
                Role = result.role,
                IsActive = true
            };
            // DialogResult is set before Close because a modal form closed without one returns
            // Cancel, and Program.Main then ends the program.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
