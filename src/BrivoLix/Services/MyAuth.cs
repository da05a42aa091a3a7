/*
 * Authorization filter that lets a request through only when its bearer token decrypts, through
 * the Token service, to JSON holding a username, a password and an unexpired expiration, and those
 * credentials pass LoginLDAP. Every other outcome sets a 401 result, which keeps the action from
 * running. That includes a missing header, a wrong prefix, any blank field, and any exception
 * during decryption, parsing or login.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Text.RegularExpressions;


namespace BrivoLix.Services
{
    public class MyAuth : Microsoft.AspNetCore.Authorization.AuthorizeAttribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            // The service is resolved from the request's services on each call. If it is absent,
            // DecryptString throws inside the try below and the request is rejected.
            var token_sevice = context.HttpContext.RequestServices.GetService(typeof(Token)) as Token;
            if (context.HttpContext.Request.Headers.TryGetValue("Authorization", out var authorization))
            {
                var bearerMatch = Regex.Match(authorization, "^Bearer (.+)$");
                if (bearerMatch.Success)
                {
                    try
                    {
                        string data = token_sevice.DecryptString(bearerMatch.Groups[1].Value);
                        if (string.IsNullOrWhiteSpace(data))
                        {
                            context.Result = new UnauthorizedResult();
                            return;
                        }
                        // The fields read below match the anonymous object that getToken in
                        // DialerService encrypts: Username, Password and expiration.
                        dynamic dynamicData = data.ToObject<dynamic>();
                        string username = dynamicData.Username;
                        if (string.IsNullOrWhiteSpace(username))
                        {
                            context.Result = new UnauthorizedResult();
                            return;
                        }
                        string password = dynamicData.Password;
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            context.Result = new UnauthorizedResult();
                            return;
                        }
                        string expirationstr = dynamicData.expiration;
                        if (string.IsNullOrWhiteSpace(expirationstr))
                        {
                            context.Result = new UnauthorizedResult();
                            return;
                        }
                        // DateTime.Parse uses the current culture, and the result is compared with
                        // local time. A string that cannot be parsed throws and is rejected by the
                        // catch.
                        DateTime expiration = DateTime.Parse(expirationstr);
                        if (expiration < DateTime.Now)
                        {
                            context.Result = new UnauthorizedResult();
                            return;
                        }
                        // The stored pair is checked again with LoginLDAP on every request, so the
                        // token fails whenever that check returns false, even before expiry.
                        // Unlike getToken, a passing MySQL check is not enough here.
                        if (!token_sevice.LoginLDAP(username, password))
                        {
                            context.Result = new UnauthorizedResult();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        context.Result = new UnauthorizedResult();
                    }
                }
                else context.Result = new UnauthorizedResult();
            }
            else context.Result = new UnauthorizedResult();
        }

    }
}
