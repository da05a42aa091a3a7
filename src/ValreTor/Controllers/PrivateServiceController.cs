/*
 * Exposes HTTP endpoints that each check a Basic credential, optionally validate a JSON body, and
 * pass the values to a static ConnectDataPostgree method along with the connection string from the
 * connect_database_omni_channel configuration key. The data actions share one shape. Each one adds
 * a wildcard Access-Control-Allow-Origin header, logs through Serilog, rebuilds the expected
 * Authorization value from private_service:Username and private_service:Password, and only then
 * validates (where it takes identifiers) and queries. A successful query is wrapped in an
 * action-specific output object with query_code 0 and query_message_error "ok". A failed
 * credential check answers 401, a failed field check answers 400, and any exception inside the try
 * answers 500 with the exception's message. The injected IConfiguration is the only state the
 * actions share.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

using Serilog;

using BrivoLix.Models.Core;
using BrivoLix.Models.PrivateService;
using ZaloConsole.Model.PrivateService;


namespace ValreTor.Controllers
{
    /// <summary>
    /// The route prefix comes from the class name through [controller], with the Controller suffix
    /// dropped, and each data action adds its own segment. For example,
    /// CheckIdMessageZaloReplyFromJogetExisted answers POST
    /// PrivateService/CheckIdMessageZaloReplyFromJogetExisted.
    /// </summary>
    [ApiController]
    [Route("[controller]")]
    public class PrivateServiceController : Controller
    {
        /// <summary>
        /// Every data action reads its credential pair and connection string from this at request
        /// time. A missing key makes the indexer return null, so the ToString call that follows
        /// throws inside the action's try and the caller gets a 500.
        /// </summary>
        public IConfiguration Configuration { get; }

        #region Constructor
        /// <summary>
        /// Keeps the IConfiguration supplied by dependency injection for all actions; nothing else
        /// is prepared here.
        /// </summary>
        public PrivateServiceController(IConfiguration Configuration)
        {
            this.Configuration = Configuration;
        }
        #endregion

        #region PROVIDE FOR SERVICE ZALO -- 



        /// <summary>
        /// Reports whether an id_message is already known, placing ConnectDataPostgree's bool in
        /// query_result. The checks run in a fixed order: credential, then non-null body, then
        /// non-whitespace id_message, then the query. Each failed step returns at once, so the
        /// query runs only for an authorized, well-formed request.
        /// </summary>
        [HttpPost]
        [Route("CheckIdMessageZaloReplyFromJogetExisted")]
        public IActionResult CheckIdMessageZaloReplyFromJogetExisted([FromBody] CheckIdMessageZaloReplyFromJogetExisted_Input infor_message)
        {
            // This is set before the try, so the wildcard origin header is on every response this
            // action returns, 401, 400 and 500 included.
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            // Created up front so each branch can fill it, but only the success branch sends it as
            // the response body.
            CheckIdMessageZaloReplyFromJogetExisted_Output result = new CheckIdMessageZaloReplyFromJogetExisted_Output();

            try
            {
                // The body is serialized for the log before any check, so even unauthorized calls
                // have their input recorded; a null body is logged as the text null.
                Log.Information("CheckIdMessageZaloReplyFromJogetExisted --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                // When no Authorization header is sent, indexing gives an empty StringValues,
                // which never equals the expected string, so the call falls to the 401 branch.
                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                // The expected value is "Basic " plus CoreModel.Base64Encode of
                // "Username:Password" from configuration; for example, Username u and Password p
                // give the encoded input "u:p". The comparison is ordinal and needs exactly one
                // header value, so a lowercase scheme or a repeated header does not match.
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // Null, empty and whitespace-only ids such as "  " are all rejected here.
                        if (!String.IsNullOrWhiteSpace(infor_message.id_message))
                        {
                            // An exception thrown by the query is caught below and turned into a
                            // 500, so no partial result is returned.
                            bool query_result = ConnectDataPostgree.CheckIdMessageZaloReplyFromJogetExisted(id_message: infor_message.id_message, Configuration["connect_database_omni_channel"].ToString());


                            // On this action query_code 0 marks the success path, and every
                            // failure branch sets 1.
                            result.query_code = 0;
                            result.query_result = query_result;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("CheckIdMessageZaloReplyFromJogetExisted --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error:  infor_message.id_message is null or empty ");


                            result.query_code = 1;
                            result.query_result = false;
                            result.query_message_error = "query_message is null or empty";
                            // The 400 body is an anonymous object with a single message field, not
                            // the output model filled just above.
                            return BadRequest(new { message = "query_message is null or empty" });
                        }

                    }
                    else
                    {

                        Log.Error("CheckIdMessageZaloReplyFromJogetExisted --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");

                        result.query_code = 1;
                        result.query_result = false;
                        result.query_message_error = "infor_message is null";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("CheckIdMessageZaloReplyFromJogetExisted --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_result = false;
                    result.query_message_error = "Authorization error";
                    // Unauthorized with a string sends status 401 with that text as the body.
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                // The input is serialized again for the error log, and the exception message is
                // both logged and placed in the 500 body.
                Log.Error("CheckIdMessageZaloReplyFromJogetExisted --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_result = false;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }



        /// <summary>
        /// Returns one Information_token_zalo_oa_data record looked up from User_Id, following the
        /// same check order as the action above. Its whitespace branch sends the filled output
        /// model as the 400 body, while its null-body branch sends an anonymous message object.
        /// </summary>
        [HttpPost]
        [Route("GetInformationOaWithUserId")]
        public IActionResult GetInformationOaWithUserId([FromBody] GetInformationOaWithUserId_Input infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetInformationOaWithUserId_Output result = new GetInformationOaWithUserId_Output();

            try
            {
                Log.Information("GetInformationOaWithUserId --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                // This uses the same credential rule as every data action: "Basic " plus the
                // encoded "Username:Password" pair, compared as a single exact header value.
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // User_Id must contain non-whitespace characters before the lookup is
                        // attempted.
                        if (!String.IsNullOrWhiteSpace(infor_message.User_Id))
                        {
                            // User_Id is passed as the oa_id argument, and the returned record
                            // goes into query_result as received.
                            Information_token_zalo_oa_data query_result = ConnectDataPostgree.GetInformationOaWithUserId(oa_id: infor_message.User_Id, Configuration["connect_database_omni_channel"].ToString());


                            result.query_code = 0;
                            result.query_result = query_result;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("GetInformationOaWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: query_message is null or empty ");


                            result.query_code = 1;
                            result.query_message_error = "query_message is null or empty";
                            // This 400 carries result itself, so callers see query_code 1 and the
                            // error text in the same shape as a success body.
                            return BadRequest(result);
                        }

                    }
                    else
                    {

                        Log.Error("GetInformationOaWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");

                        result.query_code = 1;
                        result.query_message_error = "infor_message is null ";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("GetInformationOaWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error  ";
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                Log.Error("GetInformationOaWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                // As in the other actions, the 500 body carries only the message text, not the
                // output model.
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }



        /// <summary>
        /// Records an id_message against an id_ticket and returns the string ConnectDataPostgree
        /// gives back. The failure branches set query_result to an empty string. The missing-id
        /// branch returns that model in its 400 body, and the null-body branch returns an anonymous
        /// message object.
        /// </summary>
        [HttpPost]
        [Route("InsertOrUpdateMaxIdMessageOfTicket")]
        public IActionResult InsertOrUpdateMaxIdMessageOfTicket([FromBody] InsertOrUpdateMaxIdMessageOfTicket_Input infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            InsertOrUpdateMaxIdMessageOfTicket_Output result = new InsertOrUpdateMaxIdMessageOfTicket_Output();

            try
            {
                Log.Information("InsertOrUpdateMaxIdMessageOfTicket --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // id_ticket must contain non-whitespace characters, while id_message only
                        // has to be non-empty, so an id_message of "  " passes this check and
                        // reaches the query.
                        if (!String.IsNullOrWhiteSpace(infor_message.id_ticket) && !String.IsNullOrEmpty(infor_message.id_message))
                        {
                            // Both ids go to
                            // ConnectDataPostgree.InsertOrUpdateMaxIdMessageOfTicket in one call,
                            // and its string result becomes query_result unchanged.
                            string query_result = ConnectDataPostgree.InsertOrUpdateMaxIdMessageOfTicket(id_ticket: infor_message.id_ticket, id_message: infor_message.id_message, Configuration["connect_database_omni_channel"].ToString());


                            result.query_code = 0;
                            result.query_result = query_result;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("InsertOrUpdateMaxIdMessageOfTicket --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message.id_ticket or infor_message.id_message is null or empty ");


                            result.query_code = 1;
                            // The empty query_result set here is what the 400 body below carries,
                            // alongside query_code 1 and the error text.
                            result.query_result = "";
                            result.query_message_error = "infor_message.id_ticket or infor_message.id_message is null or empty";
                            return BadRequest(result);


                        }

                    }
                    else
                    {

                        Log.Error("InsertOrUpdateMaxIdMessageOfTicket --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");

                        result.query_code = 1;
                        result.query_result = "";
                        result.query_message_error = "infor_message is null ";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("InsertOrUpdateMaxIdMessageOfTicket --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_result = "";
                    result.query_message_error = "Authorization error  ";
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                Log.Error("InsertOrUpdateMaxIdMessageOfTicket --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_result = "";
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }




        /// <summary>
        /// GET endpoint with no request body. After the credential check it returns the list from
        /// ConnectDataPostgree.GetListInformationOa in query_result. With no validation step, the
        /// possible outcomes are 200, 401 and 500.
        /// </summary>
        [HttpGet]
        [Route("GetListInformationOa")]
        public IActionResult GetListInformationOa()
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetListInformationOa_Output result = new GetListInformationOa_Output();

            try
            {
                // Only the action name is logged, since there is no input to record.
                Log.Information("GetListInformationOa");


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {

                    // Only the connection string is passed. The list is returned as received, so
                    // an empty list still produces query_code 0 and "ok".
                    List<Information_token_zalo_oa_data> query_result = ConnectDataPostgree.GetListInformationOa(Configuration["connect_database_omni_channel"].ToString());

                    result.query_code = 0;
                    result.query_result = query_result;
                    result.query_message_error = "ok";
                    return Ok(result);


                }
                else
                {

                    Log.Error("GetListInformationOa -->  -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error  ";
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                Log.Error("GetListInformationOa -->  Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }





        /// <summary>
        /// Stores a whole Information_token_zalo_oa_data body through
        /// ConnectDataPostgree.InsertUpdateOaToken. After the credential check, the bound body goes
        /// straight to the query with no null or field checks at this layer, so the possible
        /// outcomes are 200, 401 and 500.
        /// </summary>
        [HttpPost]
        [Route("InsertUpdateOaToken")]
        public IActionResult InsertUpdateOaToken([FromBody] Information_token_zalo_oa_data infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            InsertUpdateOaToken_Output result = new InsertUpdateOaToken_Output();

            try
            {
                // Only the action name is logged here; the token body is not written to the log,
                // unlike the other POST actions.
                Log.Information("InsertUpdateOaToken");


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {

                    // The string the query returns becomes query_result as is, with query_code 0.
                    string query_result = ConnectDataPostgree.InsertUpdateOaToken(information_oa: infor_message, Configuration["connect_database_omni_channel"].ToString());

                    result.query_code = 0;
                    result.query_result = query_result;
                    result.query_message_error = "ok";
                    return Ok(result);


                }
                else
                {

                    Log.Error("InsertUpdateOaToken -->  -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error  ";
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                Log.Error("InsertUpdateOaToken -->  Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }



        /// <summary>
        /// Saves a result_reply for an id_message. No null or field checks come before the query,
        /// so a null body makes the member access in the query call throw, and the catch answers
        /// with 500.
        /// </summary>
        [HttpPost]
        [Route("InsertZaloResultReply")]
        public IActionResult InsertZaloResultReply([FromBody] InsertZaloResultReply_Input infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            InsertZaloResultReply_Output result = new InsertZaloResultReply_Output();

            try
            {
                // Unlike the authorization and exception logs further down, this entry records the
                // full input.
                Log.Information("InsertZaloResultReply --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {

                    // id_message and result_reply are passed as bound, without any content check
                    // at this layer.
                    string query_result = ConnectDataPostgree.InsertZaloResultReply(id_message: infor_message.id_message, result_reply: infor_message.result_reply, Configuration["connect_database_omni_channel"].ToString());

                    result.query_code = 0;
                    result.query_result = query_result;
                    result.query_message_error = "ok";
                    return Ok(result);


                }
                else
                {

                    Log.Error("InsertZaloResultReply  --> Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error  ";
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                Log.Error("InsertZaloResultReply -->  Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }



        /// <summary>
        /// GET with no body that returns the single Information_token_zalo_oa_data given by
        /// ConnectDataPostgree.GetInformationZaloOaNotification, using only the connection string.
        /// The possible outcomes are 200, 401 and 500.
        /// </summary>
        [HttpGet]
        [Route("GetInformationZaloOaNotification")]
        public IActionResult GetInformationZaloOaNotification()
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetInformationZaloOaNotification_Output result = new GetInformationZaloOaNotification_Output();

            try
            {
                Log.Information("GetInformationZaloOaNotification");


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {

                    // No identifier is passed, so the record returned depends only on what the
                    // query selects.
                    Information_token_zalo_oa_data query_result = ConnectDataPostgree.GetInformationZaloOaNotification(Configuration["connect_database_omni_channel"].ToString());

                    result.query_code = 0;
                    result.query_result = query_result;
                    result.query_message_error = "ok";
                    return Ok(result);


                }
                else
                {

                    Log.Error("GetInformationZaloOaNotification -->  -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error  ";
                    return Unauthorized("Authorization error");
                }


            }
            catch (Exception ex)
            {
                Log.Error("GetInformationZaloOaNotification -->  Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }



        /// <summary>
        /// Returns the long from ConnectDataPostgree.GetMaxMessageIdOfTicket for an id_ticket,
        /// after the same credential, null-body and whitespace checks as the first action. Failure
        /// branches set query_result to 0. The responses actually sent are an anonymous message
        /// object (400), a string (401) or a message object (500).
        /// </summary>
        [HttpPost]
        [Route("GetMaxMessageIdOfTicket")]
        public IActionResult GetMaxMessageIdOfTicket([FromBody] GetMaxMessageIdOfTicket_Input infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetMaxMessageIdOfTicket_Output result = new GetMaxMessageIdOfTicket_Output();

            try
            {
                Log.Information("GetMaxMessageIdOfTicket --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // A null, empty or whitespace-only id_ticket is rejected before any query
                        // runs.
                        if (!String.IsNullOrWhiteSpace(infor_message.id_ticket))
                        {
                            // query_result is a long here, so a successful body always carries a
                            // number and never null.
                            long query_result = ConnectDataPostgree.GetMaxMessageIdOfTicket(id_ticket: infor_message.id_ticket, Configuration["connect_database_omni_channel"].ToString());


                            result.query_code = 0;
                            result.query_result = query_result;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("GetMaxMessageIdOfTicket--> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error:  infor_message.id_ticket ");


                            result.query_code = 1;
                            result.query_result = 0;
                            result.query_message_error = "query_message is null or empty";
                            return BadRequest(new { message = "query_message is null or empty" });
                        }

                    }
                    else
                    {

                        Log.Error("GetMaxMessageIdOfTicket--> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");


                        result.query_code = 1;
                        result.query_result = 0;
                        result.query_message_error = "infor_message is null";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("GetMaxMessageIdOfTicket --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_result = 0;
                    result.query_message_error = "Authorization error";
                    return Unauthorized("Authorization error");
                }



            }
            catch (Exception ex)
            {
                Log.Error("GetMaxMessageIdOfTicket --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);

                result.query_code = 1;
                result.query_result = 0;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }



        /// <summary>
        /// Fetches stored message data for an id_message as a string, after the credential,
        /// null-body and whitespace checks.
        /// </summary>
        [HttpPost]
        [Route("GetMessageWithIdMessageFromDB")]
        public IActionResult GetMessageWithIdMessageFromDB([FromBody] GetMessageWithIdMessageFromDB_Input infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetMessageWithIdMessageFromDB_Output result = new GetMessageWithIdMessageFromDB_Output();

            try
            {
                Log.Information("GetMessageWithIdMessageFromDB --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // Null, empty and whitespace-only values of id_message all take the 400
                        // branch.
                        if (!String.IsNullOrWhiteSpace(infor_message.id_message))
                        {
                            // The id is passed under the parameter name message_id, and the string
                            // comes back into query_result as received.
                            string result_data = ConnectDataPostgree.GetMessageWithIdMessageFromDB(message_id: infor_message.id_message, Configuration["connect_database_omni_channel"].ToString());


                            result.query_code = 0;
                            result.query_result = result_data;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("GetMessageWithIdMessageFromDB --> INPUT-->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error:  infor_message.id_message");


                            result.query_code = 1;
                            result.query_message_error = "query_message is null or empty";
                            return BadRequest(new { message = "query_message is null or empty" });
                        }

                    }
                    else
                    {

                        Log.Error("GetMessageWithIdMessageFromDB --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");

                        result.query_code = 1;
                        result.query_message_error = "infor_message is null";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("GetMessageWithIdMessageFromDB --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error";
                    return Unauthorized("Authorization error");
                }



            }
            catch (Exception ex)
            {
                Log.Error("GetMessageWithIdMessageFromDB --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }


        /// <summary>
        /// Stores a Data_Zalo event through ConnectDataPostgree.InsertWebhookZalo. It reuses
        /// GetMessageWithIdMessageFromDB_Output as its response model, so a success body has the
        /// same shape as that endpoint's: query_code, a string query_result and
        /// query_message_error.
        /// </summary>
        [HttpPost]
        [Route("InsertWebhookZalo")]
        public IActionResult InsertWebhookZalo([FromBody] Data_Zalo infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetMessageWithIdMessageFromDB_Output result = new GetMessageWithIdMessageFromDB_Output();

            try
            {
                Log.Information("InsertWebhookZalo --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // event_name is the only field required here; the rest of the Data_Zalo
                        // object is passed on as bound, without further checks.
                        if (!String.IsNullOrWhiteSpace(infor_message.event_name))
                        {
                            // The whole object, not just event_name, goes to the query, and its
                            // string result becomes query_result.
                            string result_data = ConnectDataPostgree.InsertWebhookZalo(data_zalo: infor_message, Configuration["connect_database_omni_channel"].ToString());


                            result.query_code = 0;
                            result.query_result = result_data;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("InsertWebhookZalo --> INPUT-->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message.event_name is null or empty");


                            result.query_code = 1;
                            result.query_message_error = "query_message is null or empty";
                            return BadRequest(new { message = "query_message is null or empty" });
                        }

                    }
                    else
                    {

                        Log.Error("InsertWebhookZalo--> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");

                        result.query_code = 1;
                        result.query_message_error = "infor_message is null";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("InsertWebhookZalo --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error";
                    return Unauthorized("Authorization error");
                }



            }
            catch (Exception ex)
            {
                Log.Error("InsertWebhookZalo --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }


        /// <summary>
        /// Returns the id_message string ConnectDataPostgree.GetIdMessageWithUserId gives for an
        /// id_user and id_oa pair, after the credential and null-body checks.
        /// </summary>
        [HttpPost]
        [Route("GetIdMessageWithUserId")]
        public IActionResult GetIdMessageWithUserId([FromBody] GetIdMessageWithUserId_Input infor_message)
        {
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            GetIdMessageWithUserId_Output result = new GetIdMessageWithUserId_Output();

            try
            {
                Log.Information("GetIdMessageWithUserId --> INPUT --> infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message));


                StringValues AuthHeader = HttpContext.Request.Headers["Authorization"];
                if (AuthHeader == "Basic " + CoreModel.Base64Encode(Configuration["private_service:Username"].ToString() + ":" + Configuration["private_service:Password"].ToString()))
                {
                    // <-- Validation -->
                    if (infor_message != null)
                    {
                        // id_user must contain non-whitespace characters, while id_oa only has to
                        // be non-empty, so an id_oa of spaces passes this check.
                        if (!String.IsNullOrWhiteSpace(infor_message.id_user) && !String.IsNullOrEmpty(infor_message.id_oa))
                        {
                            // Both ids are passed in one call, and the string result goes into
                            // query_result as received.
                            string query_result = ConnectDataPostgree.GetIdMessageWithUserId(id_user: infor_message.id_user, id_oa: infor_message.id_oa, Configuration["connect_database_omni_channel"].ToString());


                            result.query_code = 0;
                            result.query_result = query_result;
                            result.query_message_error = "ok";
                            return Ok(result);

                        }
                        else
                        {

                            Log.Error("GetIdMessageWithUserId --> INPUT-->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message.id_user or  infor_message.id_oa is null or empty");


                            result.query_code = 1;
                            result.query_message_error = "query_message is null or empty";
                            return BadRequest(new { message = "query_message is null or empty" });
                        }

                    }
                    else
                    {

                        Log.Error("GetIdMessageWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: infor_message is null ");

                        result.query_code = 1;
                        result.query_message_error = "infor_message is null";
                        return BadRequest(new { message = "infor_message is null" });

                    }
                }
                else
                {

                    Log.Error("GetIdMessageWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " -- Error: Authorization error ");


                    result.query_code = 1;
                    result.query_message_error = "Authorization error";
                    return Unauthorized("Authorization error");
                }



            }
            catch (Exception ex)
            {
                Log.Error("GetIdMessageWithUserId --> INPUT -->  infor_message: " + Newtonsoft.Json.JsonConvert.SerializeObject(infor_message) + " --> Error --> Exception --> Message: " + ex.Message);


                result.query_code = 1;
                result.query_message_error = "Failure --> Exception --> Message: " + ex.Message;
                return StatusCode(StatusCodes.Status500InternalServerError, new { message = "Failure --> Exception --> Message: " + ex.Message });
            }
        }





        #endregion














        #region method

        /// <summary>
        /// Returns the view found by the MVC naming convention for this action. It performs no
        /// credential check, adds no origin header and reads no configuration.
        /// </summary>
        public IActionResult Index()
        {
            return View();
        }

        #endregion



    }
}
