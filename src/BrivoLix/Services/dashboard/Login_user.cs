/*
 * Checks a dashboard login. An encoded payload is unpacked into a user name, an encrypted password
 * and an encrypted expiry time. The login is accepted only when the expiry lies within ten minutes
 * of now and both credentials match the configured dashboard_user values. Any failure, including
 * malformed input, ends in false.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace BrivoLix.Services.dashboard
{
    public class Login_user
    {
        private IConfiguration configuration;
        private Crypto_js_aes crypto_Js_Aes;

        public Login_user(IConfiguration configuration, Crypto_js_aes crypto_Js_Aes)
        {
            this.configuration = configuration;
            this.crypto_Js_Aes = crypto_Js_Aes;
        }

        public bool Login(string login_data)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(login_data))
                {
                    return false;
                }
                // Drops the character at index 3 before Base64 decoding; input shorter than four
                // characters throws, which the catch turns into false.
                login_data = login_data.Remove(3, 1);
                byte[] base64EncodedBytes = System.Convert.FromBase64String(login_data);
                string data = Encoding.UTF8.GetString(base64EncodedBytes);
                User_data user_Data = JsonConvert.DeserializeObject<User_data>(data);
                var exp_time = crypto_Js_Aes.DecryptStringAES(user_Data.d, user_Data.k, user_Data.i);
                var date_exp = DateTime.Parse(exp_time);
                // Example: an expiry 15 minutes old or 11 minutes ahead is rejected, while one 5
                // minutes either way passes.
                if (date_exp < DateTime.Now.AddMinutes(-10) || date_exp > DateTime.Now.AddMinutes(10)) return false;
                var password = crypto_Js_Aes.DecryptStringAES(user_Data.password, user_Data.k, user_Data.i);
                if (user_Data.user_name == configuration["dashboard_user:name"] && password == configuration["dashboard_user:password"])
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// d, k and i are passed to DecryptStringAES as ciphertext, key and IV.
        /// </summary>
        public class User_data
        {
            public string user_name { get; set; }
            public string password { get; set; }
            public string d { get; set; }
            public string k { get; set; }
            public string i { get; set; }    
        }
    }
 }
