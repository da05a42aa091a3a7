/*
 * Accepts a JSON body with a single data field, passes it to Login_user.Login and returns the
 * result; a missing body, a blank value or an exception all yield false.
 */
using BrivoLix.Controllers;
using BrivoLix.Models;
using BrivoLix.Models.dashboard;
using BrivoLix.Services.dashboard;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;

namespace AquaDashboardV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class user_loginController : ControllerBase
    {
        Login_user login_User;
        public user_loginController(Login_user login_User)
        {
            this.login_User = login_User;
        }
        [HttpPost]
        public bool OnPost([FromBody] Login_data login_data)
        {
            try
            {
                if (login_data == null || string.IsNullOrWhiteSpace(login_data.data))
                {
                    return false;
                }
                return login_User.Login(login_data.data);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Request body shape: a single string property named data, bound from JSON.
        /// </summary>
        public class Login_data
        {
            public string data { get; set; }
        }
    }
}
