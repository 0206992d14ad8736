/*
 * Shapes of the JSON replies that the API client decodes. Property names mirror the server's
 * snake_case keys, so Newtonsoft.Json maps them without attributes. Each response wrapper pairs a
 * status string, which the client compares against "ok", with its payload list or object.
 */
using System;
using System.Collections.Generic;

namespace StockApp.Services
{
    public class StatsDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string barcode { get; set; }
        public int stock_quantity { get; set; }
        public int total_in { get; set; }
        public int total_out { get; set; }
    }

    public class StatsResponse
    {
        public string status { get; set; }
        public List<StatsDto> stats { get; set; }
    }
    public class MovementDto
    {
        public int id { get; set; }
        public int product_id { get; set; }
        public string product_name { get; set; }
        public string barcode { get; set; }
        public string movement_type { get; set; }
        public int quantity { get; set; }
        public DateTime movement_date { get; set; }
        /// <summary>
        /// Nullable, so a movement recorded without a user decodes as null instead of failing on a
        /// JSON null.
        /// </summary>
        public int? user_id { get; set; }
        public string user_name { get; set; }
    }

    public class MovementResponse
    {
        public string status { get; set; }
        public List<MovementDto> history { get; set; }
    }


    // Réponse du login
    public class LoginResult
    {
        public string status { get; set; }
        /// <summary>
        /// Identifier of the logged-in account; it stays 0 when the reply omits it.
        /// </summary>
        public int id { get; set; }
        public string username { get; set; }
        public string role { get; set; }
    }

    // Réponse générique
    public class BaseResponse
    {
        public string status { get; set; }
        /// <summary>
        /// Server-supplied explanation that the user screens show after a failed write.
        /// </summary>
        public string message { get; set; }
    }

    // Produit vu côté client
    public class ProductDto
    {
        public int id { get; set; }
        public string barcode { get; set; }
        public string name { get; set; }
        public int stock_quantity { get; set; }
        /// <summary>
        /// Active flag as an integer, with 1 meaning active, matching what the update calls send.
        /// </summary>
        public int active { get; set; }
    }

    // Réponse product_list.php
    public class ProductListResponse
    {
        public string status { get; set; }
        public List<ProductDto> products { get; set; }
    }

    // Réponse product_add.php
    public class ProductCreateResponse
    {
        public string status { get; set; }
        public ProductDto product { get; set; }
        public string message { get; set; }
    }
}
