/*
 * Logs a user in by checking the name and password with Token.LoginLDAP and, only when that
 * passes, loading the account through MySQLConfiguration.GetUserJoget. Both collaborators and the
 * configuration come in through the constructor.
 */
using BrivoLix.Model;
using BrivoLix.Model.Authentication;
using BrivoLix.Models;
using BrivoLix.Models.Core;
using BrivoLix.Models.Data;
using BrivoLix.Services;
using Microsoft.AspNetCore.Mvc;
namespace BrivoLix.Controllers;
using Microsoft.Extensions.Configuration;

[Route("api/[controller]")]
[ApiController]
public class AuthenticateController : ControllerBase { 
    private readonly IConfiguration _configuration;
    private Token token;
    private MySQLConfiguration mySQLConfiguration;
    public AuthenticateController(IConfiguration configuration, Token token, MySQLConfiguration mySQLConfiguration) 
    {
        _configuration = configuration;
        this.token = token;
        this.mySQLConfiguration = mySQLConfiguration;
    }  
    [HttpPost("login")]
    public async Task<TaiKhoanJoget> Login([FromBody] BrivoLix.Model.Authentication.GetTokenRequest model)
    {
        // Shared rejection value. Empty input and a failed directory check both return null data
        // with check "false" and a 200 status, not an error code.
        TaiKhoanJoget result = new TaiKhoanJoget(null, "false");
        if (model == null || string.IsNullOrWhiteSpace(model.Username) || string.IsNullOrWhiteSpace(model.Password))
        {
            return result;
        }
        if (!token.LoginLDAP(model.Username, model.Password))
        {
            return result;
        }
        result = mySQLConfiguration.GetUserJoget(model);
        return result;
    }
}
