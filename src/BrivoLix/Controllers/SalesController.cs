/*
 * Exposes authenticated POST endpoints under api/sales and api/map that publish messages to
 * queues, read contact, SMS, social and template-code data from databases, relay query strings to
 * a remote API rooted at the Map:URL setting, and run stored queries chosen by a code against
 * MySQL, Oracle or PostgreSQL. Every POST action follows the same pattern: add CORS headers,
 * compare the Authorization header with a Basic credential built from the Authorization_Sales
 * settings, log the input, then build Configure_RabbitMQ, DatabaseConfigure or QuanLy helpers from
 * the injected configuration for that one request. A bad credential yields 401 with error "2", an
 * exception yields 500 with error "3", and an authorized request that finds nothing yields a 403,
 * 500 or 503 error. Nothing is shared between requests except the configuration.
 */
using ValreTor.Models.Sales;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Xabe.FFmpeg;
using System.Security.Claims;
using Newtonsoft.Json;
using SoapCore;
using BrivoLix.Models.Contact;
using BrivoLix.Models.Core;
using BrivoLix.Models.Sales;
using System.Net.Http;

using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Serilog;
using System.Security;
using System.Threading.Tasks;
using System.Web;

namespace BrivoLix.Controllers
{
    /// <summary>
    /// The only state is the configuration. Each action constructs its own helper objects instead
    /// of receiving them through injection.
    /// </summary>
    public class SalesController : Controller
    {
        /// <summary>
        /// Supplies the credential pair for the Basic check, the notification queue name and the
        /// Map:URL base. It is also passed into every helper constructor.
        /// </summary>
        public IConfiguration Configuration { get; }
        public SalesController(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        /// <summary>
        /// Unlike the API actions, this action makes no Authorization check and sets no CORS
        /// headers.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }



        /// <summary>
        /// Publishes data.data to the queue named by data.name. The same second argument receives
        /// the RabbitMQ:QueueNotification setting in Social, which shows it is the queue name. A
        /// successful publish returns an empty 200.
        /// </summary>
        [Route("api/sales/queue")]
        [HttpPost]
        public async Task<IActionResult> sendQueue([FromBody] SendQueue data)
        {
            // The headers are added before the try, so they are present on every response from
            // this action, including the 401 and the 500.
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                // The header must equal the whole expected string exactly, including the "Basic "
                // prefix and its case. For example, username "a" and password "b" give "Basic
                // YTpi". A missing header or extra whitespace does not match and falls through to
                // the 401.
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("sendQueue: json=" + JsonConvert.SerializeObject(data));
                    Configure_RabbitMQ rb = new Configure_RabbitMQ(Configuration);
                    await rb.SendMessageAsync(data.data, data.name, 0);
                    return Ok();
                }

                Log.Error("sendQueue: Authorization invalid");
                // Error code "2" marks an authorization failure throughout this controller.
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("sendQueue: " + ex.ToString());
                // Any exception, including one from the publish, becomes a 500 with error code
                // "3". The details appear only in the log.
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }


        }

        /// <summary>
        /// Sends an arbitrary JSON body to a queue chosen per call. The name parameter is not
        /// marked [FromBody], so it binds from route, query or form values rather than from the
        /// body.
        /// </summary>
        [Route("api/sales/queue/name")]
        [HttpPost]
        public async Task<IActionResult> sendQueue_name([FromBody] object data, string name)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("sendQueue: name=" + name + "; json=" + JsonConvert.SerializeObject(data));
                    Configure_RabbitMQ rb = new Configure_RabbitMQ(Configuration);
                    // The bound body object is turned back into JSON text, and that string is the
                    // payload handed to SendMessageAsync.
                    string _data = JsonConvert.SerializeObject(data);
                    await rb.SendMessageAsync(_data, name, 0);
                    return Ok();
                }

                Log.Error("sendQueue: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("sendQueue: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }


        }

        /// <summary>
        /// Passes the whole list, serialized as JSON text, to db.getContact in one call and returns
        /// that method's string unchanged.
        /// </summary>
        [Route("api/sales/contact")]
        [HttpPost]
        public async Task<IActionResult> getContactInfo([FromBody] List<DataContact> data)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    string _data = JsonConvert.SerializeObject(data);
                    Log.Warning("getContactInfo: json=" + _data);
                    // An empty list returns 503 before any database work. A null body serializes
                    // to "null" first, then fails on Count, and the catch turns that into a 500.
                    if (data.Count <= 0) return StatusCode(503, new _ERROR("4", "Not found."));
                    DatabaseConfigure db = new DatabaseConfigure(Configuration);
                    string result = db.getContact(_data);
                    // An empty or null result from getContact is also reported as 503 "Not found",
                    // the same as an empty input.
                    if (!string.IsNullOrEmpty(result)) return Ok(result);
                    return StatusCode(503, new _ERROR("4", "Not found."));
                }
                Log.Error("getContactInfo: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("getContactInfo: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
        }

        /// <summary>
        /// Sends one SMS through QuanLy.sendSMSAsync with an empty second argument. Both success
        /// and failure return 200, with the outcome carried in flag and the request's id echoed
        /// back.
        /// </summary>
        [Route("api/sales/sms")]
        [HttpPost]
        public async Task<IActionResult> sms([FromBody] SET_SMS data)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("sms: json=" + JsonConvert.SerializeObject(data));
                    QuanLy quanly = new QuanLy(Configuration);
                    bool flag = await quanly.sendSMSAsync(data, "");
                    return Ok(new { id = data.id, flag = flag });
                }
                Log.Error("sms: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("sms: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
        }

        /// <summary>
        /// Loads a stored SMS by data.id and sends it to data.url with data.token. The sender value
        /// comes from data.from.
        /// </summary>
        [Route("api/sales/sms/run")]
        [HttpPost]
        public async Task<IActionResult> sms_run([FromBody] IN_SMS data)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("sms_run: json=" + JsonConvert.SerializeObject(data));
                    QuanLy quanly = new QuanLy(Configuration);
                    DatabaseConfigure db = new DatabaseConfigure(Configuration);
                    // getSms returns JSON text. An empty or null result skips sending and ends at
                    // the 403 after the try.
                    string _sms = db.getSms(data.id);
                    Log.Warning(_sms);
                    if (!string.IsNullOrEmpty(_sms))
                    {
                        SMS sms = JsonConvert.DeserializeObject<SMS>(_sms);
                        // A stored record without a phone or text is not sent and also ends at
                        // that 403.
                        if (!string.IsNullOrEmpty(sms.phone) && !string.IsNullOrEmpty(sms.text))
                        {
                            // The constructor takes its arguments by position: the phone first,
                            // data.from fourth and the stored text fifth. The other slots get
                            // empty strings, 1 or 0.
                            SET_SMS_HTC json = new SET_SMS_HTC(sms.phone, "", 1, data.from, sms.text, "", "", 0, "");
                            bool flag = await quanly.sendSMS_HTC(data.url, data.token, json);
                            Log.Information($"sms_run send phone={sms.phone} status={flag}.");
                            return Ok(new { flag = flag });
                        }

                    }
                }
                else
                {
                    Log.Error("sms_run: Authorization invalid");
                    return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
                }
            }
            catch (Exception ex)
            {
                Log.Error("sms_run: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
            // Reached only by authorized requests that found nothing to send. The unauthorized and
            // exception paths return earlier.
            return StatusCode(403, new _ERROR("4", "The server understood the request, but is refusing to fulfil it."));
        }

        /// <summary>
        /// Runs db.sys_sync_social on the input. A non-empty result is published to the
        /// notification queue and also returned as the response body.
        /// </summary>
        [Route("api/sales/social")]
        [HttpPost]
        public async Task<IActionResult> Social([FromBody] IN_Social data)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("Social: json=" + JsonConvert.SerializeObject(data));
                    DatabaseConfigure db = new DatabaseConfigure(Configuration);
                    Configure_RabbitMQ rb = new Configure_RabbitMQ(Configuration);
                    string rs = db.sys_sync_social(data);
                    if (!string.IsNullOrEmpty(rs))
                    {
                        // The publish happens after the database sync has already run. If
                        // SendMessageAsync throws, the caller gets a 500 even though the sync took
                        // place.
                        await rb.SendMessageAsync(rs, Configuration["RabbitMQ:QueueNotification"], 0);
                        Log.Information("Push RabbitMQ Json: " + rs);
                        return Ok(rs);
                    }
                    Log.Warning("Social: fail");
                    // An empty result from sys_sync_social is reported as 403 with error code "4".
                    return StatusCode(403, new _ERROR("4", "The server understood the request, but is refusing to fulfil it."));
                }

                Log.Error("Social: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("Social: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
        }



        /// <summary>
        /// Resolves the template codes for a set of brands into two JSON objects: KH, filled from
        /// data.kh, and Ticket, filled from data.ticket. Codes of type SelectBox then have their
        /// raw values swapped for looked-up ones.
        /// </summary>
        [Route("api/sales/code")]
        [HttpPost]
        public async Task<IActionResult> getCodeEmail([FromBody] IN_CodeEmail data)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("Social: json=" + JsonConvert.SerializeObject(data));
                    OUT_CodeEmail output = new OUT_CodeEmail();
                    DatabaseConfigure db = new DatabaseConfigure(Configuration);
                    Configure_RabbitMQ rb = new Configure_RabbitMQ(Configuration);
                    string brand = "";
                    // Builds a quoted, comma-separated list, with each item passed through
                    // QuanLy.EscapeSql. For example ["A","B"] becomes 'A','B'; the i==0 branch
                    // prevents a leading comma. An empty array passes an empty string on to
                    // sp_su_code_email.
                    for (int i = 0; i < data.data.Length; i++)
                    {
                        if (i == 0)
                        {
                            brand += "'" + QuanLy.EscapeSql(data.data[i]) + "'";
                        }
                        else
                        {
                            brand += ",'" + QuanLy.EscapeSql(data.data[i]) + "'";
                        }
                    }
                    // When no codes come back, the method skips all building and ends at the 403
                    // after the try.
                    List<CodeEmail> lscode = db.sp_su_code_email(brand);
                    if (lscode.Count > 0)
                    {
                        // Codes are split by their type into the two target objects. Codes of any
                        // other type are ignored during building.
                        List<CodeEmail> lscodekk = lscode.Where(x => x.type == "sp_khachhang").ToList();
                        List<CodeEmail> lscodett = lscode.Where(x => x.type == "sp_tickets").ToList();
                        if (lscodekk.Count > 0)
                        {
                            // Builds the argument list for JSON_OBJECT as alternating key literals
                            // and value expressions. A plain code "{email}" adds 'email', c_email.
                            // A "Table" code adds a subquery that aggregates rows of
                            // jwdb.app_fd_<table_name> where c_<id_lien_ket> equals @id, using the
                            // column list from getData_NameTable.
                            string query = "";
                            for (int i = 0; i < lscodekk.Count; i++)
                            {
                                // The braces are stripped, so the code {x} becomes the JSON key x
                                // and the column c_x.
                                string f = lscodekk[i].id.Replace("{", "").Replace("}", "");
                                // Only the first pair is written without a leading comma. Every
                                // later pair starts with ",", so the fragment stays a valid
                                // argument list.
                                if (i == 0)
                                {
                                    if (lscodekk[i].type_table == "Table")
                                    {
                                        string f2 = db.getData_NameTable(lscodekk[i].table_name);
                                        query += $@"'{f}', (select JSON_ARRAYAGG(JSON_OBJECT({f2})) from jwdb.app_fd_{lscodekk[i].table_name} where c_{lscodekk[i].id_lien_ket} = @id)";
                                    }
                                    else
                                    {
                                        query += $@"'{f}', c_{f} ";
                                    }
                                }
                                else
                                {
                                    if (lscodekk[i].type_table == "Table")
                                    {
                                        string f2 = db.getData_NameTable(lscodekk[i].table_name);
                                        query += $",'{f}', (select JSON_ARRAYAGG(JSON_OBJECT({f2})) from jwdb.app_fd_{lscodekk[i].table_name} where c_{lscodekk[i].id_lien_ket} = @id)";
                                    }
                                    else
                                    {
                                        query += $",'{f}', c_{f} ";
                                    }
                                }


                            }
                            // The fragment goes to getData_TemplateEmail together with the kh
                            // identifier, which presumably fills @id. The returned token is
                            // queried later with SelectToken.
                            output.KH = db.getData_TemplateEmail(query, data.kh, "sp_khachhang");
                        }
                        if (lscodett.Count > 0)
                        {
                            string query = "";
                            for (int i = 0; i < lscodett.Count; i++)
                            {
                                string f = lscodett[i].id.Replace("{", "").Replace("}", "");
                                if (i == 0)
                                {
                                    if (lscodett[i].type_table == "Table")
                                    {
                                        string f2 = db.getData_NameTable(lscodett[i].table_name);
                                        query += $@"'{f}', (select JSON_ARRAYAGG(JSON_OBJECT({f2})) from jwdb.app_fd_{lscodett[i].table_name} where c_{lscodett[i].id_lien_ket} = @id)";
                                    }
                                    else
                                    {
                                        query += $@"'{f}', c_{f} ";
                                    }
                                }
                                else
                                {


                                    if (lscodett[i].type_table == "Table")
                                    {
                                        string f2 = db.getData_NameTable(lscodett[i].table_name);
                                        query += $",'{f}', (select JSON_ARRAYAGG(JSON_OBJECT({f2})) from jwdb.app_fd_{lscodett[i].table_name} where c_{lscodett[i].id_lien_ket} = @id)";
                                    }
                                    else
                                    {
                                        query += $",'{f}', c_{f} ";
                                    }
                                }
                            }
                            // The same construction as for KH, but run against the ticket
                            // identifier with the sp_tickets type.
                            output.Ticket = db.getData_TemplateEmail(query, data.ticket, "sp_tickets");
                        }
                        // Runs after both objects are built, because it edits tokens inside KH and
                        // Ticket in place.
                        List<CodeEmail> lscodess = lscode.Where(x => x.type_table == "SelectBox").ToList();
                        if (lscodess.Count > 0)
                        {
                            foreach (var item in lscodess)
                            {
                                string key_code = item.id.Replace("{", "").Replace("}", "");
                                if (item.type == "sp_khachhang")
                                {
                                    // Reads the stored value under the stripped key. If the key is
                                    // missing, check is null and the ToString call throws, which
                                    // the catch turns into a 500.
                                    dynamic check = output.KH.SelectToken(key_code);
                                    // getCode maps the stored value to another value using
                                    // id_lien_ket and table_name. The token is replaced only when
                                    // that lookup returns a non-empty string.
                                    dynamic check_code = db.getCode(item.id_lien_ket, check.ToString(), item.table_name);
                                    if (!string.IsNullOrEmpty(check_code))
                                    {
                                        check.Replace(check_code);
                                    }
                                }
                                else if (item.type == "sp_tickets")
                                {
                                    dynamic check = output.Ticket.SelectToken(key_code);
                                    dynamic check_code = db.getCode(item.id_lien_ket, check.ToString(), item.table_name);
                                    if (!string.IsNullOrEmpty(check_code))
                                    {
                                        check.Replace(check_code);
                                    }
                                }
                            }
                        }
                        // Returns 200 whenever any codes were found, even if neither KH nor Ticket
                        // was built because every code had some other type.
                        return Ok(output);
                    }

                }
                else
                {
                    Log.Error("Social: Authorization invalid");
                    return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Social: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
            // Reached only by an authorized request whose brand list matched no codes.
            return StatusCode(403, new _ERROR("4", "The server understood the request, but is refusing to fulfil it."));
        }

        /// <summary>
        /// Returns the account list for customerId from the remote API. Every non-exception outcome
        /// is a 200, with a one-element placeholder array standing in for failures.
        /// </summary>
        [Route("api/map/accounts")]
        [HttpPost]
        public async Task<IActionResult> getAccounts(string customerId)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning("getAccounts: customerId=" + customerId);
                    // The placeholder has every account field empty, so callers always receive an
                    // array of the same shape.
                    string rs_null = @"[ { ""accountNo"": """", ""accountName"": """", ""productType"": """", ""productCode"": """", ""productName"": """", ""status"": """", ""acInactStatus"": """", ""finStatus"": """", ""joinAccount"": """", ""currency"": """", ""balance"": """", ""availBalance"":"""", ""openDate"": """", ""expireDate"": """", ""interest"": """", ""poscode"": """", ""posName"": """" } ]";
                    if (string.IsNullOrEmpty(customerId)) { return Ok(rs_null); }
                    QuanLy quanly = new QuanLy(Configuration);
                    // customerId is placed directly into the query string after Map:URL and a
                    // fixed path.
                    string URL = Configuration["Map:URL"] + $"/api/v1/account-list-by-customerid?customerId={customerId}";
                    string data = await quanly.apiALMETEC(URL);
                    if (!string.IsNullOrEmpty(data))
                    {
                        RSAPI rs = JsonConvert.DeserializeObject<RSAPI>(data);
                        // A successful reply with an empty accountList is treated the same as a
                        // failure.
                        if (rs.isSuccess && rs.result.accountList.Count > 0)
                        {
                            return Ok(rs.result.accountList);
                        }
                        else
                        {
                            // The remote message is put in the accountName slot.
                            // JsonConvert.ToString adds the quotes and escaping, so a message such
                            // as Not found becomes "accountName": "Not found".
                            string rs_message = @"[ { ""accountNo"": """", ""accountName"": " + JsonConvert.ToString(rs.message) + @", ""productType"": """", ""productCode"": """", ""productName"": """", ""status"": """", ""acInactStatus"": """", ""finStatus"": """", ""joinAccount"": """", ""currency"": """", ""balance"": """", ""availBalance"":"""", ""openDate"": """", ""expireDate"": """", ""interest"": """", ""poscode"": """", ""posName"": """" } ]";
                            return Ok(rs_message);
                        }
                    }
                    else
                    {
                        Log.Error("request api null: " + URL);
                        return Ok(rs_null);
                    }
                }
                Log.Error("getAccounts: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("getAccounts: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
        }

        /// <summary>
        /// Forwards the body as a query string to a path under Map:URL chosen by urlParam, then
        /// returns the result part of the reply.
        /// </summary>
        [Route("api/map/info")]
        [HttpPost]
        public async Task<IActionResult> getAccountInfo([FromBody] JObject data, string urlParam)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    string rs_null = @"{ ""isSuccess"": false, ""code"": 0, ""message"": """", ""result"": null }";
                    QuanLy quanly = new QuanLy(Configuration);
                    // Each top-level property becomes name=value, with only the value URL-encoded.
                    // A body of {"a":"1 2","b":"x"} gives a=1+2&b=x.
                    var queryParams = data.Children().Cast<JProperty>().Select(jp => jp.Name + "=" + HttpUtility.UrlEncode(jp.Value.ToString()));
                    string paramquery = string.Join("&", queryParams);
                    Log.Warning("getAccountInfo: param=" + paramquery);
                    string URL = Configuration["Map:URL"] + urlParam + "?" + paramquery;
                    if (!IsUnderBaseUrl(Configuration["Map:URL"], URL))
                    {
                        Log.Error("getAccountInfo: urlParam invalid: " + urlParam);
                        return StatusCode(403, new _ERROR("4", "The server understood the request, but is refusing to fulfil it."));
                    }
                    string res = await quanly.apiALMETEC(URL);
                    if (!string.IsNullOrEmpty(res))
                    {
                        RSAPIAll rs = JsonConvert.DeserializeObject<RSAPIAll>(res);
                        if (rs.isSuccess)
                        {
                            return Ok(rs.result);
                        }
                        else
                        {
                            Log.Error("getAccountInfo error: " + res);
                            // A reply with isSuccess false is logged in full, and the caller still
                            // gets 200 with a fixed envelope whose result is null.
                            return Ok(rs_null);
                        }
                    }
                    else
                    {
                        Log.Error("getAccountInfo null: " + URL);
                        return Ok(rs_null);
                    }
                }
                Log.Error("getAccountInfo: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("getAccountInfo: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
        }

        /// <summary>
        /// Like getAccounts, but for the fixed saving-trans-hist path with query parameters built
        /// from the body. g only controls the early placeholder reply; its value is not sent on.
        /// </summary>
        [Route("api/map/account/sth")]
        [HttpPost]
        public async Task<IActionResult> getSTH([FromBody] JObject data, string g)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    string rs_null = @"[ { ""transDate"": """", ""debitOrCredit"": """", ""debitAmount"": """", ""creditAmount"": """", ""refNo"": """", ""transRemark"": """", ""posCode"": """", ""posName"": """", ""customerName"": """", ""accountNo"": """", ""usableAmount"": """", ""approvalDate"": """", ""transNo"": """", ""posCodeTrans"": """", ""currAmount"": """" } ]";
                    if (string.IsNullOrEmpty(g)) { return Ok(rs_null); }
                    QuanLy quanly = new QuanLy(Configuration);
                    var queryParams = data.Children().Cast<JProperty>().Select(jp => jp.Name + "=" + HttpUtility.UrlEncode(jp.Value.ToString()));
                    string paramquery = string.Join("&", queryParams);
                    Log.Warning("getSTH: param=" + paramquery);
                    string URL = Configuration["Map:URL"] + $"/api/v1/saving-trans-hist?{paramquery}";
                    string res = await quanly.apiALMETEC(URL);
                    if (!string.IsNullOrEmpty(res))
                    {
                        RSAPILS rs = JsonConvert.DeserializeObject<RSAPILS>(res);
                        // A successful but empty result is answered with the message placeholder,
                        // the same as a failure.
                        if (rs.isSuccess && rs.result.Count > 0)
                        {
                            return Ok(rs.result);
                        }
                        else
                        {
                            // The remote message is placed in the customerName slot, quoted and
                            // escaped by JsonConvert.ToString.
                            string rs_message = @"[ { ""transDate"": """", ""debitOrCredit"": """", ""debitAmount"": """", ""creditAmount"": """", ""refNo"": """", ""transRemark"": """", ""posCode"": """", ""posName"": """", ""customerName"": " + JsonConvert.ToString(rs.message) + @", ""accountNo"": """", ""usableAmount"": """", ""approvalDate"": """", ""transNo"": """", ""posCodeTrans"": """", ""currAmount"": """" } ]";
                            return Ok(rs_message);
                        }
                    }
                    else
                    {
                        Log.Error("request api null: " + URL);
                        return Ok(rs_null);
                    }
                }
                Log.Error("getSTH: Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error("getSTH: " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }
        }

        /// <summary>
        /// Looks up a stored query object by code, with fields type, query, temp and connstr, and
        /// runs it with the body's values. The type value decides which database is used or whether
        /// two sources are merged.
        /// </summary>
        [Route("api/map/object")]
        [HttpPost]
        public async Task<IActionResult> getObject([FromBody] dynamic data, string code, string type)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            // A per-request id that ties together every log line this call writes.
            Guid guid = Guid.NewGuid();
            try
            {
                var authorization = this.HttpContext.Request.Headers["Authorization"];
                if (authorization == "Basic " + CoreModel.Base64Encode(Configuration["Authorization_Sales:Username"] + ":" + Configuration["Authorization_Sales:Password"]))
                {
                    Log.Warning($"getObject: {guid} code={code}; data={JsonConvert.SerializeObject(data)}");
                    // A missing code returns 403 "Fail code 1". A missing object, query or temp
                    // returns "Fail code 2".
                    if (string.IsNullOrEmpty(code)) { return StatusCode(403, new _ERROR("4", "Fail code 1.")); }
                    QuanLy quanly = new QuanLy(Configuration);
                    DatabaseConfigure db = new DatabaseConfigure(Configuration);
                    OutCodeObject _codeObj = db.getCodeObject(code);
                    Log.Warning($"getObject: {guid} code={code}; codeObj={JsonConvert.SerializeObject(new { _codeObj?.type, _codeObj?.query, _codeObj?.temp })}");
                    // Joins every property value with no separator, only to test whether all of
                    // them are empty. For example {"a":"","b":""} gives "", while {"a":"1"} gives
                    // "1". A body that is not a JSON object fails the cast and returns a 500.
                    string joinedData = string.Join("", ((JObject)data).Properties().Select(p => $"{p.Value}"));
                    if (_codeObj == null || string.IsNullOrEmpty(_codeObj.query) || string.IsNullOrEmpty(_codeObj.temp))
                    {
                        return StatusCode(403, new _ERROR("4", "Fail code 2."));
                    }
                    // With no type or no non-empty values, the stored temp is returned and no
                    // query runs.
                    if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(joinedData))
                    {
                        return Ok(_codeObj.temp);
                    }
                    // This query text is used by the MySql, PostgreSQL and MySql_WebRTC branches.
                    // The Oracle and Combined branches build their own commands from the raw
                    // stored query.
                    string query = quanly.getQueryDB(_codeObj.query, data);

                    List<object> rsdt = new List<object>();
                    List<JObject> rsdt2 = new List<JObject>();

                    // A type matching none of the branches leaves both lists empty, which ends in
                    // the 500 "No data.".
                    if (_codeObj.type == "MySql")
                    {
                        rsdt = db.getDataObjectMySql(query, _codeObj.connstr);
                    }
                    else
                    if (_codeObj.type == "Oracle")
                    {
                        // GetQueryOra2 returns the command and the connection that owns it. The
                        // caller closes the connection in the finally block, even when reading
                        // throws.
                        var query2 = quanly.GetQueryOra2(_codeObj.query, data, _codeObj.connstr);
                        OracleCommand cmd = query2.Command;
                        OracleConnection cnn = query2.Connection;
                        try
                        {
                            // ToList reads every row inside the try, so reading finishes before
                            // the finally closes the connection.
                            rsdt2 = db.getDataJObjectOracle2(cmd).ToList();
                        }
                        finally
                        {
                            if (cnn.State == ConnectionState.Open)
                            {
                                cnn.Close();
                            }
                        }
                    }
                    else if (_codeObj.type == "MySql_WebRTC")
                    {
                        // Returns the id produced by AddExtensionWebRTC immediately, so this
                        // branch never reaches the no-data check.
                        int idex = db.AddExtensionWebRTC(query, _codeObj.connstr);
                        return Ok(new { idex = idex });
                    }
                    else if (_codeObj.type == "PostgreSQL")
                    {
                        rsdt = db.getDataObjectPostgreSQL(query, _codeObj.connstr);
                    }
                    else if (_codeObj.type == "Combined")
                    {
                        // Here connstr and query are both JSON arrays, and only their first
                        // element is used. Each element carries "Oracle" and "MySQL" keys:
                        // connection strings in connstr, and further codes to look up in query.
                        JArray connStrArray = JArray.Parse(_codeObj.connstr);
                        JObject jsonObject = (JObject)connStrArray[0];
                        string oraconnstr = jsonObject["Oracle"].ToString();
                        string msconnstr = jsonObject["MySQL"].ToString();

                        // Only fixed text is logged here; the connection strings themselves are
                        // kept out of the log.
                        Log.Warning("MSQL CONNECT STRING: (hidden)");
                        Log.Warning("ORA CONNECT STRING: (hidden)");

                        JArray queryCodeArray = JArray.Parse(_codeObj.query);
                        JObject jsonQuery = (JObject)queryCodeArray[0];
                        string msCodeInfo = jsonQuery["MySQL"].ToString();
                        string oraCodeInfo = jsonQuery["Oracle"].ToString();

                        Log.Warning($"MSQL CODE INFO: {msCodeInfo}");
                        Log.Warning($"ORA CODE INFO: {oraCodeInfo}");

                        OutCodeObject msObj = db.getCodeObject(msCodeInfo);
                        OutCodeObject oraObj = db.getCodeObject(oraCodeInfo);

                        Log.Warning($"MSQL OBJECT: {JsonConvert.SerializeObject(new { msObj?.type, msObj?.query, msObj?.temp })}");
                        Log.Warning($"ORA OBJECT: {JsonConvert.SerializeObject(new { oraObj?.type, oraObj?.query, oraObj?.temp })}");

                        // Both referenced objects must exist and have a query and a temp, or the
                        // call returns "Fail code 2".
                        if (msObj == null || string.IsNullOrEmpty(msObj.query) || string.IsNullOrEmpty(msObj.temp) ||
                            oraObj == null || string.IsNullOrEmpty(oraObj.query) || string.IsNullOrEmpty(oraObj.temp))
                        {
                            return StatusCode(403, new _ERROR("4", "Fail code 2."));
                        }

                        // The commands use the connection strings from the combined record. The
                        // type and connstr of the two looked-up objects are not used.
                        var qoraObj = quanly.GetQueryOra2(oraObj.query, data, oraconnstr);
                        OracleCommand cmd = qoraObj.Command;
                        OracleConnection cnn2 = qoraObj.Connection;
                        var queryms = quanly.GetQueryDB2(msObj.query, data, msconnstr);
                        MySqlCommand cmdms = queryms.Command;
                        MySqlConnection cnnms = queryms.Connection;
                        List<JObject> rsms = new List<JObject>();
                        List<JObject> rsoda = new List<JObject>();

                        // Both reads share one try. If the MySQL read throws, the Oracle read
                        // never runs, but the finally still closes both connections.
                        try
                        {
                            rsms = db.getDataJObjectMySql2(cmdms).ToList();
                            rsoda = db.getDataJObjectOracle2(cmd).ToList();

                        }
                        finally
                        {
                            if (cnnms.State == ConnectionState.Open)
                            {
                                cnnms.Close();
                            }
                            if (cnn2.State == ConnectionState.Open)
                            {
                                cnn2.Close();
                            }
                        }

                        // Indexes rows by their CUSTOMER_NO text. When the key repeats, the later
                        // row overwrites the earlier one, and rows without the key are not
                        // indexed.
                        Dictionary<string, JObject> oracleDict = new Dictionary<string, JObject>();
                        foreach (var item in rsoda)
                        {
                            if (item.TryGetValue("CUSTOMER_NO", out JToken customerId))
                            {
                                oracleDict[customerId.ToString()] = item;
                            }
                        }
                        Dictionary<string, JObject> mysqlDict = new Dictionary<string, JObject>();
                        foreach (var item in rsms)
                        {
                            if (item.TryGetValue("CUSTOMER_NO", out JToken customerId))
                            {
                                mysqlDict[customerId.ToString()] = item;
                            }
                        }
                        // Oracle rows come first in their original order, including rows with no
                        // CUSTOMER_NO. MySQL rows are appended only when their key is absent from
                        // the Oracle rows. With Oracle keys {1,2} and MySQL keys {2,3}, the result
                        // is 1, then 2 enriched from MySQL, then 3.
                        List<JObject> mergedList = new List<JObject>();
                        foreach (var item in rsoda)
                        {
                            if (item.TryGetValue("CUSTOMER_NO", out JToken customerId))
                            {
                                if (mysqlDict.TryGetValue(customerId.ToString(), out JObject mysqlItem))
                                {
                                    // Copies one field from the matching MySQL row onto the Oracle
                                    // row. This changes that Oracle object in place.
                                    item["c_so_dien_thoai_da_goi"] = mysqlItem["c_so_dien_thoai_da_goi"];
                                }
                            }
                            mergedList.Add(item);
                        }
                        foreach (var mysqlItem in rsms)
                        {
                            if (mysqlItem.TryGetValue("CUSTOMER_NO", out JToken customerId) &&
                                !oracleDict.ContainsKey(customerId.ToString()))
                            {
                                // MySQL rows that have no CUSTOMER_NO are dropped, because the
                                // condition needs the key.
                                mergedList.Add(mysqlItem);
                            }
                        }

                        if (mergedList.Count > 0)
                        {
                            return Ok(mergedList);
                        }
                        else
                        {
                            return StatusCode(500, new _ERROR("3", "No combined data available."));
                        }
                    }

                    // Only the MySql or PostgreSQL result is logged here; Oracle rows do not
                    // appear in this line.
                    Log.Warning($"getObject:  {guid}  code={code}; lsData={JsonConvert.SerializeObject(rsdt)}");
                    // The MySql or PostgreSQL helpers may return null, so that list is checked for
                    // null as well as for being empty.
                    if ((rsdt == null || rsdt.Count <= 0) && rsdt2.Count <= 0)
                    {
                        return StatusCode(500, new _ERROR("3", "No data."));
                    }

                    // Only one branch fills a list, so this returns the Oracle rows when they
                    // exist and the other list otherwise.
                    if (rsdt2.Count > 0)
                    {
                        return Ok(rsdt2);
                    }


                    return Ok(rsdt);

                }
                Log.Error($"getObject: {guid} Authorization invalid");
                return Unauthorized(new _ERROR("2", "The request requires user authentication. This response is issued by UASs and registrars."));
            }
            catch (Exception ex)
            {
                Log.Error($"getObject: {guid} " + ex.ToString());
                return StatusCode(500, new _ERROR("3", "The server is in maintenance or is temporarily overloaded and cannot process the request."));
            }

        }

        /// <summary>
        /// Returns true only when both strings parse as absolute URIs with the same scheme, host,
        /// port and user info, compared ignoring case, and the target path starts with the base
        /// path, compared exactly.
        /// </summary>
        private static bool IsUnderBaseUrl(string baseUrl, string url)
        {
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri baseUri) || !Uri.TryCreate(url, UriKind.Absolute, out Uri target))
            {
                return false;
            }
            return Uri.Compare(baseUri, target, UriComponents.SchemeAndServer | UriComponents.UserInfo, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) == 0
                && target.AbsolutePath.StartsWith(baseUri.AbsolutePath, StringComparison.Ordinal);
        }
    }
}
