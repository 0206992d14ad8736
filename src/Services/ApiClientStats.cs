/*
 * Fetches per-product statistics for a range of days. Both dates are sent as yyyy-MM-dd query
 * parameters, so any time of day is dropped, and a non-"ok" reply yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace StockApp.Services
{
    public static partial class ApiClient
    {
        public static async Task<List<StatsDto>> GetStatsAsync(DateTime from, DateTime to)
        {
            string url = $"{BaseUrl}stats.php?key={ApiKey}&from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}";

            var json = await client.GetStringAsync(url);
            var resp = JsonConvert.DeserializeObject<StatsResponse>(json);

            if (resp == null || resp.status != "ok")
            {
                return new List<StatsDto>();
            }

            return resp.stats ?? new List<StatsDto>();
        }
    }
}
