/*
 * Wraps database access to MySQL, Oracle and PostgreSQL behind one class built from an
 * IConfiguration. Most methods share one shape: read a connection string from configuration, run a
 * stored procedure or SQL text with bound parameters, return a single scalar string or the rows,
 * and on any exception log through Serilog and return null instead of throwing. The generic
 * readers turn each row into an ExpandoObject or JObject keyed by column name, so callers get rows
 * without a fixed model. getData_NameTable builds a string of key/column pairs in the form that
 * getData_TemplateEmail places inside JSON_OBJECT. Apart from the configuration, nothing is kept
 * between calls; each method opens its own connection except the two "2" readers, which use the
 * connection attached to the caller's command.
 */
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Serilog;
using System.Collections.Generic;
using System.Data;
using System;
using Microsoft.Net.Http.Headers;
using Npgsql;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace BrivoLix.Models.Sales
{
    /// <summary>
    /// Holds only the injected configuration, so its methods do not depend on each other's state
    /// and can be called in any order.
    /// </summary>
    public class DatabaseConfigure
    {
        /// <summary>
        /// Two keys are read from it: "Host:sqlconnect" by getQueue and tesst, and
        /// "ConnectionStrings:JogetContext" by every other method that does not take a connection
        /// string as an argument.
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// The connection string is looked up through the indexer on every call rather than cached
        /// here, so each call uses the value configuration holds at that moment.
        /// </summary>
        public DatabaseConfigure(IConfiguration configuration)
        {
            this.Configuration = configuration;
        }

        /// <summary>
        /// Calls the getQueue stored procedure with id and type and expects one JSON text in the
        /// first column of the first row, which is deserialized into QueueModels; no row, an empty
        /// string or any error gives null.
        /// </summary>
        public QueueModels getQueue(string id, string type)
        {
            // The outer catch handles failures the inner MySqlException handler does not, such as
            // an InvalidCastException when the procedure yields a database NULL or a JSON error
            // from deserializing; the inner finally still closes the connection before control
            // reaches it.
            try
            {
                MySqlConnection conn = new MySqlConnection();
                // Unlike most methods here, this one uses the "Host:sqlconnect" connection string.
                conn.ConnectionString = Configuration["Host:sqlconnect"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "getQueue";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_id", id);
                    comm.Parameters["@in_id"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@in_type", type);
                    comm.Parameters["@in_type"].Direction = ParameterDirection.Input;

                    // ExecuteScalar returns the first column of the first row, or null when there
                    // are no rows; null then passes the cast and falls through to return null.
                    var rs = (string)comm.ExecuteScalar();
                    if (!string.IsNullOrEmpty(rs))
                    {
                        // Deserialization errors from text that does not match QueueModels are not
                        // MySqlExceptions, so they are logged by the outer catch.
                        return JsonConvert.DeserializeObject<QueueModels>(rs);
                    }

                }
                catch (MySqlException ex)
                {
                    // ex.Number is the MySQL error code reported with the exception, logged ahead
                    // of the message.
                    Log.Error("Configure_Database import: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database import: " + e.ToString());
            }
            // Reached for no row, an empty result and every logged error alike, so a caller cannot
            // tell "nothing found" from "failed".
            return null;
        }

        /// <summary>
        /// Passes the column, value and table strings as parameters to the sys_getcode procedure
        /// and returns its scalar result as text, or null when it is empty, missing or the call
        /// fails.
        /// </summary>
        public string getCode(string col, string value, string table)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "sys_getcode";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_col", col);
                    comm.Parameters["@in_col"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@in_value", value);
                    comm.Parameters["@in_value"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@in_table", table);
                    comm.Parameters["@in_table"].Direction = ParameterDirection.Input;

                    // A database NULL in the result makes this cast throw; the outer catch logs it
                    // and the method returns null.
                    var rs = (string)comm.ExecuteScalar();

                    if (!string.IsNullOrEmpty(rs))
                    {
                        return rs;
                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database getCode: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database getCode: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the sys_getsms procedure's scalar text for the given id without parsing it; null
        /// covers no result, an empty result and errors.
        /// </summary>
        public string getSms(string id)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "sys_getsms";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_id", id);
                    comm.Parameters["@in_id"].Direction = ParameterDirection.Input;

                    var rs = (string)comm.ExecuteScalar();

                    if (!string.IsNullOrEmpty(rs))
                    {
                        return rs;
                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database getSms: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database getSms: " + e.ToString());
            }
            return null;
        }

        public string getContact(string json)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "jw_get_searchKH";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_json", json);
                    comm.Parameters["@in_json"].Direction = ParameterDirection.Input;

                    var rs = (string)comm.ExecuteScalar();

                    if (!string.IsNullOrEmpty(rs))
                    {
                        return rs;
                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database getContact: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database getContact: " + e.ToString());
            }
            return null;
        }


        /// <summary>
        /// Sends five values to sys_setsms and returns the procedure's scalar text; a procedure
        /// that returns nothing looks the same to the caller as a failed call, since both give
        /// null.
        /// </summary>
        public string setSms(string idTicket, string idSP, string status, string content, string phone)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "sys_setsms";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_idTicket", idTicket);
                    comm.Parameters["@in_idTicket"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@in_idSP", idSP);
                    comm.Parameters["@in_idSP"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@in_status", status);
                    comm.Parameters["@in_status"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@in_content", content);
                    comm.Parameters["@in_content"].Direction = ParameterDirection.Input;
                    comm.Parameters.AddWithValue("@in_phone", phone);
                    comm.Parameters["@in_phone"].Direction = ParameterDirection.Input;

                    var rs = (string)comm.ExecuteScalar();

                    if (!string.IsNullOrEmpty(rs))
                    {
                        return rs;
                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database setSms: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database setSms: " + e.ToString());
            }
            return null;
        }

        


        public string sys_sync_social(IN_Social data)
        {
            try
            {
                // The content must be read before it is blanked on the next line. For example,
                // content "hello" gives @x_content "hello" while @in_json carries "content":""
                // inside the array.
                string content = data.content;
                data.content = "";
                // Wrapping the serialized object in brackets yields a JSON array with one element,
                // e.g. [{"content":"",...}]. A null data throws on the line above and returns null
                // via the outer catch.
                string json = "[" + JsonConvert.SerializeObject(data) + "]";
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "sys_sync_social";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_json", json);
                    comm.Parameters["@in_json"].Direction = ParameterDirection.Input;

                    comm.Parameters.AddWithValue("@x_content", content);
                    comm.Parameters["@x_content"].Direction = ParameterDirection.Input;


                    var rs = (string)comm.ExecuteScalar();

                    if (!string.IsNullOrEmpty(rs))
                    {
                        return rs;
                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database sys_sync_social: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database sys_sync_social: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Looks up rows of app_fd_sp_su_code_email whose id is in a comma-separated list and
        /// classifies each row by its label; returns null when nothing matches or on error.
        /// </summary>
        public List<CodeEmail> sp_su_code_email(string data)
        {
            try
            {
                List<CodeEmail> data_out = new List<CodeEmail>();
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                try
                {
                    conn.Open();

                    var cmd = new MySqlCommand();
                    // Each piece is trimmed and stripped of surrounding single or double quotes,
                    // then bound as its own parameter @id0, @id1, and so on. For example "'a',
                    // \"b\"" becomes @id0 = a and @id1 = b, and the query ends "in (@id0,@id1)".
                    // An empty string still yields one empty parameter, and a null string throws,
                    // which the outer catch logs.
                    var ids = data.Split(',');
                    var paramNames = new List<string>();
                    for (int i = 0; i < ids.Length; i++)
                    {
                        string paramName = "@id" + i.ToString();
                        paramNames.Add(paramName);
                        cmd.Parameters.AddWithValue(paramName, ids[i].Trim().Trim('\'', '"'));
                    }
                    // Only the generated parameter names are joined into the SQL text; the id
                    // values themselves stay bound parameters. coalesce turns every NULL column
                    // into an empty string, so the GetString calls below do not throw on NULL.
                    string sql = "SELECT coalesce(id,''), coalesce(c_label,''),coalesce(c_type,''), coalesce(c_table_name,''),coalesce(c_id_lien_ket,'') FROM jwdb.app_fd_sp_su_code_email where id in (" + string.Join(",", paramNames) + ")";
                    cmd.CommandText = sql;
                    cmd.Connection = conn;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                CodeEmail n = new CodeEmail();
                                n.id = reader.GetString(0);
                                n.label = reader.GetString(1);
                                n.type_table = reader.GetString(2);
                                n.table_name = reader.GetString(3);
                                n.id_lien_ket = reader.GetString(4);
                                // The match is case-sensitive and can occur anywhere in the label:
                                // "KH - Acme" gives "sp_khachhang", while "kh - acme" or any other
                                // label gives "sp_tickets".
                                if (n.label.Contains("KH -"))
                                {
                                    n.type = "sp_khachhang";
                                }
                                else
                                {
                                    n.type = "sp_tickets";
                                }
                                data_out.Add(n);
                            }
                            reader.NextResult();
                        }
                    }

                    // An empty list is not returned; the method falls through to null, so callers
                    // see null both when no id matched and after an error.
                    if (data_out.Count > 0)
                    {                       
                        return data_out;
                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database sp_su_code_email: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database sp_su_code_email: " + e.ToString());
            }
            return null; 
        }

		/// <summary>
		/// Returns the first row of app_fd_&lt;table&gt; with the given id as a JObject built by
		/// MySQL's JSON_OBJECT, or null when no row matches or on error. code is placed into the
		/// SQL as text, so it must already be a valid JSON_OBJECT argument list of alternating keys
		/// and column expressions, such as the string getData_NameTable returns; only id is a bound
		/// parameter.
		/// </summary>
		public object getData_TemplateEmail(string code, string id, string table)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                try
                {
                    conn.Open();

                    // Example: code "'name',c_name" and table "orders" give SELECT JSON_OBJECT(
                    // 'name',c_name ) as rs FROM jwdb.`app_fd_orders` where id = @id limit 1.
                    string sql = $"SELECT JSON_OBJECT( {code}  ) as rs " +
                        $" FROM jwdb.{QuoteAppTable(table)} where id = @id limit 1"; 
                    var cmd = new MySqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@id", id);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Returns on the first row read, which with limit 1 is the only
                                // one; the returned JObject is typed as object to the caller.
                                return JObject.Parse(reader.GetString(0));
                            }
                            reader.NextResult();
                        }
                    }
                   
                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database sp_su_code_email: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database sp_su_code_email: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Builds a JSON_OBJECT argument string from the columns of app_fd_&lt;table&gt;, skipping
        /// the audit columns and id. Each remaining column contributes a pair: the column name
        /// without its first two characters as a quoted key, then the column name itself. For
        /// example columns c_name and c_phone give "'name',c_name,'phone',c_phone".
        /// </summary>
        public string getData_NameTable(string table)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["ConnectionStrings:JogetContext"];
                try
                {
                    conn.Open();

                    string sql = $"SHOW COLUMNS FROM jwdb.{QuoteAppTable(table)} where not field in ('dateCreated','dateModified','createdBy','createdByName','modifiedBy','modifiedByName','id')"  ;
                    var cmd = new MySqlCommand(sql, conn);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {

                        
                        string data_ = "";
                        while (reader.Read())
                        {
                            // An empty accumulator marks the first pair, which gets no leading
                            // comma. A column name shorter than two characters makes Substring
                            // throw; the outer catch then logs it and the method returns null.
                            if (string.IsNullOrEmpty(data_))
                            {
                                data_ = $"'{reader.GetString(0).Substring(2)}',{ reader.GetString(0)}" ;
                            }
                            else
                            {
                                data_ = data_ + $",'{reader.GetString(0).Substring(2)}',{reader.GetString(0)}" ;
                            }

                        }
                        // Returns an empty string when every column was filtered out, which
                        // differs from the null returned on errors such as a missing table.
                        return data_;

                    }

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database sp_su_code_email: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database sp_su_code_email: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Turns a bare table name into a quoted MySQL identifier with the app_fd_ prefix. Any
        /// backtick inside is doubled, which is how MySQL writes a literal backtick within a
        /// backtick-quoted name: "orders" gives `app_fd_orders` and "a`b" gives `app_fd_a``b`. A
        /// null name throws, and the calling method's catch returns null.
        /// </summary>
        private static string QuoteAppTable(string table)
        {
            return "`app_fd_" + table.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Calls the tesst procedure on the "Host:sqlconnect" connection and logs its result at
        /// Information level. Unlike the other scalar methods it returns the result even when it is
        /// null or empty, and a database NULL still throws on the cast and ends in null.
        /// </summary>
        public string tesst(string in_json)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection();
                conn.ConnectionString = Configuration["Host:sqlconnect"];
                MySqlCommand comm = new MySqlCommand();
                try
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText = "tesst";
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@in_json", in_json);
                    comm.Parameters["@in_json"].Direction = ParameterDirection.Input;


                    var rs = (string)comm.ExecuteScalar();
                    Log.Information("123" + rs);
                    return rs;

                }
                catch (MySqlException ex)
                {
                    Log.Error("Configure_Database tesst: " + ex.Number.ToString() + " has occurred: " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error("Configure_Database tesst: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Reads one app_fd_sp_core row by id together with its linked app_fd_sp_core_connstr row,
        /// where the join matches c_type to that table's id, and returns the stored query text,
        /// template, connection type and connection string. Nothing here runs the stored query.
        /// When no row matches, the empty OutCodeObject created on the first line is returned
        /// rather than null; null comes back only after an exception.
        /// </summary>
        public OutCodeObject getCodeObject(string code)
        {
            OutCodeObject model = new OutCodeObject();
            try
            {
                var conn = Configuration["ConnectionStrings:JogetContext"];
                var sql = "select c.id, c.c_query, c.c_temp, cn.c_type, cn.c_connectionString from jwdb.app_fd_sp_core c join jwdb.app_fd_sp_core_connstr cn on c.c_type = cn.id where c.id = @Id limit 1";
                using (MySqlConnection connection = new MySqlConnection(conn))
                {
                    MySqlCommand cmd = new MySqlCommand(sql, connection);
                    cmd.Parameters.AddWithValue("@Id", code);
                    connection.Open();
                    MySqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // ToString on a database NULL gives an empty string, so every field is
                        // non-null. With limit 1 the loop runs at most once.
                        model = new OutCodeObject { 
                            id = reader[0].ToString(), 
                            query = reader[1].ToString(), 
                            temp = reader[2].ToString(),
                            type = reader[3].ToString(),
                            connstr = reader[4].ToString()
                        };
                    }
                    reader.Close();
                    connection.Close();
                    // Returning inside the using block still disposes the connection, as does an
                    // exception thrown before this point.
                    return model;
                }
            }
            catch (Exception ex)
            {
                Log.Error("getCodeObject: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Runs the given SQL text on the given MySQL connection string and returns one
        /// ExpandoObject per row, with a member named after each column. An empty result gives an
        /// empty list; null means an error was logged.
        /// </summary>
        public List<object> getDataObjectMySql(string query, string connectionString)
        {
            try
            {
                List<object> objectData = new List<object>();
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    var cmd = new MySqlCommand(query, connection);
                    connection.Open();
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        IDictionary<string, object> expando = new ExpandoObject();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var propertyName = reader.GetName(i);
                            // Database NULL becomes a plain null member instead of DBNull.Value.
                            // If two columns share a name, the later one overwrites the earlier,
                            // so SELECT 1 AS a, 2 AS a gives a single member a = 2.
                            var value = reader.IsDBNull(i) ? null : reader.GetValue(i);

                            expando[propertyName] = value;
                        }

                        objectData.Add(expando);
                    }
                    reader.Close();
                    connection.Close();
                }
                return objectData;
            }
            catch (Exception ex)
            {
                Log.Error("getDataObjectMySql: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Does the same row reading as getDataObjectMySql, but converts each row to a JObject
        /// through JObject.FromObject, so values become JSON tokens under Json.NET's default
        /// serializer.
        /// </summary>
        public List<JObject> getDataJObjectMySql(string query, string connectionString)
        {
            try
            {
                List<JObject> objectData = new List<JObject>();
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    var cmd = new MySqlCommand(query, connection);
                    connection.Open();
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        IDictionary<string, object> expando = new ExpandoObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var propertyName = reader.GetName(i);
                            var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            expando[propertyName] = value;
                        }
                        // The ExpandoObject is used as a name-to-value dictionary that Json.NET
                        // serializes key by key into the JObject's properties.
                        objectData.Add(JObject.FromObject(expando));
                    }
                    reader.Close();
                    connection.Close();
                }
                return objectData;
            }
            catch (Exception ex)
            {
                Log.Error("getDataJObjectMySql: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Oracle version of the JObject reader. It fills a JObject directly rather than going
        /// through an ExpandoObject. Property names are exactly what the reader reports, and Oracle
        /// reports unquoted column aliases in upper case.
        /// </summary>
        public List<JObject> getDataJObjectOracle(string query, string connectionString)
        {
            try
            {
                List<JObject> objectData = new List<JObject>();
                using (OracleConnection connection = new OracleConnection(connectionString))
                {
                    connection.Open();
                    using (OracleCommand command = new OracleCommand(query, connection))
                    {
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                JObject expando = new JObject();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    var propertyName = reader.GetName(i);
                                    // A database NULL becomes an explicit JSON null token; other
                                    // values are converted by JToken.FromObject. A repeated column
                                    // name overwrites the earlier property.
                                    JToken value = reader.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(reader.GetValue(i));
                                    expando[propertyName] = value;
                                }
                                objectData.Add(expando);
                            }
                        }
                    }
                    connection.Close();
                }
                return objectData;
            }
            catch (Exception ex)
            {
                Log.Error("getDataJObjectOracle: " + ex.ToString());
                // The return value matches the other readers: an empty list for no rows and null
                // only after a logged error.
                return null;
            }
        }


        /// <summary>
        /// Reads rows from a command the caller has already built, including its parameters and
        /// connection. That connection must be closed on entry because this method opens it, and it
        /// is closed again after all rows are read.
        /// </summary>
        public List<JObject> getDataJObjectMySql2(MySqlCommand command)
        {
            try
            {
                List<JObject> objectData = new List<JObject>();
                command.Connection.Open();
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    IDictionary<string, object> expando = new ExpandoObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var propertyName = reader.GetName(i);
                        var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        expando[propertyName] = value;
                    }
                    objectData.Add(JObject.FromObject(expando));
                }
                reader.Close();
                command.Connection.Close();
                // Unlike the string-query readers, the caller keeps ownership of the command and
                // its connection object; this method neither creates nor disposes them.
                return objectData;
            }
            catch (Exception ex)
            {
                Log.Error("getDataJObjectMySql2: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Oracle counterpart of getDataJObjectMySql2. It opens the command's connection only if it
        /// is not already open, and the finally block closes it in every case, including one the
        /// caller opened. It never returns null: after an error it returns the rows read so far, so
        /// a failure on the third row returns a two-row list.
        /// </summary>
        public List<JObject> getDataJObjectOracle2(OracleCommand command)
        {
            List<JObject> objectData = new List<JObject>();
            try
            {
                if (command.Connection.State != ConnectionState.Open)
                {
                    command.Connection.Open();
                }
                using (OracleDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDictionary<string, object> expando = new ExpandoObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var propertyName = reader.GetName(i);
                            var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            expando[propertyName] = value;
                        }
                        objectData.Add(JObject.FromObject(expando));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("getDataJObjectOracle2: " + ex.ToString());
            }
            finally
            {
                // Closing here runs on both the success and the error path, so the connection is
                // closed when the method returns either way.
                if (command.Connection.State == ConnectionState.Open)
                {
                    command.Connection.Close();
                }
            }
            return objectData;
        }

        /// <summary>
        /// Oracle version of getDataObjectMySql: runs SQL text and returns one ExpandoObject per
        /// row, with database NULL mapped to null. An empty result gives an empty list, and null
        /// means an error was logged.
        /// </summary>
        public List<object> getDataObjectOracle(string query, string connectionString)
        {
            try
            {
                List<object> objectData = new List<object>();
                using (OracleConnection connection = new OracleConnection(connectionString))
                {
                    connection.Open();
                    using (OracleCommand command = new OracleCommand(query, connection))
                    {
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                IDictionary<string, object> expando = new ExpandoObject();

                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    var propertyName = reader.GetName(i);
                                    var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    expando[propertyName] = value;
                                }

                                objectData.Add(expando);
                            }
                        }
                    }
                    connection.Close();
                }
                return objectData;
            }
            catch (Exception ex)
            {
                Log.Error("getDataObjectOracle: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Runs an arbitrary SQL statement with ExecuteNonQuery on the given MySQL connection
        /// string and returns the count the driver reports. 0 is returned both when no rows were
        /// affected and after an error, so the two cases cannot be told apart.
        /// </summary>
        public int AddExtensionWebRTC(string query, string DataConnect)
        {
            try
            {
                int exec = 0;
                using (MySqlConnection cn = new MySqlConnection(DataConnect))
                {
                    // A newly created connection starts closed, so this branch always opens it.
                    if (cn.State != ConnectionState.Open)
                    {                        
                        cn.Open();
                    }
                    using (MySqlCommand cm = cn.CreateCommand())
                    {
                        // CommandTimeout is measured in seconds, so a statement may run for up to
                        // 10000 seconds before the driver gives up.
                        cm.CommandTimeout = 10000;
                        cm.CommandText = query;
                        cm.CommandType = CommandType.Text;
                        exec = cm.ExecuteNonQuery();
                    }
                    if (cn.State != ConnectionState.Closed)
                    {                        
                        cn.Close();
                    }
                }
                return exec;
            }
            catch (Exception ex)
            {
                Log.Error("Loi AddExtensionWebRTC: " + ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// PostgreSQL version of the ExpandoObject reader, using Npgsql. The behavior matches the
        /// MySQL and Oracle versions: one member per column, database NULL mapped to null, an empty
        /// list for no rows and null only after a logged error.
        /// </summary>
        public List<object> getDataObjectPostgreSQL(string query, string connectionString)
        {
            try
            {
                List<object> objectData = new List<object>();
                using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(query, connection))
                    {
                        using (NpgsqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                IDictionary<string, object> expando = new ExpandoObject();

                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    var propertyName = reader.GetName(i);
                                    var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    expando[propertyName] = value;
                                }

                                objectData.Add(expando);
                            }
                        }
                    }
                    connection.Close();
                }
                return objectData;
            }
            catch (Exception ex)
            {
                Log.Error("getDataObjectPostgreSQL: " + ex.ToString());
            }
            return null;
        }

    }
}
