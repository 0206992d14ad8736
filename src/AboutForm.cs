/*
 * Builds a fixed-size About dialog showing the application name, the assembly version and a Fermer
 * button that closes it with OK.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace StockApp
{
    public class AboutForm : Form
    {
        public AboutForm()
        {
            InitUI();
        }

        private void InitUI()
        {
            Text = "À propos de Nexus Stock";
            Size = new Size(360, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = UITheme.Background;

            // The icon path is relative to the current working directory. Checking first keeps a
            // missing file from reaching the Icon constructor, and the form then keeps its default
            // icon.
            if (File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new Icon("Assets/Ico-petit.ico");
            }

            var lblName = new Label
            {
                Text = "Nexus Stock",
                Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold),
                Location = new Point(20, 20),
                Size = new Size(300, 30)
            };
            Controls.Add(lblName);

            var lblVersion = new Label
            {
                Text = "Version " + typeof(AboutForm).Assembly.GetName().Version.ToString(3),
                Location = new Point(20, 60),
                Size = new Size(300, 25)
            };
            Controls.Add(lblVersion);

            // DialogResult OK closes the modal dialog on a click without any handler, and
            // AcceptButton lets Enter do the same.
            var btnClose = new Button
            {
                Text = "Fermer",
                Location = new Point(120, 110),
                Size = new Size(100, 30),
                DialogResult = DialogResult.OK
            };
            UITheme.StylePrimaryButton(btnClose);
            AcceptButton = btnClose;
            Controls.Add(btnClose);
        }
    }
}
