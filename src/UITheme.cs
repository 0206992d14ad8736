/*
 * Holds the shared look: a pale grey-blue background for forms, and two flat button styles, blue
 * with white text for the main action and light grey with black text for the others.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StockApp
{
    public static class UITheme
    {
        public static Color Background => Color.FromArgb(240, 244, 248);

        public static void StylePrimaryButton(Button button)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = Color.FromArgb(0, 102, 204);
            button.ForeColor = Color.White;
        }

        public static void StyleSecondaryButton(Button button)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = Color.FromArgb(225, 230, 236);
            button.ForeColor = Color.Black;
        }
    }
}
