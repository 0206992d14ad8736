using System;
using System.Windows.Forms;

namespace StockApp
{
    internal static class Program
    {
        /// <summary>
        /// Shows the login, then the main window; a logout clears the session and shows the login
        /// again, any other close of the main window or a cancelled login ends the program.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            while (true)
            {
                using (var login = new LoginForm())
                {
                    if (login.ShowDialog() != DialogResult.OK)
                        return;
                }

                Application.Run(new MainForm());

                if (!Session.LogoutRequested)
                    return;

                Session.CurrentUser = null;
                Session.LogoutRequested = false;
                Session.LowStockAlreadyAlerted.Clear();
            }
        }
    }
}
