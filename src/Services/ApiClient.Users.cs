/*
 * Client-side user administration over the HTTP API: listing users, creating one, updating one and
 * setting a password. Each call builds its URL from the shared base address and key held in the
 * other part of ApiClient, sends through the same static HttpClient, and decodes the JSON reply
 * with Newtonsoft.Json. The list call returns an empty list on any non-"ok" reply, while the write
 * calls hand the decoded BaseResponse back to the caller, which inspects its status and message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace StockApp.Services
{
    // DTO côté client pour les utilisateurs
    public class UserDto
    {
        public int id { get; set; }
        public string username { get; set; }
        public string role { get; set; }
        /// <summary>
        /// The server sends the active flag as a number; the write methods below send 1 or 0, and
        /// the user screen treats only 1 as active.
        /// </summary>
        public int active { get; set; }
        public DateTime created_at { get; set; }
    }

    public class UserListResponse
    {
        public string status { get; set; }
        public List<UserDto> users { get; set; }
    }

    public static partial class ApiClient
    {
        public static async Task<List<UserDto>> GetUsersAsync()
        {
            var url = BaseUrl + "user_list.php?key=" + ApiKey;

            // GetStringAsync throws on a non-success HTTP status, so only transport or server
            // failures surface as exceptions; a reply whose status field is not "ok" yields an
            // empty list instead.
            var json = await client.GetStringAsync(url);
            var resp = JsonConvert.DeserializeObject<UserListResponse>(json);

            if (resp == null || resp.status != "ok")
                return new List<UserDto>();

            return resp.users ?? new List<UserDto>();
        }

        public static async Task<BaseResponse> CreateUserAsync(string username, string password, string role, bool active)
        {
            var url = BaseUrl + "user_create.php?key=" + ApiKey;
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "username", username },
                { "password", password },
                { "role", role },
                { "active", active ? "1" : "0" }
            });

            var resp = await client.PostAsync(url, content);
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            // An empty or "null" JSON body deserializes to null; the fresh BaseResponse that
            // replaces it has a null status, which callers treat as failure because it is not
            // "ok".
            return result ?? new BaseResponse();
        }

        public static async Task<BaseResponse> UpdateUserAsync(int id, string username, string role, bool active)
        {
            var url = BaseUrl + "user_update.php?key=" + ApiKey;
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "username", username },
                { "role", role },
                { "active", active ? "1" : "0" }
            });

            var resp = await client.PostAsync(url, content);
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            return result ?? new BaseResponse();
        }

        public static async Task<BaseResponse> SetUserPasswordAsync(int id, string newPassword)
        {
            var url = BaseUrl + "user_password.php?key=" + ApiKey;
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "password", newPassword }
            });

            var resp = await client.PostAsync(url, content);
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<BaseResponse>(json);
            return result ?? new BaseResponse();
        }
    }
}
