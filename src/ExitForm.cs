using System.Threading.Tasks;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    /// <summary>
    /// Stock exit: lowers a known product's stock and closes with DialogResult.OK, which makes
    /// MainForm check the low stock again. An unknown barcode or a refused exit keeps the form open.
    /// </summary>
    public class ExitForm : StockOperationForm
    {
        public ExitForm() : base("Sortie de stock")
        {
        }

        protected override async Task ProcessAsync(ProductDto product, string barcode, int quantity)
        {
            if (product == null)
            {
                MessageBox.Show("Produit introuvable.");
                return;
            }

            if (!await ApiClient.StockOutAsync(product.id, quantity, Session.CurrentUser.Id))
            {
                MessageBox.Show($"Sortie refusée (stock disponible : {product.stock_quantity}).");
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
