/*
 * Wraps the stock server's HTTP endpoints for login, product reads and writes, stock in and out,
 * and movement history. Every method concatenates the configured base address, a script name and
 * the API key into a query string, then either posts form-encoded fields or issues a GET through
 * one shared HttpClient, and decodes the JSON body with Newtonsoft.Json. Except for login, which
 * hands back the decoded reply as is, a reply whose status is not "ok" collapses to an empty list,
 * false or null, while HTTP and parse exceptions still propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StockApp.Models;

namespace StockApp.Services
{
    public static partial class ApiClient
    {
        // --- CONFIG de base commune (une seule fois ici) ---
        private static readonly string ApiKey = ConfigurationManager.AppSettings["ApiKey"];
        /// <summary>
        /// Both settings are read once, when the class is first used. BaseUrl is joined to script
        /// names with no separator, so it must end with one: for example, a base ending in "api/"
        /// gives "api/login.php?key=...". A missing setting reads as null and concatenates as empty
        /// text.
        /// </summary>
        private static readonly string BaseUrl = ConfigurationManager.AppSettings["BaseUrl"];

        // Client HTTP unique pour toute la classe et les fichiers partial
        private static HttpClient client = new HttpClient();
        // --- LOGIN ---
        public static async Task<LoginResult> LoginAsync(string username, string password)
        {
            string url = BaseUrl + "login.php?key=" + ApiKey;

            var values = new Dictionary<string, string>
            {
                { "username", username },
                { "password", password }
            };

            var content = new FormUrlEncodedContent(values);
            // PostAsync does not throw on an HTTP error status, so an error page body goes
            // straight to the JSON parser, which throws if it is not JSON.
            var response = await client.PostAsync(url, content);
            var json = await response.Content.ReadAsStringAsync();

            // The reply is returned without any status check, so the caller must test status
            // itself; a null or empty body makes the result null.
            return JsonConvert.DeserializeObject<LoginResult>(json);
        }

        // --- PRODUITS : LECTURE ---
        public static async Task<List<ProductDto>> GetProductsAsync()
        {
            string url = BaseUrl + "product_list.php?key=" + ApiKey;

            // GetStringAsync throws HttpRequestException on a non-success status instead of
            // returning the error body.
            var json = await client.GetStringAsync(url);
            var resp = JsonConvert.DeserializeObject<ProductListResponse>(json);

            if (resp == null || resp.status != "ok")
            {
                return new List<ProductDto>();
            }

            return resp.products ?? new List<ProductDto>();
        }

        // --- PRODUITS : CREER ---
        public static async Task<ProductDto> CreateProductAsync(
            string barcode,
            string name,
            int initialStock,
            int userId)
        {
            string url = BaseUrl + "product_add.php?key=" + ApiKey;

            // The same starting quantity is sent under both the "stock" and "initial_stock" field
            // names.
            var values = new Dictionary<string, string>
            {
                { "barcode", barcode },
                { "name", name },
                { "stock", initialStock.ToString() },
                { "initial_stock", initialStock.ToString() },
                { "user_id", userId.ToString() }
            };

            var content = new FormUrlEncodedContent(values);
            var response = await client.PostAsync(url, content);
            var json = await response.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<ProductCreateResponse>(json);

            // Returns null both for a failed status and for a reply that decodes to null; on "ok"
            // the product can still be null if the server omitted it.
            if (result == null || result.status != "ok")
            {
                return null;
            }

            return result.product;
        }

        // --- PRODUITS : MISE A JOUR GENERALE ---
        public static async Task<bool> UpdateProductAsync(
            int id,
            string barcode,
            string name,
            int stock,
            bool active,
            int userId)
        {
            string url = BaseUrl + "product_update.php?key=" + ApiKey;

            var values = new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "barcode", barcode },
                { "name", name },
                { "stock", stock.ToString() },
                { "active", active ? "1" : "0" },
                { "user_id", userId.ToString() }
            };

            var content = new FormUrlEncodedContent(values);
            var response = await client.PostAsync(url, content);
            var json = await response.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            // True only for a decoded reply whose status is exactly "ok"; the server's message is
            // discarded, so callers cannot show why the call failed.
            return result != null && result.status == "ok";
        }

        // --- PRODUITS : ACTIVER / DESACTIVER ---
        public static async Task<bool> SetProductActiveAsync(
            int id,
            bool active,
            int userId)
        {
            string url = BaseUrl + "product_set_active.php?key=" + ApiKey;

            var values = new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "active", active ? "1" : "0" },
                { "user_id", userId.ToString() }
            };

            var content = new FormUrlEncodedContent(values);
            var response = await client.PostAsync(url, content);
            var json = await response.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            return result != null && result.status == "ok";
        }

        // --- MOUVEMENTS : ENTREE ---
        public static async Task<bool> StockInAsync(
            int productId,
            int quantity,
            int userId)
        {
            // The quantity is sent as given, with no sign or range check on this side.
            string url = BaseUrl + "stock_in.php?key=" + ApiKey;

            var values = new Dictionary<string, string>
            {
                { "product_id", productId.ToString() },
                { "quantity", quantity.ToString() },
                { "user_id", userId.ToString() }
            };

            var content = new FormUrlEncodedContent(values);
            var response = await client.PostAsync(url, content);
            var json = await response.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            return result != null && result.status == "ok";
        }

        // --- MOUVEMENTS : SORTIE ---
        public static async Task<bool> StockOutAsync(
            int productId,
            int quantity,
            int userId)
        {
            // Uses the same form fields as StockInAsync; only the script differs, so the endpoint
            // alone decides the direction of the movement.
            string url = BaseUrl + "stock_out.php?key=" + ApiKey;

            var values = new Dictionary<string, string>
            {
                { "product_id", productId.ToString() },
                { "quantity", quantity.ToString() },
                { "user_id", userId.ToString() }
            };

            var content = new FormUrlEncodedContent(values);
            var response = await client.PostAsync(url, content);
            var json = await response.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            return result != null && result.status == "ok";
        }

        public static async Task<List<MovementDto>> GetMovementHistoryAsync()
        {
            string url = BaseUrl + "movement_history.php?key=" + ApiKey;

            var json = await client.GetStringAsync(url);
            var resp = JsonConvert.DeserializeObject<MovementResponse>(json);

            // The list arrives under the "history" key; a missing list becomes an empty one so the
            // caller can bind it directly.
            if (resp == null || resp.status != "ok") return new List<MovementDto>();
            return resp.history ?? new List<MovementDto>();
        }
    }
}
