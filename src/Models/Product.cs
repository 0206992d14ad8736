/*
 * Plain product record holding a barcode, a name, a stock count and an active flag, with no logic.
 */
namespace StockApp.Models
{
    public class Product
    {
        public int Id { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public int StockQuantity { get; set; }
        public bool IsActive { get; set; }
    }
}
