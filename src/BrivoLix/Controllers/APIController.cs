/*
 * Accepts a queue name and a message in a POST body and checks the Authorization header against a
 * Basic credential built from configuration. Valid requests go to
 * RabbitMQ_Utils.SendMessageToQueue. Missing fields give 400, a header mismatch gives 401, and any
 * exception is logged and returned as 500.
 */
using System.Net;
using BrivoLix.Models.Api;
using BrivoLix.Models.Contact;
using BrivoLix.Models.Core;
using BrivoLix.Models.Data;
using BrivoLix.Models.dashboard;
using BrivoLix.Services;
using Microsoft.AspNetCore.Mvc;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;
using Xabe.FFmpeg;
using Path = System.IO.Path;

namespace BrivoLix.Controllers;

[ApiController]
[Route("[controller]")]
public class APIController : ControllerBase
{

    public IConfiguration Configuration { get; }

    public APIController(IConfiguration configuration)
    {
        Configuration = configuration;
    }


    [HttpPost("SendQueue")]
    public IActionResult SendQueue([FromBody] RequestModels call)
    {
        // Added before the try block, so 400, 401 and 500 responses carry it as well.
        Response.Headers.Add("Access-Control-Allow-Origin", "*");
        try
        {
            var header = HttpContext.Request.Headers["Authorization"];
            // This is an exact string match. With username u and password p the expected header is
            // "Basic dTpw", so any other scheme casing or spacing fails.
            if (header ==
                "Basic " + CoreModel.Base64Encode(Configuration["Authorization:Username"].ToString() + ":" +
                                                  Configuration["Authorization:Password"].ToString()))
            {
                if (!String.IsNullOrWhiteSpace(call.messageQueue) && !String.IsNullOrWhiteSpace(call.QueueName))
                {
                    using RabbitMQ_Utils mq = new(Configuration);
                    mq.SendMessageToQueue(call.messageQueue, call.QueueName);
                    return Ok(new {success = true});
                }
                
               return BadRequest(new {msg = "Invalid Data"});
            }

            return Unauthorized("Authorization error");
        }
        catch (Exception ex)
        {
            Log.Error("Loi API SendQueue: " + ex);
            return StatusCode(500, new {msg = "Failure"});
        }
    }
    
}
