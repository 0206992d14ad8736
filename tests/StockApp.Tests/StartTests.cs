using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using StockApp.Services;
using Xunit;

namespace StockApp.Tests
{
    public class StartTests : ApiTest
    {
        [Fact]
        public void LoginRefusesEmptyFieldsAndWrongPasswordThenAcceptsAdmin()
        {
            var messages = Ui.Run(async msgs =>
            {
                var login = new LoginForm();
                login.Show();
                Ui.Click(login, "btnLogin");
                await Ui.Until(() => msgs.Count == 1);

                Ui.Fill(login, "txtUsername", "admin", "txtPassword", "wrong");
                Ui.Click(login, "btnLogin");
                await Ui.Until(() => msgs.Count == 2);
                Assert.Null(Session.CurrentUser);

                Ui.Fill(login, "txtPassword", "admin-pass");
                Ui.Click(login, "btnLogin");
                await Ui.Until(() => login.DialogResult == DialogResult.OK);
            });

            Assert.Equal(new[] { "Merci de saisir l'identifiant et le mot de passe.", "Identifiant ou mot de passe incorrect." }, messages);
            Assert.Equal("admin", Session.CurrentUser.Username);
            Assert.Equal("Admin", Session.CurrentUser.Role);
        }
    }
}
