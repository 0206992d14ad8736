/*
 * Completes StockOperationForm for stock entries. It branches on whether a product was found,
 * reports each outcome in a message box, and closes with OK only after a successful creation or
 * stock increase.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using StockApp.Services;

namespace StockApp
{
    /// <summary>
    /// Stock entry: a known barcode raises that product's stock; an unknown one asks for the new
    /// product through NewProductForm and creates it with its initial stock.
    /// </summary>
    public class EntryForm : StockOperationForm
    {
        public EntryForm() : base("Entrée de stock")
        {
        }

        protected override async Task ProcessAsync(ProductDto product, string barcode, int quantity)
        {
            int userId = Session.CurrentUser.Id;

            // For a new product the quantity typed on this form is not used; the stock comes from
            // NewProductForm.InitialStock.
            if (product == null)
            {
                using (var frm = new NewProductForm(barcode))
                {
                    // Cancelling NewProductForm returns with this form still open, so the barcode
                    // or quantity can be changed and validated again.
                    if (frm.ShowDialog(this) != DialogResult.OK) return;

                    var created = await ApiClient.CreateProductAsync(barcode, frm.ProductName, frm.InitialStock, userId);
                    if (created == null)
                    {
                        MessageBox.Show("Erreur lors de la création du produit.");
                        return;
                    }

                    MessageBox.Show($"Produit créé : {created.name} (stock {created.stock_quantity}).");
                }
            }
            else if (await ApiClient.StockInAsync(product.id, quantity, userId))
            {
                MessageBox.Show($"Entrée enregistrée : {product.name} +{quantity}.");
            }
            else
            {
                MessageBox.Show("Erreur lors de l'entrée de stock.");
                // Both failure paths return before DialogResult is set, so the form stays open
                // after an error message.
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
