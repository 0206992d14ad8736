/*
 * Stand-in for the real inventory server (not part of this project): answers every call of
 * shared/API.md from data kept in memory. Each call is NAME.php?key=KEY, POST bodies are
 * form-encoded, and every answer is JSON with "status" "ok", or "error" and a French "message".
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace StubInventory
{
    public class InventoryServer : IDisposable
    {
        private class Product { public int Id; public string Barcode, Name; public int Stock; public bool Active; }
        private class Movement { public int Id, ProductId, Quantity, UserId; public string Type; public DateTime Date; }
        private class User { public int Id; public string Username, Role, Salt, Hash; public bool Active; public DateTime CreatedAt; }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly object _lock = new object();
        private readonly List<Product> _products = new List<Product>();
        private readonly List<Movement> _movements = new List<Movement>();
        private readonly List<User> _users = new List<User>();

        public InventoryServer(int port, string apiKey, string adminName, string adminPassword)
        {
            _apiKey = apiKey;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            AddUser(adminName, adminPassword, "Admin");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(ctx));
                }
            });
        }

        public void Dispose() => _listener.Close();

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            NameValueCollection form;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());

            object answer;
            if (req.QueryString["key"] != _apiKey)
                answer = Error("Clé API invalide.");
            else
                lock (_lock)
                    answer = Handle(Path.GetFileName(req.Url.AbsolutePath), req.QueryString, form);

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static object Ok(object fields = null)
        {
            var answer = new Dictionary<string, object> { ["status"] = "ok" };
            if (fields != null)
                foreach (var p in fields.GetType().GetProperties())
                    answer[p.Name] = p.GetValue(fields);
            return answer;
        }

        private static object Error(string message) => new { status = "error", message };

        private static int? Int(NameValueCollection form, string name) =>
            int.TryParse(form[name], out int value) ? value : (int?)null;

        private object Handle(string call, NameValueCollection query, NameValueCollection form)
        {
            switch (call)
            {
                case "login.php": return Login(form);
                case "product_list.php": return Ok(new { products = _products.Select(ProductJson).ToList() });
                case "product_add.php": return AddProduct(form);
                case "product_update.php": return UpdateProduct(form);
                case "product_set_active.php": return SetProductActive(form);
                case "stock_in.php": return MoveStock(form, "ENTREE");
                case "stock_out.php": return MoveStock(form, "SORTIE");
                case "movement_history.php": return History();
                case "stats.php": return Stats(query);
                case "user_list.php": return Ok(new { users = _users.Select(UserJson).ToList() });
                case "user_create.php": return CreateUser(form);
                case "user_update.php": return UpdateUser(form);
                case "user_password.php": return SetPassword(form);
                default: return Error("Appel inconnu : " + call);
            }
        }

        // --- Utilisateurs ---

        private static string HashPassword(string password, string salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }

        private User AddUser(string username, string password, string role)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            var user = new User
            {
                Id = _users.Count + 1, Username = username, Role = role, Active = true,
                CreatedAt = DateTime.Now, Salt = Convert.ToBase64String(salt)
            };
            user.Hash = HashPassword(password, user.Salt);
            _users.Add(user);
            return user;
        }

        private static object UserJson(User u) =>
            new { id = u.Id, username = u.Username, role = u.Role, active = u.Active ? 1 : 0, created_at = u.CreatedAt };

        private object Login(NameValueCollection form)
        {
            var user = _users.FirstOrDefault(u => u.Username == form["username"]);
            if (user == null || HashPassword(form["password"] ?? "", user.Salt) != user.Hash)
                return Error("Identifiant ou mot de passe incorrect.");
            if (!user.Active)
                return Error("Compte désactivé.");
            return Ok(new { id = user.Id, username = user.Username, role = user.Role });
        }

        private object CreateUser(NameValueCollection form)
        {
            string username = form["username"]?.Trim(), password = form["password"];
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return Error("Identifiant et mot de passe obligatoires.");
            if (_users.Any(u => u.Username == username))
                return Error("Cet identifiant existe déjà.");
            AddUser(username, password, form["role"]).Active = form["active"] != "0";
            return Ok();
        }

        private object UpdateUser(NameValueCollection form)
        {
            var user = _users.FirstOrDefault(u => u.Id == Int(form, "id"));
            if (user == null)
                return Error("Utilisateur introuvable.");
            string username = form["username"]?.Trim();
            if (string.IsNullOrEmpty(username))
                return Error("Identifiant obligatoire.");
            if (_users.Any(u => u != user && u.Username == username))
                return Error("Cet identifiant existe déjà.");
            user.Username = username;
            user.Role = form["role"];
            user.Active = form["active"] == "1";
            return Ok();
        }

        private object SetPassword(NameValueCollection form)
        {
            var user = _users.FirstOrDefault(u => u.Id == Int(form, "id"));
            if (user == null)
                return Error("Utilisateur introuvable.");
            if (string.IsNullOrEmpty(form["password"]))
                return Error("Mot de passe obligatoire.");
            user.Hash = HashPassword(form["password"], user.Salt);
            return Ok();
        }

        // --- Produits et mouvements ---

        private static object ProductJson(Product p) =>
            new { id = p.Id, barcode = p.Barcode, name = p.Name, stock_quantity = p.Stock, active = p.Active ? 1 : 0 };

        private void Record(Product product, string type, int quantity, int? userId) =>
            _movements.Add(new Movement
            {
                Id = _movements.Count + 1, ProductId = product.Id, Type = type, Quantity = quantity,
                UserId = userId ?? 0, Date = DateTime.Now
            });

        private object AddProduct(NameValueCollection form)
        {
            string barcode = form["barcode"]?.Trim(), name = form["name"]?.Trim();
            if (string.IsNullOrEmpty(barcode) || string.IsNullOrEmpty(name))
                return Error("Code-barres et nom obligatoires.");
            if (_products.Any(p => p.Barcode == barcode))
                return Error("Ce code-barres est déjà utilisé.");
            int? stock = Int(form, "stock");
            if (stock == null || stock < 0)
                return Error("Stock invalide.");

            var product = new Product { Id = _products.Count + 1, Barcode = barcode, Name = name, Stock = stock.Value, Active = true };
            _products.Add(product);
            int initial = Int(form, "initial_stock") ?? 0;
            if (initial > 0)
                Record(product, "ENTREE", initial, Int(form, "user_id"));
            return Ok(new { product = ProductJson(product) });
        }

        private object UpdateProduct(NameValueCollection form)
        {
            var product = _products.FirstOrDefault(p => p.Id == Int(form, "id"));
            if (product == null)
                return Error("Produit introuvable.");
            string barcode = form["barcode"]?.Trim(), name = form["name"]?.Trim();
            int? stock = Int(form, "stock");
            if (string.IsNullOrEmpty(barcode) || string.IsNullOrEmpty(name) || stock == null || stock < 0)
                return Error("Valeurs invalides.");
            if (_products.Any(p => p != product && p.Barcode == barcode))
                return Error("Ce code-barres est déjà utilisé.");
            product.Barcode = barcode;
            product.Name = name;
            product.Stock = stock.Value;
            product.Active = form["active"] == "1";
            return Ok();
        }

        private object SetProductActive(NameValueCollection form)
        {
            var product = _products.FirstOrDefault(p => p.Id == Int(form, "id"));
            if (product == null)
                return Error("Produit introuvable.");
            product.Active = form["active"] == "1";
            return Ok();
        }

        private object MoveStock(NameValueCollection form, string type)
        {
            var product = _products.FirstOrDefault(p => p.Id == Int(form, "product_id"));
            if (product == null)
                return Error("Produit introuvable.");
            int quantity = Int(form, "quantity") ?? 0;
            if (quantity <= 0)
                return Error("Quantité invalide.");
            if (type == "SORTIE" && quantity > product.Stock)
                return Error("Stock insuffisant.");
            product.Stock += type == "ENTREE" ? quantity : -quantity;
            Record(product, type, quantity, Int(form, "user_id"));
            return Ok();
        }

        private object History() => Ok(new
        {
            history = _movements
                .OrderByDescending(m => m.Date).ThenByDescending(m => m.Id)
                .Select(m =>
                {
                    var p = _products.First(x => x.Id == m.ProductId);
                    return new
                    {
                        id = m.Id, product_id = p.Id, product_name = p.Name, barcode = p.Barcode,
                        movement_type = m.Type, quantity = m.Quantity, movement_date = m.Date,
                        user_id = m.UserId, user_name = _users.FirstOrDefault(u => u.Id == m.UserId)?.Username
                    };
                }).ToList()
        });

        private object Stats(NameValueCollection query)
        {
            const string format = "yyyy-MM-dd";
            if (!DateTime.TryParseExact(query["from"], format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                || !DateTime.TryParseExact(query["to"], format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var to))
                return Error("Dates invalides.");

            var inRange = _movements.Where(m => m.Date >= from && m.Date < to.AddDays(1)).ToList();
            return Ok(new
            {
                stats = _products.Select(p => new
                {
                    id = p.Id, name = p.Name, barcode = p.Barcode, stock_quantity = p.Stock,
                    total_in = inRange.Where(m => m.ProductId == p.Id && m.Type == "ENTREE").Sum(m => m.Quantity),
                    total_out = inRange.Where(m => m.ProductId == p.Id && m.Type == "SORTIE").Sum(m => m.Quantity)
                }).ToList()
            });
        }
    }
}
