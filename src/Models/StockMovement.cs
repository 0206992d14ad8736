/*
 * Plain record of one stock movement: product id, type label, quantity, timestamp and a reference
 * string.
 */
using System;

namespace StockApp.Models
{
    public class StockMovement
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string MovementType { get; set; }
        public int Quantity { get; set; }
        public DateTime MovementDate { get; set; }
        public string Reference { get; set; }
    }
}
