/*
 * Imports a CSV file into MySQL and returns a JSON summary. The request names a file under
 * ImportExcelBangTinhCuoc:Folder, whose rows are read by column position into ImportExcelData
 * records and serialized as a JSON array. That array goes, with the request's id, username and
 * fullname, to the stored procedure tmp_import_excel_bangtinhcuoc, tried up to five times one
 * second apart. The procedure's first non-null first-column value is placed as raw JSON into a
 * response object alongside id, type and username.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Microsoft.Extensions.Configuration;
using Npgsql;
using System.IO;
using CsvHelper;
using System.Globalization;
using CsvHelper.Configuration.Attributes;
using MySql.Data.MySqlClient;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BrivoLix.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ImportExcelBangTinhCuocController : ControllerBase
    {
        private IConfiguration configuration;
        public ImportExcelBangTinhCuocController(IConfiguration configuration) => this.configuration = configuration;
        /// <summary>
        /// Opens a new connection per call, so each retry starts fresh. It returns the first
        /// non-null column-0 string across the rows read, or "" when there is none. Errors are
        /// logged and rethrown so the caller's retry loop sees them.
        /// </summary>
        private async Task<string> InsertToDBAsync(string json_string, string id, string username, string fullname)
        {
            using var conn = new MySqlConnection(configuration.GetConnectionString("MySQL"));
            try
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "call tmp_import_excel_bangtinhcuoc(@json, @id, @username, @fullname)";
                cmd.Parameters.AddWithValue("@json", json_string);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@username", username);
                cmd.Parameters.AddWithValue("@fullname", fullname);
                cmd.CommandType = System.Data.CommandType.Text;
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (await reader.ReadAsync())
                        {
                            // Rows whose first column is NULL are skipped and reading continues.
                            if (!await reader.IsDBNullAsync(0)) return reader.GetString(0);
                        }
                    }
                }
                
                return "";
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception) { }
            }
        }
        [HttpPost]
        public async Task<IActionResult> OnPost([FromBody] ImportExcelBangTinhCuocRequest data)
        {
            try
            {
                Log.Information($"ImportExcelBangTinhCuoc. id: {data.id}. type: {data.type}. username: {data.username}. fullname: {data.fullname}. url: {data.url}");
                var folder = Path.GetFullPath(configuration["ImportExcelBangTinhCuoc:Folder"]);
                // Uses the same containment rule as elsewhere: a relative url resolves under
                // folder, and the trailing separator rejects sibling folders that share its
                // prefix.
                data.url = Path.GetFullPath(data.url, folder);
                if (!data.url.StartsWith(folder + Path.DirectorySeparatorChar) || !System.IO.File.Exists(data.url))
                {
                    return BadRequest(data.url + " no such file");
                }

                var csv_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
                // Parsing works on a GUID-named temp copy, which the inner finally deletes even
                // when parsing throws.
                System.IO.File.Copy(data.url, csv_file);
                var json_string = "[]";
                try
                {
                    using (var reader = new StreamReader(csv_file))
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                    {
                        var options = new JsonSerializerOptions
                        {
                            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                        };
                        json_string = JsonSerializer.Serialize(
                            csv.GetRecords<ImportExcelData>(),
                            options);
                    }
                }
                finally
                {
                    System.IO.File.Delete(csv_file);
                }
                // Each pass tries the insert, decrements retry and waits one second, stopping at
                // the first success or after five attempts. For example, two failures and then a
                // success make three attempts and about three seconds of delay.
                var retry = 5;
                var db_ok = false;
                var chi_tiet = "";
                while (!db_ok && retry > 0)
                {
                    try
                    {
                        chi_tiet = await InsertToDBAsync(json_string, data.id, data.username, data.fullname);
                        db_ok = true;
                    }
                    catch (Exception)
                    {
                        db_ok = false;
                    }
                    retry--;
                    await Task.Delay(1000);
                }
                if (!db_ok) return StatusCode(500, "Cannot insert data to db");
                
                // An empty result becomes "{}", so chiTiet always has a JSON value.
                if (string.IsNullOrWhiteSpace(chi_tiet))
                {
                    chi_tiet = "{}";
                }
                // chi_tiet is inserted unquoted, so the procedure's text must itself be JSON. The
                // other fields go through JsonSerializer.Serialize, which quotes and escapes them
                // and writes null for null.
                return Ok("{\r\n    \"fk\":" + JsonSerializer.Serialize(data.id) + ",\r\n    \"type\":" + JsonSerializer.Serialize(data.type) + ",\r\n    \"chiTiet\": "+chi_tiet+",\r\n    \"create\":" + JsonSerializer.Serialize(data.username) +"\r\n}");
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return StatusCode(500,ex);
            }
                
        }
    }
    /// <summary>
    /// Request body. url is a path relative to the configured folder, or an absolute path inside
    /// it.
    /// </summary>
    public class ImportExcelBangTinhCuocRequest
    {
        public string id { get; set; }
        public string type { get; set; }
        public string username { get; set; }
        public string fullname { get; set; }
        public string url { get; set; }
    }
    /// <summary>
    /// The Index attributes map CSV columns 0 to 4 by position, so header names do not matter. All
    /// values stay strings, with no numeric parsing.
    /// </summary>
    public class ImportExcelData
    {
        [Index(0)]
        public string nhaCungCap { get; set; } 
        [Index(1)]
        public string loaiMang { get; set; }
        [Index(2)]
        public string giaCuocNH { get; set; }
        [Index(3)]
        public string giaCuocSauS { get; set; } 
        [Index(4)]
        public string giaCuocMotS { get; set; }
    }
}
