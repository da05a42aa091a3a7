/*
 * Plain data holders for token details, one with OA id and update time, the other with tokens, app
 * id and secret key.
 */
using Npgsql;
using NpgsqlTypes;
using Serilog;
using System;

namespace ZaloConsole.Model.PrivateService
{
    public class Information_token_zalo_oa_data
    {
        public string? oa_id { get; set; }
        public string? app_id { get; set; }
        /// <summary>
        /// Being non-nullable, this holds DateTime.MinValue when never set.
        /// </summary>
        public DateTime update_time { get; set; }
        public string? access_token { get; set; }
        public string? refresh_token { get; set; }
        public string? secret_key { get; set; }
    }
    public class Information_token_zalo_oa
    {
        public string? access_token { get; set; }
        public string? refresh_token { get; set; }
        public string? app_id { get; set; }
        public string? secret_key { get; set; }
    }

}
