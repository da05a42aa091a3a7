/*
 * Validates tokens made of AES-encrypted JSON carrying Username, Password and expiration fields. A
 * token is decrypted with keys from configuration, parsed into a dynamic object and checked field
 * by field. The credentials are then confirmed against the account table through
 * MySQLConfiguration, or against an LDAP directory over SSL. The string overload accepts either a
 * database match or an LDAP match and leaves expiry to VerifyTokenExpired. The controller overload
 * reads the Authorization header, checks expiry itself and accepts only an LDAP bind.
 */
using BrivoLix.Model.Authentication;
using BrivoLix.Models.Data;
using BrivoLix.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Polly;
using Serilog;
using System;
using System.Configuration;
using System.Text.RegularExpressions;
using Novell.Directory.Ldap;
using System.Transactions;
using NETCore.Encrypt;

namespace BrivoLix.Services
{
    public class Token
    {
        /// <summary>
        /// Created in the constructor from the same configuration and used only for the database
        /// credential check.
        /// </summary>
        private MySQLConfiguration mySQLConfiguration;
        private readonly Microsoft.Extensions.Configuration.IConfiguration configuration;
        public Token(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.configuration = configuration;
            this.mySQLConfiguration = new MySQLConfiguration(configuration);
        }
        public string EncryptString(string srcString)
        {
            try
            {
                // NETCore.Encrypt takes (data, key, vector), so Token:key2 is the AES key and
                // Token:key1 the IV. Any failure yields null.
                return EncryptProvider.AESEncrypt(srcString, configuration["Token:key2"], configuration["Token:key1"]);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public string DecryptString(string encryptedStr)
        {
            try
            {
                // Uses the same key and IV as EncryptString, so only tokens made with the current
                // configuration values decrypt. Malformed input gives null, which every caller
                // treats as an invalid token.
                return EncryptProvider.AESDecrypt(encryptedStr, configuration["Token:key2"], configuration["Token:key1"]);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public  bool LoginLDAP(string user_name, string password)
        {
            try
            {
                // SecureSocketLayer makes this an LDAPS connection, so LDAP:port must be the
                // directory's SSL port.
                using (var connection = new LdapConnection() { SecureSocketLayer = true })
                {
                    connection.ConnectionTimeout = Convert.ToInt32(configuration["LDAP:timeout_milliseconds"]);

                    connection.Connect(configuration["LDAP:host"], Convert.ToInt32(configuration["LDAP:port"]));
                    // LDAP:subUser is a format string whose {0} receives the user name to form the
                    // bind name. A failed connect or bind throws into the catch, and the method
                    // returns false.
                    connection.Bind(String.Format(configuration["LDAP:subUser"], user_name), password);
                    if (connection.Bound)
                    {
                        return true;
                    }               
                }
            }
            catch (Exception ex)
            {
                Log.Error($"user login error {user_name},  {ex.ToString()}");
            }

            return false;
        }
        /// <summary>
        /// Checks only the credentials inside the token, not its expiration, and returns false on
        /// any missing field, decryption failure or error.
        /// </summary>
        public bool VerifyToken(string token)
        {
            try
            {
                if (String.IsNullOrEmpty(token))
                {
                    return false;
                }
                var info = DecryptString(token);
                if (info == null) { return false; }
                if (String.IsNullOrWhiteSpace(info))
                {
                    return false;
                }
                // Text that does not parse as JSON throws here, and the catch turns it into false.
                var json_array = info.ToObject<dynamic>();
                var username = Convert.ToString(json_array.Username);
                if (String.IsNullOrWhiteSpace(username))
                {
                    return false;
                }
                var password = Convert.ToString(json_array.Password);
                if (String.IsNullOrWhiteSpace(password))
                {
                    return false;
                }
                // The database check runs first. Only when it finds no matching row does the
                // method try an LDAP bind with the same credentials.
                var check_login = mySQLConfiguration.CheckUserLogin(username, password);
                if (!String.IsNullOrEmpty(check_login))
                {
                    return true;
                }      
                var check_ad_login = LoginLDAP(username, password);
                if (check_ad_login)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns true only while the token's expiration is later than the local clock, and never
        /// looks at the credentials. For example, an expiration one minute ahead gives true, while
        /// one equal to the current time gives false because of the &lt;= test.
        /// </summary>
        public bool VerifyTokenExpired(string token)
        {
            try
            {
                var info = DecryptString(token);
                if (info == null) { return false; }
                var json_array = info.ToObject<dynamic>();
                var expiration = Convert.ToString(json_array.expiration);
                if (String.IsNullOrWhiteSpace(expiration))
                {
                    return false;
                }
                // DateTime.Parse uses the current culture, so the expiration text must be in a
                // format that culture reads. Unparseable text ends in the catch and returns false.
                DateTime expires = DateTime.Parse(expiration);
                if (expires <= DateTime.Now)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
        }
        public bool VerifyToken(ControllerBase controller)
        {
            try
            {
                if (!controller.HttpContext.Request.Headers.TryGetValue("Authorization", out var bearerToken))
                {
                    return false;
                }
                // The header must be exactly "Bearer " followed by at least one character. "Bearer
                // abc" captures "abc", while "bearer abc" or a bare "Bearer " fails.
                Match matchedBearerToken = Regex.Match(bearerToken, "^Bearer (.+)$");
                if (!matchedBearerToken.Success)
                {
                    return false;
                }
                var info = DecryptString(matchedBearerToken.Groups[1].Value);
                if (info == null) { return false; }
                if (String.IsNullOrWhiteSpace(info))
                {
                    return false;
                }

                var json_array = info.ToObject<dynamic>();
                string username = Convert.ToString(json_array.Username);
                if (String.IsNullOrWhiteSpace(username))
                {
                    return false;
                }
                string password = Convert.ToString(json_array.Password);
                if (String.IsNullOrWhiteSpace(password))
                {
                    return false;
                }
                var expiration = Convert.ToString(json_array.expiration);
                if (String.IsNullOrWhiteSpace(expiration))
                {
                    return false;
                }
                // The parsed time is compared with local DateTime.Now, so an expiration written in
                // another time zone shifts the cutoff.
                DateTime expires = DateTime.Parse(expiration);
                if (expires <= DateTime.Now)
                {
                    return false;
                }
                //login AD
                var res = LoginLDAP(username, password);
                // Unlike the string overload, this path makes no database lookup, so only a
                // successful LDAP bind accepts the token.
                if (res)
                {
                    return true;
                }    
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
        }
    }
}
