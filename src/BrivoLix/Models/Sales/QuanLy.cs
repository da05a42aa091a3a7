using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using Serilog;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace BrivoLix.Models.Sales
{
    /// <summary>
    /// A command built from a stored query, on a new connection the caller opens and closes.
    /// </summary>
    public class QueryCommand<TCommand, TConnection>
    {
        public TCommand Command { get; set; }
        public TConnection Connection { get; set; }
    }

    /// <summary>
    /// Sales helpers: stored queries filled from a request's values, the partner account API and the SMS gateway.
    /// </summary>
    public class QuanLy
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly Regex placeholder = new Regex(@"\{(\w+)\}");

        public IConfiguration Configuration { get; }

        public QuanLy(IConfiguration Configuration)
        {
            this.Configuration = Configuration;
        }

        private static string Value(JObject data, string name)
        {
            return data[name]?.Type is null or JTokenType.Null ? null : data[name].ToString();
        }

        /// <summary>
        /// value for the inside of a quoted SQL literal: backslashes and single quotes doubled.
        /// </summary>
        public static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// The stored query with each {name} replaced by data's value of that name as a quoted SQL literal, NULL where data has none.
        /// </summary>
        public string getQueryDB(string query, JObject data)
        {
            return placeholder.Replace(query, m =>
            {
                string value = Value(data, m.Groups[1].Value);
                return value == null ? "NULL" : "'" + EscapeSql(value) + "'";
            });
        }

        /// <summary>
        /// The stored query as a MySQL command, each {name} bound as the parameter @name.
        /// </summary>
        public QueryCommand<MySqlCommand, MySqlConnection> GetQueryDB2(string query, JObject data, string connstr)
        {
            var connection = new MySqlConnection(connstr);
            var command = new MySqlCommand { Connection = connection };
            command.CommandText = placeholder.Replace(query, m =>
            {
                string name = "@" + m.Groups[1].Value;
                if (!command.Parameters.Contains(name))
                {
                    command.Parameters.AddWithValue(name, (object)Value(data, m.Groups[1].Value) ?? DBNull.Value);
                }
                return name;
            });
            return new QueryCommand<MySqlCommand, MySqlConnection> { Command = command, Connection = connection };
        }

        /// <summary>
        /// The stored query as an Oracle command, each {name} bound by name as :name.
        /// </summary>
        public QueryCommand<OracleCommand, OracleConnection> GetQueryOra2(string query, JObject data, string connstr)
        {
            var connection = new OracleConnection(connstr);
            var command = new OracleCommand { Connection = connection, BindByName = true };
            command.CommandText = placeholder.Replace(query, m =>
            {
                string name = m.Groups[1].Value;
                if (!command.Parameters.Contains(name))
                {
                    command.Parameters.Add(new OracleParameter(name, (object)Value(data, name) ?? DBNull.Value));
                }
                return ":" + name;
            });
            return new QueryCommand<OracleCommand, OracleConnection> { Command = command, Connection = connection };
        }

        /// <summary>
        /// GET on the partner account API: the body when it answers with success, "" otherwise.
        /// </summary>
        public async Task<string> apiALMETEC(string url)
        {
            try
            {
                using var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                Log.Error($"apiALMETEC: {url} answered {(int)response.StatusCode}");
            }
            catch (Exception ex)
            {
                Log.Error("apiALMETEC: " + url + " " + ex);
            }
            return "";
        }

        /// <summary>
        /// POSTs the SMS to the gateway as JSON, with the token as Bearer; true when the gateway accepts it.
        /// </summary>
        public async Task<bool> sendSMS_HTC(string url, string token, SET_SMS_HTC sms)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                request.Content = new StringContent(JsonConvert.SerializeObject(sms), Encoding.UTF8, "application/json");
                using var response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                Log.Error($"sendSMS_HTC: {url} answered {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
            }
            catch (Exception ex)
            {
                Log.Error("sendSMS_HTC: " + url + " " + ex);
            }
            return false;
        }

        /// <summary>
        /// Sends data's text to data's phone through the gateway that SMS:URL names and records the outcome.
        /// </summary>
        public async Task<bool> sendSMSAsync(SET_SMS data, string from)
        {
            var sms = new SET_SMS_HTC(data.phone, "", 1, from, data.text, "", "", 0, "");
            bool flag = await sendSMS_HTC(Configuration["SMS:URL"], Configuration["SMS:Token"], sms);
            new DatabaseConfigure(Configuration).setSms(data.idTicket, data.id, flag ? "1" : "0", data.text, data.phone);
            return flag;
        }
    }
}
