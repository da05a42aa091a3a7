/*
 * JSON conversion in both directions through one shared settings object, plus a helper that
 * extracts the bearer token from a controller's Authorization header.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace BrivoLix.Services
{
    public static class CSharpExtensions
    {
        /// <summary>
        /// Both conversions use these settings. Reference loops in an object graph are skipped
        /// instead of throwing, and null properties are left out when writing JSON.
        /// </summary>
        public static JsonSerializerSettings jsonOptions = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
        };
        public static string ToJsonString(this object o)
        {
            return JsonConvert.SerializeObject(o, jsonOptions);
        }
        public static T ToObject<T>(this string s)
        {
            return JsonConvert.DeserializeObject<T>(s, jsonOptions);
        }

        public static string GetBearer(this ControllerBase controller)
        {
            if (controller.HttpContext.Request.Headers.TryGetValue("Authorization", out var authorization))
            {
                // The exact prefix "Bearer " with one space is required. For example, "Bearer abc"
                // yields "abc", while "bearer abc" or a bare token returns null.
                var bearerMatch = Regex.Match(authorization, "^Bearer (.+)$");
                if (bearerMatch.Success)
                {
                    return bearerMatch.Groups[1].Value;
                }
            }
            return null;
        }
    }
}
