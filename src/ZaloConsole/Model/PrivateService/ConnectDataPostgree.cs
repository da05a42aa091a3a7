/*
 * Reads and writes the PostgreSQL tables and functions that hold official-account tokens, ticket
 * message markers, chat links and incoming webhook messages, using Npgsql. Most public methods
 * first check their key input, then open a fresh connection from the connection string the caller
 * passes, bind each value through AddTextParameter, run one statement, and map the first row or
 * all rows into a return value. No state is kept between calls, so the methods can be called in
 * any order. The only link between them is the data: rows InsertWebhookZalo writes to
 * zalo_message_webhook are the rows GetMessageWithIdMessageFromDB later reads by final_message_id.
 * Exceptions never reach the caller. Each method logs through Serilog and returns its default
 * (empty string, 0, false, an empty object or an empty list), so callers cannot tell a failure
 * from a missing row.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;


namespace ZaloConsole.Model.PrivateService
{
    /// <summary>
    /// The class has no fields, and only GetInformationTokenZalo and UpdateOaToken are instance
    /// methods. A new instance therefore carries no state, and the static members need none.
    /// </summary>
    public class ConnectDataPostgree
    {
        /// <summary>
        /// Binds a value as an untyped parameter. NpgsqlDbType.Unknown sends the value as text and
        /// lets PostgreSQL infer its type from where the placeholder sits, so this one helper
        /// serves text, timestamp and other columns as long as the text converts. A null value is
        /// sent as an empty string rather than SQL NULL, so no parameter bound in this class is
        /// ever NULL.
        /// </summary>
        private static void AddTextParameter(Npgsql.NpgsqlCommand command, string name, string value)
        {
            command.Parameters.Add(new Npgsql.NpgsqlParameter(name, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = value ?? "" });
        }

        /// <summary>
        /// Looks up the zalo_oa row for app_id and copies only app_id, refresh_token and secret_key
        /// into the result. The other fields keep whatever a fresh Information_token_zalo_oa holds.
        /// An empty or null app_id skips the query and returns that fresh object, and so do a
        /// missing row and any exception.
        /// </summary>
        public Information_token_zalo_oa GetInformationTokenZalo(string app_id, string connect_database)
        {
            Information_token_zalo_oa result = new Information_token_zalo_oa();
            try
            {
                if (!string.IsNullOrEmpty(app_id))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
        SELECT stt, oa_id, app_id, update_time, access_token, refresh_token, 
               secret_key
          FROM public.zalo_oa where app_id = @app_id;

         ";
         
                    // Each call opens its own connection, and the using block disposes it when the
                    // block ends, so nothing is held open between calls.
                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(connect_database))
                    {
                        // A newly constructed connection starts closed, so this check always leads
                        // to Open here.
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            // CommandTimeout is counted in seconds.
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "app_id", app_id);
                            // Fill runs the command and buffers every returned row into RS_Detail,
                            // which is why the table can still be read after the connection is
                            // closed below.
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    // The query has no ORDER BY, so if several rows share an app_id, the row used
                    // is whichever the server returns first. Column indexes follow the SELECT
                    // list: 2 is app_id, 5 is refresh_token and 6 is secret_key.
                    if (RS_Detail.Rows.Count > 0)
                    {
                        result.app_id = RS_Detail.Rows[0][2].ToString();
                        result.refresh_token = RS_Detail.Rows[0][5].ToString();
                        result.secret_key = RS_Detail.Rows[0][6].ToString();
                    }
                    else
                    {
                        Log.Error("GetInformationTokenZalo --> Not found information token with app_id: " + app_id);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetInformationTokenZalo --> ERROR --> EXCEPTION --> Message: " + ex.Message + " --> with app_id: " + app_id);
            }
            return result;
        }

        /// <summary>
        /// Returns id_message_max from the most recently updated fd_message_ticket row for
        /// id_ticket. It returns 0 when id_ticket is empty, when no row matches, or when anything
        /// throws.
        /// </summary>
        public static long GetMaxMessageIdOfTicket(string id_ticket, string DataConnect_string)
        {
            long result = 0;
            try
            {
                if (!string.IsNullOrEmpty(id_ticket))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
        SELECT id_ticket, id_message_max
          FROM public.fd_message_ticket where id_ticket = @id_ticket order by update_time desc
        ;

         ";
 
                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "id_ticket", id_ticket);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    if (RS_Detail.Rows.Count > 0)
                    {
                        // Reading through ToString turns a DBNull into an empty string.
                        // Convert.ToInt64("") throws FormatException, which the catch logs,
                        // leaving result at 0. A stored value of 1234 yields 1234L.
                        result = Convert.ToInt64(RS_Detail.Rows[0][1].ToString());
                    }
                    else
                    {
                        // A missing row is logged at Information level, unlike the not-found cases
                        // of the token lookups, and result stays 0.
                        Log.Information("GetMaxMessageIdOfTicket --> Not found information token with id_ticket: " + id_ticket);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetMaxMessageIdOfTicket --> ERROR --> EXCEPTION --> Message: " + ex.Message + " --> with id_ticket: " + id_ticket);
            }
            return result;
        }

        /// <summary>
        /// Overwrites access_token and refresh_token on every zalo_oa row with this app_id and
        /// stamps update_time with the server's now(). If no row matches, nothing is inserted and
        /// PostgreSQL reports no error. The method returns nothing, so a failed or empty update is
        /// visible only in the log.
        /// </summary>
        public void UpdateOaToken(string app_id, string refresh_token, string access_token, string connect_database)
        {
            try
            {
                if (!string.IsNullOrEmpty(app_id))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_update = @"
        UPDATE public.zalo_oa
           SET  update_time=now(), access_token=@access_token, refresh_token=@refresh_token 
         WHERE app_id = @app_id;

         ";
    
                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(connect_database))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_update;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "access_token", access_token);
                            AddTextParameter(command, "refresh_token", refresh_token);
                            AddTextParameter(command, "app_id", app_id);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            // Fill is what executes the UPDATE. A statement that returns no rows
                            // leaves RS_Detail empty, and the table is not read afterwards.
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateOaToken --> INPUT --> app_id,: " + app_id + " --> ERROR --> EXCEPTION --> Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the ticket and message to the insert_message function. It returns true only when
        /// the second comma-separated part of the first column of the first result row is exactly
        /// "new". Every other outcome returns false, including an empty id_ticket, no rows, a
        /// result without a comma, and any exception.
        /// </summary>
        public static bool CheckActionMessageFromFreshdeskV2(string id_ticket, string message, string DataConnect_string)
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(id_ticket))
                {
                    DataTable RS_Detail = new DataTable();
                    // Parsing through Int64 normalises the ticket id, so "00042" is sent as "42".
                    // A non-numeric id such as "A42" throws FormatException here, and the method
                    // returns false.
                    string ticket_number = Convert.ToInt64(id_ticket).ToString();
                    // A null message throws at this line and ends in the catch, so the method
                    // returns false without calling the database.
                    string message_value = message.Replace("'", "\"\"");
                    string sttquery_select = @"
        select * from public.insert_message(@id_ticket,@message);

         ";

                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "id_ticket", ticket_number);
                            AddTextParameter(command, "message", message_value);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        // The Contains check guarantees that Split yields at least two parts, so
                        // values[1] exists. With a comma pattern, Regex.Split behaves like a plain
                        // comma split. For a result of "17,new" the method returns true,
                        // "17,new,x" also returns true because only the second part is compared,
                        // and "17,seen" returns false.
                        if (!string.IsNullOrEmpty(rs_query) && rs_query.Contains(","))
                        {
                            string[] values = System.Text.RegularExpressions.Regex.Split(rs_query, ",");
                            string action_status = values[1];
                            if (!string.IsNullOrEmpty(action_status) && action_status == "new")
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckActionMessageFromFreshdeskV2 --> INPUT --> id_ticket: " + id_ticket + " --> ERROR --> EXCEPTION --> Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Calls insert_message_last_of_ticket with the ticket and message id and returns the first
        /// column of the first row as text. It returns "" when id_ticket is empty, when the
        /// function gives no row or an empty value, or when anything throws. The text is logged but
        /// not interpreted here, so callers receive it as the function produced it.
        /// </summary>
        public static string InsertOrUpdateMaxIdMessageOfTicket(string id_ticket, string id_message, string DataConnect_string)
        {
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(id_ticket))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
        select * from public.insert_message_last_of_ticket(@id_ticket,@id_message);

         ";

                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "id_ticket", id_ticket);
                            AddTextParameter(command, "id_message", id_message);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        // A NULL result reads as "" through ToString, so it is treated the same as
                        // no row and leaves result empty.
                        if (!string.IsNullOrEmpty(rs_query))
                        {
                            Log.Information($"InsertOrUpdateMaxIdMessageOfTicket --> id_ticket: {id_ticket}, id_message: {id_message} --> result: {rs_query}");
                            result = rs_query;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"InsertOrUpdateMaxIdMessageOfTicket --> id_ticket: {id_ticket}, id_message: {id_message} --> ERROR --> EXCEPTION --> Message: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Inserts one social_chat row linking a conversation and interaction id to a channel, app
        /// and user. start_time_no comes from this machine's clock. No input is checked, so null
        /// arguments are stored as empty strings through AddTextParameter. Any database error is
        /// only logged, and the void return gives the caller no signal.
        /// </summary>
        public static void PostgreeInsertFreshChatIdV2(string conversation_id, string interaction_id, string channel_id, string app_id, string user_id, string connect_string)
        {
            try
            {
                Log.Information("PostgreeInsertFreshChatIdV2 --> INPUT --> conversation_id: " + conversation_id + ", interaction_id: " + interaction_id);
                using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(connect_string))
                {
                    // Unlike the other methods, this one opens the connection unconditionally,
                    // attaches a separately created command, and runs ExecuteNonQuery instead of
                    // filling a table.
                    connection.Open();
                    string queryString = @"INSERT INTO public.social_chat(id_converstation, id_interaction, start_time_no, channel_id, app_id, user_id) VALUES (@conversation_id, @interaction_id, @start_time_no,@channel_id,@app_id,@user_id)";
                    Log.Information("PostgreeInsertFreshChatIdV2 --> sql_query: " + queryString);

                    using (Npgsql.NpgsqlCommand insertCommand = new Npgsql.NpgsqlCommand())
                    {
                        insertCommand.Connection = connection;
                        insertCommand.CommandText = queryString;
                        AddTextParameter(insertCommand, "conversation_id", conversation_id);
                        AddTextParameter(insertCommand, "interaction_id", interaction_id);
                        // The timestamp is built in .NET from DateTime.Now, so it reflects the
                        // local time zone of the process running this code. It is sent as text in
                        // the form yyyy-MM-dd HH:mm:ss and converted by the database to the
                        // column's type through the Unknown parameter type.
                        AddTextParameter(insertCommand, "start_time_no", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        AddTextParameter(insertCommand, "channel_id", channel_id);
                        AddTextParameter(insertCommand, "app_id", app_id);
                        AddTextParameter(insertCommand, "user_id", user_id);
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"PostgreeInsertFreshChatIdV2 --> INPUT --> conversation_id: {conversation_id}, interaction_id: {interaction_id} --> ERROR --> EXCEPTION --> Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Records a reply result through omni_channel_zalo_insert_result_reply_zalo and returns
        /// the function's text. An empty message id skips the call, and result_reply may be empty
        /// because the helper sends "" for null.
        /// </summary>
        public static string InsertZaloResultReply(string id_message, string result_reply, string DataConnect_string)
        {
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(id_message))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
        SELECT public.omni_channel_zalo_insert_result_reply_zalo(
            @id_message,
            @result_reply
        );

         ";

                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "id_message", id_message);
                            AddTextParameter(command, "result_reply", result_reply);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    // Only a non-empty first value of the first row is returned. A NULL result
                    // reads as "" and leaves result empty, the same value a skipped call or an
                    // exception produces.
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        if (!string.IsNullOrEmpty(rs_query))
                        {
                            Log.Information($"InsertZaloResultReply --> id_message: {id_message}, result_reply: {result_reply} --> result: {rs_query}");
                            result = rs_query;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"InsertZaloResultReply -->  id_message: {id_message}, result_reply: {result_reply} --> ERROR --> EXCEPTION --> Message: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Asks omni_channel_zalo_check_id_message about id_message and returns true when the
        /// returned text contains "existed". An empty id, no row, an empty or NULL result, and an
        /// exception all return false.
        /// </summary>
        public static bool CheckIdMessageZaloReplyFromJogetExisted(string id_message, string DataConnect_string)
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(id_message))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
SELECT public.omni_channel_zalo_check_id_message(
    @id_message
);

                           
 ";

                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "id_message", id_message);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        if (!string.IsNullOrEmpty(rs_query))
                        {
                            Log.Information("CheckIdMessageZaloReplyFromJogetExisted --> id_message: " + id_message + ", --> result: " + rs_query);
                            // This is a substring test, not equality, so any answer from the
                            // function that includes the characters "existed" counts as a hit.
                            if (rs_query.Contains("existed"))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckIdMessageZaloReplyFromJogetExisted -->  id_message: " + id_message + " --> ERROR --> EXCEPTION --> Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Fetches the zalo_oa row for oa_id with the newest update_time and copies oa_id, app_id,
        /// access_token, refresh_token and secret_key. The selected stt and update_time values are
        /// not copied; update_time only drives the ordering.
        /// </summary>
        public static Information_token_zalo_oa_data GetInformationOaWithUserId(string oa_id, string DataConnect_string)
        {
            Information_token_zalo_oa_data result = new Information_token_zalo_oa_data();
            try
            {
                if (!string.IsNullOrEmpty(oa_id))
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
        SELECT stt, oa_id, app_id, update_time, access_token, refresh_token, 
               secret_key
          FROM public.zalo_oa where oa_id = @oa_id order by update_time desc limit 1    

         ";
                   

                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "oa_id", oa_id);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string values = RS_Detail.Rows[0][1].ToString();
                        // Fields are copied only when the row's oa_id column is non-empty.
                        // Otherwise the caller gets the fresh object with no log line, because the
                        // not-found branch below runs only when there are no rows at all.
                        if (!string.IsNullOrEmpty(values))
                        {
                            Log.Information("GetInformationOaWithUserId --> id_message: " + oa_id + ", --> result: " + values);
                            result.oa_id = RS_Detail.Rows[0][1].ToString();
                            result.app_id = RS_Detail.Rows[0][2].ToString();
                            result.access_token = RS_Detail.Rows[0][4].ToString();
                            result.refresh_token = RS_Detail.Rows[0][5].ToString();
                            result.secret_key = RS_Detail.Rows[0][6].ToString();
                        }
                    }
                    else
                    {
                        Log.Error("GetInformationOaWithUserId --> Not found information token with id_ticket: " + oa_id);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetInformationOaWithUserId --> ERROR --> EXCEPTION --> Message: " + ex.Message + " --> with id_ticket: " + oa_id);
            }
            return result;
        }


        /// <summary>
        /// Returns the zalo_oa row flagged notification_private = true with the newest update_time,
        /// mapped by the same column indexes as GetInformationOaWithUserId. Because of limit 1,
        /// only one account comes back even when several are flagged. time_expires_in and
        /// notification_private are selected but not copied.
        /// </summary>
        public static Information_token_zalo_oa_data GetInformationZaloOaNotification(string DataConnect_string)
        {
            Information_token_zalo_oa_data result = new Information_token_zalo_oa_data();
            try
            {
                // This method takes no key, so there is no input check, and the query always runs.
                DataTable RS_Detail = new DataTable();
                string sttquery_select = @"
        SELECT stt, oa_id, app_id, update_time, access_token, refresh_token, 
               secret_key, time_expires_in, notification_private
          FROM public.zalo_oa
          where notification_private = true order by update_time desc limit 1    

         ";
                   

                using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                {
                    if (connection.State != System.Data.ConnectionState.Open)
                        connection.Open();
                    using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                    {
                        command.CommandTimeout = 100000000;
                        command.CommandText = sttquery_select;
                        command.CommandType = System.Data.CommandType.Text;
                        Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                        da.Fill(RS_Detail);
                    }
                    if (connection.State != System.Data.ConnectionState.Closed)
                        connection.Close();
                }
                if (RS_Detail.Rows.Count > 0)
                {
                    string values = RS_Detail.Rows[0][1].ToString();
                    if (!string.IsNullOrEmpty(values))
                    {
                        Log.Information("GetInformationZaloOaNotification --> result: " + values);
                        result.oa_id = RS_Detail.Rows[0][1].ToString();
                        result.app_id = RS_Detail.Rows[0][2].ToString();
                        result.access_token = RS_Detail.Rows[0][4].ToString();
                        result.refresh_token = RS_Detail.Rows[0][5].ToString();
                        result.secret_key = RS_Detail.Rows[0][6].ToString();
                    }
                }
                else
                {
                    Log.Error("GetInformationZaloOaNotification --> Not found information token zalooa notification");
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetInformationZaloOaNotification --> ERROR --> EXCEPTION --> Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Maps every zalo_oa row into its own Information_token_zalo_oa_data, in whatever order
        /// the server returns them, since the query has no ORDER BY. An empty table and a failed
        /// query both yield an empty list rather than null.
        /// </summary>
        public static List<Information_token_zalo_oa_data> GetListInformationOa(string DataConnect_string)
        {
            List<Information_token_zalo_oa_data> result = new List<Information_token_zalo_oa_data>();
            try
            {
                DataTable RS_Detail = new DataTable();
                string sttquery_select = @"
        SELECT stt, oa_id, app_id, update_time, access_token, refresh_token, 
               secret_key
          FROM public.zalo_oa;   

         ";

                using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                {
                    if (connection.State != System.Data.ConnectionState.Open)
                        connection.Open();
                    using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                    {
                        command.CommandTimeout = 100000000;
                        command.CommandText = sttquery_select;
                        command.CommandType = System.Data.CommandType.Text;
                        Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                        da.Fill(RS_Detail);
                    }
                    if (connection.State != System.Data.ConnectionState.Closed)
                        connection.Close();
                }
                if (RS_Detail.Rows.Count > 0)
                {
                    // Column indexes match the SELECT list: 1 is oa_id, 2 app_id, 4 access_token,
                    // 5 refresh_token and 6 secret_key. Column 3, update_time, is skipped.
                    for(int i=0;i< RS_Detail.Rows.Count; i++)
                    {
                        Information_token_zalo_oa_data row = new Information_token_zalo_oa_data();
                        row.oa_id = RS_Detail.Rows[i][1].ToString();
                        row.app_id = RS_Detail.Rows[i][2].ToString();
                        row.access_token = RS_Detail.Rows[i][4].ToString();
                        row.refresh_token = RS_Detail.Rows[i][5].ToString();
                        row.secret_key = RS_Detail.Rows[i][6].ToString();
                        result.Add(row);
                    }
                }
                else
                {
                    Log.Error("GetInformationOaWithUserId --> Not found information token ");
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetInformationOaWithUserId --> ERROR --> EXCEPTION --> Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Hands all five token fields to omni_channel_zalo_insert_or_update_oa_token and returns
        /// the function's text result. It returns "" for a null object, no row, an empty result, or
        /// an exception. Any field the caller left null reaches the function as "" rather than
        /// NULL.
        /// </summary>
        public static string InsertUpdateOaToken(Information_token_zalo_oa_data information_oa, string DataConnect_string)
        {
            string result = "";
            try
            {
                if (information_oa != null)
                {
                    DataTable RS_Detail = new DataTable();
                    string sttquery_select = @"
        SELECT public.omni_channel_zalo_insert_or_update_oa_token(
            @oa_id,
            @app_id,
            @access_token,
            @refresh_token,
            @secret_key
        );


         ";

                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "oa_id", information_oa.oa_id);
                            AddTextParameter(command, "app_id", information_oa.app_id);
                            AddTextParameter(command, "access_token", information_oa.access_token);
                            AddTextParameter(command, "refresh_token", information_oa.refresh_token);
                            AddTextParameter(command, "secret_key", information_oa.secret_key);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    // The function's answer is logged with the oa_id and passed back unchanged, so
                    // callers decide what its text means.
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        if (!string.IsNullOrEmpty(rs_query))
                        {
                            Log.Information("InsertUpdateOaToken --> information_oa.oa_id: "+ information_oa.oa_id + " --> result: " + rs_query);
                            result = rs_query;
                        }
                    }
                }
                else
                {
                    Log.Error("InsertUpdateOaToken --> ERROR --> information_oa is null");
                }
            }
            catch (Exception ex)
            {
                Log.Error("InsertUpdateOaToken --> EXCEPTION --> Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the newest zalo_message_webhook row whose final_message_id matches, as one JSON
        /// object text whose keys are the table's column names. Rows written by InsertWebhookZalo
        /// are found here, because that method stores the message msg_id in final_message_id and
        /// stamps final_update_time, which orders the matches.
        /// </summary>
        public static string GetMessageWithIdMessageFromDB(string message_id, string DataConnect_string)
        {
            string result = "";
            try
            {
                Log.Information("GetMessageWithIdMessageFromDB --> message_id: " + message_id);
                if (!string.IsNullOrEmpty(message_id))
                {
                    // Wrapping the subquery as d lets row_to_json turn the whole row into a single
                    // text column, so the code only needs to read column 0 of row 0.
                    string sttquery_select = @"
 select  row_to_json(d)  from (
SELECT * FROM public.zalo_message_webhook where final_message_id = @message_id order by final_update_time desc limit 1 
) d ;";
                   
                    DataTable RS_Detail = new DataTable();
                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = sttquery_select;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "message_id", message_id);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    Log.Information("GetMessageWithIdMessageFromDB --> query_string: " + sttquery_select);
                    // When nothing matches, the subquery is empty and so is the outer select. The
                    // method then logs an error and returns "".
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        Log.Information("GetMessageWithIdMessageFromDB --> query_string: " + sttquery_select + " --> kq_query_database: " + rs_query);
                        result = rs_query;
                    }
                    else
                    {
                        Log.Error("GetMessageWithIdMessageFromDB --> Not found information token ");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetMessageWithIdMessageFromDB -->  ERROR --> EXCEPTION --> Message: " + ex.Message + " --> with message_id: " + message_id);
            }
            return result;
        }


        /// <summary>
        /// Stores one webhook event as a zalo_message_webhook row and returns "OK" once the insert
        /// runs without throwing. A null data_zalo, an empty event_name, or an exception returns
        /// "". Missing sender, recipient or message parts are stored as empty strings, and missing
        /// attachments as "[]".
        /// </summary>
        public static string InsertWebhookZalo(BrivoLix.Models.PrivateService.Data_Zalo data_zalo, string DataConnect_string)
        {
            string result = "";
            try
            {
                if (data_zalo != null)
                {
                    if (!string.IsNullOrEmpty(data_zalo.event_name))
                    {
                        string message_quote_msg_id = "";
                        string message_attachments = "[]";
                        string sender_id = "";
                        string recipient_id = "";
                        string message_text = "";
                        string final_oa_id  = "";
                        string final_user_id = "";

                        // The event name decides which side is the official account. If the name
                        // contains "user_send", as "user_send_text" would, the sender is the user
                        // and the recipient is the OA. For any other name the roles are reversed.
                        // The null-conditional reads leave a side null when it is missing, and
                        // AddTextParameter later stores that as "".
                        if (data_zalo.event_name.Contains("user_send"))
                        {
                            final_oa_id = data_zalo.recipient?.id;
                            final_user_id = data_zalo.sender?.id;
                        }
                        else
                        {
                            final_user_id = data_zalo.recipient?.id;
                            final_oa_id = data_zalo.sender?.id;
                        }
                        // sender_id and recipient_id keep the raw direction of the event, while
                        // final_user_id and final_oa_id above are sorted by role. Both pairs are
                        // written to the row.
                        if (data_zalo.sender != null && !string.IsNullOrEmpty(data_zalo.sender.id))
                        {
                            sender_id = data_zalo.sender.id;
                        }
                        if (data_zalo.recipient != null && !string.IsNullOrEmpty(data_zalo.recipient.id))
                        {
                            recipient_id = data_zalo.recipient.id;
                        }
                        if (data_zalo.message != null)
                        {
                            if (!string.IsNullOrEmpty(data_zalo.message.quote_msg_id))
                            {
                                message_quote_msg_id = data_zalo.message.quote_msg_id;
                            }
                            // Attachments are stored as JSON text. The default "[]" stands for no
                            // attachments, and otherwise Json.NET serialises the attachment
                            // objects as given.
                            if (data_zalo.message.attachments != null)
                            {
                                message_attachments = JsonConvert.SerializeObject(data_zalo.message.attachments);
                            }
                            if (!string.IsNullOrEmpty(data_zalo.message.text))
                            {
                                message_text = data_zalo.message.text;
                            }
                        }
                        else
                        {
                            // With no message, the row is still inserted, with empty text, quote
                            // id and message ids and "[]" as attachments.
                            Log.Error("InsertWebhookZalo --> data_zalo.message is null");
                        }
                        DataTable RS_Detail = new DataTable();
                        // final_update_time is computed by the database as the current UTC time
                        // plus a fixed seven hours. message_msg_id and final_message_id receive
                        // the same msg_id value.
                        string query = @"
INSERT INTO public.zalo_message_webhook(
             event_name, app_id, sender_id, recipient_id, message_quote_msg_id, 
            message_attachments, message_text, message_msg_id, final_message_id, 
            final_user_id, final_oa_id, final_update_time)
    VALUES ( @event_name, @app_id, @sender_id, @recipient_id, @message_quote_msg_id,@message_attachments,
            @message_text,@message_msg_id, @final_message_id, 
            @final_user_id, @final_oa_id, timezone('utc',now()) + '7 hours'::interval);
                     
 ";


                        using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                        {
                            if (connection.State != System.Data.ConnectionState.Open)
                                connection.Open();
                            using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                            {
                                command.CommandTimeout = 100000000;
                                command.CommandText = query;
                                command.CommandType = System.Data.CommandType.Text;
                                AddTextParameter(command, "event_name", data_zalo.event_name);
                                AddTextParameter(command, "app_id", data_zalo.app_id);
                                AddTextParameter(command, "sender_id", sender_id);
                                AddTextParameter(command, "recipient_id", recipient_id);
                                AddTextParameter(command, "message_quote_msg_id", message_quote_msg_id);
                                AddTextParameter(command, "message_attachments", message_attachments);
                                AddTextParameter(command, "message_text", message_text);
                                AddTextParameter(command, "message_msg_id", data_zalo.message?.msg_id);
                                AddTextParameter(command, "final_message_id", data_zalo.message?.msg_id);
                                AddTextParameter(command, "final_user_id", final_user_id);
                                AddTextParameter(command, "final_oa_id", final_oa_id);
                                Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                                da.Fill(RS_Detail);
                                // result is set only after Fill returns, so a failed insert leaves
                                // it empty. The catch logs the whole data_zalo as JSON together
                                // with the error.
                                result = "OK";
                            }
                            if (connection.State != System.Data.ConnectionState.Closed)
                                connection.Close();
                        }
                    }
                    else
                    {
                        Log.Error("InsertWebhookZalo --> data_zalo.event_name is null or empty");
                    }
                }
                else
                {
                    Log.Error("InsertWebhookZalo --> data_zalo is null");
                }
            }
            catch (Exception ex)
            {
                Log.Error("InsertWebhookZalo --> INPUT --> data_zalo: " + JsonConvert.SerializeObject(data_zalo) + " --> ERROR --> EXCEPTION --> Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Calls omni_channel_zalo_get_id_message for a user and OA pair and returns the third
        /// comma-separated part of its text result. For a result of "a,b,c" it returns "c". A
        /// result of "a,b" has too few parts and returns "" with an error log. A result without
        /// commas, an empty result, and an empty id of either kind also return "".
        /// </summary>
        public static string GetIdMessageWithUserId(string id_user, string id_oa, string DataConnect_string)
        {
            string result = "";
            try
            {
                Log.Information("GetIdMessageWithUserId --> INPUT -> id_user: " + id_user + ", id_oa: " + id_oa);
                if (!string.IsNullOrEmpty(id_user) && !string.IsNullOrEmpty(id_oa))
                {
                    DataTable RS_Detail = new DataTable();
                    string query = @"
SELECT public.omni_channel_zalo_get_id_message(
    @id_user,@id_oa
);

                           
 ";
                    using (Npgsql.NpgsqlConnection connection = new Npgsql.NpgsqlConnection(DataConnect_string))
                    {
                        if (connection.State != System.Data.ConnectionState.Open)
                            connection.Open();
                        using (Npgsql.NpgsqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 100000000;
                            command.CommandText = query;
                            command.CommandType = System.Data.CommandType.Text;
                            AddTextParameter(command, "id_user", id_user);
                            AddTextParameter(command, "id_oa", id_oa);
                            Npgsql.NpgsqlDataAdapter da = new Npgsql.NpgsqlDataAdapter(command);
                            da.Fill(RS_Detail);
                        }
                        if (connection.State != System.Data.ConnectionState.Closed)
                            connection.Close();
                    }
                    if (RS_Detail.Rows.Count > 0)
                    {
                        string rs_query = RS_Detail.Rows[0][0].ToString();
                        if (!string.IsNullOrEmpty(rs_query))
                        {
                            Log.Information($"GetIdMessageWithUserId --> id_user: {id_user}, id_oa: {id_oa}, query_string: {query} --> result: {rs_query}");
                            if (rs_query.Contains(","))
                            {
                                // Parts are split at every comma in the text, so index 2 is
                                // whatever lies between the second and third comma. For "a,b,c,d"
                                // that is "c".
                                string[] values = rs_query.Split(',');
                                if (values.Length > 2)
                                {
                                    result = values[2];
                                }
                                else
                                {
                                    Log.Error("GetIdMessageWithUserId --> kq_query_database error result with kq_query_database: " + rs_query + "  --> query_string: " + query);
                                }
                            }
                            else
                            {
                                Log.Error("GetIdMessageWithUserId --> kq_query_database not data with --> query_string: " + query);
                            }
                        }
                    }
                }
                else
                {
                    Log.Error("GetIdMessageWithUserId --> ERROR --> id_user/id_oa is null or empty");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetIdMessageWithUserId --> id_user: {id_user}, id_oa: {id_oa} --> ERROR --> EXCEPTION --> Message: {ex.Message}");
            }
            return result;
        }
    }
}
