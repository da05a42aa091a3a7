/*
 * Reads account, trunk-prefix, contact and ticket data from a MySQL database whose connection
 * string comes from the ConnectionStrings:JogetContext key, looked up again on every call. Each
 * query method opens its own connection, runs one command, maps the leading columns of the result,
 * and disposes everything before returning. No state is shared between calls beyond the injected
 * configuration. Every query method catches its own exceptions, logs them through Serilog and
 * returns a default value instead of throwing: an empty object, null, an empty string, an empty
 * JSON page or the list built so far.
 */
using BrivoLix.Model.Authentication;
using BrivoLix.Models.Data;
using MySql.Data.MySqlClient;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;

namespace BrivoLix.Services
{
    public class MySQLConfiguration : IDisposable
    {
        /// <summary>
        /// Only the injected configuration is held, and the connection string and Domain value are
        /// read from it at call time.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration configuration;

        public MySQLConfiguration(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.configuration = configuration;
        }
        /// <summary>
        /// Returns the trunk-prefix list and the agent's extension in one round trip. Fields stay
        /// at their ExtensionAndTrunk defaults when the query yields NULL for them or anything
        /// throws.
        /// </summary>
        public ExtensionAndTrunk GetExtensionAndTrunk(string agent_login)
        {
            string conn = configuration["ConnectionStrings:JogetContext"];
            Log.Information("GetExtensionAndTrunk : " + agent_login);
            ExtensionAndTrunk info = new ExtensionAndTrunk();
            try
            {
                // Removes the configured Domain text wherever it appears, so a login made of a
                // user name followed by the Domain value is looked up by the bare user name. A
                // missing or empty Domain value makes Replace throw, which lands in the catch and
                // returns the empty result.
                agent_login = agent_login.Replace(configuration["Domain"], "");

                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    connection.Open();
                    using (MySqlCommand cmd = connection.CreateCommand())
                    {
                        // Both columns are scalar subqueries, so the query yields exactly one row.
                        // dauso is a JSON array of every c_dauso/c_trunk pair, or NULL when the
                        // table is empty. ext is the first matching c_ExtensionNumber, or NULL for
                        // an unknown user.
                        string sql_querry = "select (\r\n" +
                        " select JSON_ARRAYAGG(JSON_OBJECT('c_dauso',c_dauso,'c_trunk',c_trunk  )) as kq " +
                        "   from app_fd_ce_dsdauso\r\n" +
                        " ) dauso , (SELECT c_ExtensionNumber FROM `app_fd_ce_taikhoan` WHERE c_userName = @c_userName LIMIT 1) as ext; ";
                        cmd.CommandText = sql_querry;
                        cmd.Parameters.AddWithValue("@c_userName", agent_login);
                        Log.Information("select : " + sql_querry);
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // The loop runs once for the single row, and the NULL checks stop
                                // GetString from throwing when the table is empty or the user is
                                // unknown.
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        info.dauso = reader.GetString(0);
                                    }
                                    if (!reader.IsDBNull(1))
                                    {
                                        info.ext = reader.GetString(1);
                                    }
                                }
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Loi GetExtensionAndTrunk  " + ex.ToString());
            }
            // Placed after the catch so the returned value is logged on both the success and the
            // failure path.
            Log.Information("GetExtensionAndTrunk kq : " + info.ToJsonString());
            return info;
        }
        /// <summary>
        /// Returns the stored user name when a row matches both the user name and the password
        /// exactly as passed, and null otherwise. Null is also returned on database errors, so a
        /// caller cannot tell a failed lookup from a wrong password.
        /// </summary>
        public string CheckUserLogin(string agent_login, string password)
        {
            try
            {
                string conn = configuration["ConnectionStrings:JogetContext"];

                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    connection.Open();
                    using (MySqlCommand cmd = connection.CreateCommand())
                    {
                        string sql_querry = "SELECT `c_userName` FROM `app_fd_ce_taikhoan` WHERE `c_userName` = @c_userName AND `c_Password`= @c_Password LIMIT 1";
                        cmd.CommandText = sql_querry;
                        cmd.Parameters.AddWithValue("@c_userName", agent_login);
                        cmd.Parameters.AddWithValue("@c_Password", password);
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        // Returning inside the using blocks still disposes the
                                        // reader, command and connection, so the explicit Close
                                        // below runs only when no row matched.
                                        return reader.GetString(0);
                                    }
                                }
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Loi CheckUserLogin  " + ex.ToString());
            }
            return null;
        }
        /// <summary>
        /// Returns the same JSON array of c_dauso/c_trunk pairs that GetExtensionAndTrunk stores in
        /// dauso. An empty string means the table is empty (JSON_ARRAYAGG gives NULL) or the query
        /// failed.
        /// </summary>
        public string GetDanhSachDauSo()
        {
            try
            {
                string conn = configuration["ConnectionStrings:JogetContext"];
                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    connection.Open();
                    using (MySqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "select JSON_ARRAYAGG(JSON_OBJECT('c_dauso',c_dauso,'c_trunk',c_trunk )) as kq   from app_fd_ce_dsdauso;";
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        return reader.GetString(0);
                                    }
                                }
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Loi GetDanhSachDauSo  " + ex.ToString());
            }
            return "";
        }
        /// <summary>
        /// Looks up the account by user name only and joins its c_quyen to app_fd_ce_user to fetch
        /// that user's c_username and c_pwd. The request's password is not compared here.
        /// </summary>
        public TaiKhoanJoget GetUserJoget(GetTokenRequest model)
        {
            // This default is returned when no row matches or an error occurs: no data and the
            // check flag "false". A match replaces it and sets the flag to the literal 'true'
            // selected by the query.
            TaiKhoanJoget taiKhoanJoget = new TaiKhoanJoget(null, "false");
            try
            {
                string conn = configuration["ConnectionStrings:JogetContext"];
                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    connection.Open();
                    using (MySqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "select u.c_username, u.c_pwd, tk.c_userName as uid, 'true' as checkk\r\n" +
                                           "from app_fd_ce_taikhoan tk\r\n" +
                                           "join app_fd_ce_user u on tk.c_quyen = u.c_username\r\n" +
                                           "where tk.c_userName = @c_userName;";
                        cmd.Parameters.AddWithValue("@c_userName", model.Username);
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // If several rows join, each one overwrites the previous, so the
                                // last row read wins.
                                while (reader.Read())
                                {
                                    taiKhoanJoget = new TaiKhoanJoget(
                                            new TaiKhoanJogetData(
                                                reader["c_username"].ToString(),
                                                reader["c_pwd"].ToString(),
                                                reader["uid"].ToString()
                                                )
                                            , reader["checkk"].ToString()
                                        );
                                }
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Loi GetUserJoget  " + ex.ToString());
            }
            return taiKhoanJoget;
        }
        /// <summary>
        /// Returns one page of customer rows from the selrozo_api stored procedure as a JSON
        /// envelope with data, recordsTotal and recordsFiltered. Draw and so_dong_tren_trang are
        /// passed through unchanged, so their paging meaning is defined by the procedure.
        /// </summary>
        public string GetDataContact(int Draw, int so_dong_tren_trang, string loai_kh, string cif, string ten_kh, string ma_so_thue, string so_dien_thoai, string email, string ticket, string list_cif)
        {
            // This empty page is returned when the procedure yields no rows or anything throws.
            string result = "{\"data\":[],\"recordsTotal\":0,\"recordsFiltered\":0}";
            try
            {
                string conn = configuration["ConnectionStrings:JogetContext"];
                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    connection.Open();
                    using (MySqlCommand cmd = connection.CreateCommand())
                    {
                        DataTable dt = new DataTable();
                        // The CALL statement is sent as parameterized text, which is why
                        // CommandType stays Text rather than StoredProcedure.
                        string sql_querry = "call selrozo_api.`prc_get_data_kh_limit`(@loai_kh,@cif,@ten_kh,@ma_so_thue,@so_dien_thoai,@email,@ticket,@list_cif,@Draw,@so_dong_tren_trang); ";

                        cmd.CommandText = sql_querry;
                        cmd.Parameters.AddWithValue("@loai_kh", loai_kh);
                        cmd.Parameters.AddWithValue("@cif", cif);
                        cmd.Parameters.AddWithValue("@ten_kh", ten_kh);
                        cmd.Parameters.AddWithValue("@ma_so_thue", ma_so_thue);
                        cmd.Parameters.AddWithValue("@so_dien_thoai", so_dien_thoai);
                        cmd.Parameters.AddWithValue("@email", email);
                        cmd.Parameters.AddWithValue("@ticket", ticket);
                        cmd.Parameters.AddWithValue("@list_cif", list_cif);
                        cmd.Parameters.AddWithValue("@Draw", Draw);
                        cmd.Parameters.AddWithValue("@so_dong_tren_trang", so_dong_tren_trang);
                        Log.Information("select : " + sql_querry);
                        cmd.CommandType = System.Data.CommandType.Text;
                        // MySqlCommand measures CommandTimeout in seconds, so a procedure run may
                        // last up to 10000 seconds before it is aborted.
                        cmd.CommandTimeout = 10000;
                        // The connection is already open, so the adapter uses it as is.
                        // Fill(DataTable) loads only the first result set the procedure returns.
                        MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                        da.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            // The total comes from the first column of the first row, so the
                            // procedure must put the overall count there. For example, a first
                            // cell of 57 yields "recordsTotal":57,"recordsFiltered":57.
                            string total = dt.Rows[0][0].ToString();

                            // Newtonsoft serializes a DataTable as an array of objects keyed by
                            // column name, so the count column also appears in every row object.
                            string json = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
                            // The total is inserted unquoted, so it must be numeric text for the
                            // envelope to remain valid JSON.
                            result = $"{{\"data\":{json},\"recordsTotal\":{total},\"recordsFiltered\":{total}}}";
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Loi GetDataContact  " + ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// Returns the c_fkKH values of the ticket rows whose c_MaTicket equals ticketId, filtered
        /// by lis_contact. An empty list keeps every value; otherwise only values in the list are
        /// kept. For example, lis_contact ["A","B"] with rows A and C gives ["A"], while [] gives
        /// ["A","C"]. Duplicate rows stay duplicated.
        /// </summary>
        public List<string> GetCIFByTicket(string ticketId, List<string> lis_contact)
        {
            List<string> contacts = new List<string>();
            try
            {
                string conn = configuration["ConnectionStrings:JogetContext"];

                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    connection.Open();
                    using (MySqlCommand cmd = connection.CreateCommand())
                    {
                        string sql_querry = "select c_fkKH from jwdb.app_fd_sp_tickets where c_MaTicket = @c_MaTicket ";
                        cmd.CommandText = sql_querry;
                        cmd.Parameters.AddWithValue("@c_MaTicket", ticketId);
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandTimeout = 10000;

                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        // The match uses ordinal, case-sensitive string equality.
                                        if (lis_contact.Any(x => x == reader.GetString(0)))
                                        {
                                            contacts.Add(reader.GetString(0));
                                        }
                                        else if (lis_contact.Count == 0)
                                        {
                                            contacts.Add(reader.GetString(0));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the list is returned holding whatever was added before the exception.
                Log.Error("Loi GetCIFByTicket  " + ex.ToString());
            }
            return contacts;
        }

        /// <summary>
        /// There is nothing to release, because every connection is created and disposed inside the
        /// method that uses it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
