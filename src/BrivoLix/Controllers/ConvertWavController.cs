/*
 * Converts an audio source to WAV and returns the WAV bytes. The url query value is either an
 * http(s) address or a file path. An address is downloaded to a temp file, but only when its host
 * appears in the semicolon-separated ConvertWav:Hosts setting. A path is resolved inside the
 * ConvertWav:Folder directory. Either way the input goes through fFmpeg.ConvertWavAsync into a
 * temp .wav that is read into memory and then deleted. Every step appends to one shared list of
 * log entries, which OnGetAsync writes as a single Serilog entry in its finally block.
 */
using BrivoLix.Models;
using BrivoLix.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using BadRequestObjectResult = Microsoft.AspNetCore.Mvc.BadRequestObjectResult;

namespace BrivoLix.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ConvertWavController : ControllerBase
    {
        private readonly IHttpClientFactory _clientFactory;
        private FFmpeg_Utils fFmpeg;
        private readonly IConfiguration configuration;
        public ConvertWavController(FFmpeg_Utils fFmpeg_Utils, IHttpClientFactory clientFactory, IConfiguration configuration)
        {
            fFmpeg = fFmpeg_Utils;
            _clientFactory = clientFactory;
            this.configuration = configuration;
        }

        /// <summary>
        /// Any value starting with "http" (so "https" too) takes the download path, and everything
        /// else is treated as a path. Because the logs are written in finally, early returns and
        /// caught exceptions are logged along with the messages added by the helpers.
        /// </summary>
        public async Task<IActionResult> OnGetAsync(string url)
        {
            var logs = new List<log>();
            try
            {
                logs.Add(new log("Vào /api/ConvertWav. url: " + url));
                if (string.IsNullOrWhiteSpace(url))
                {
                    logs.Add(new log("string.IsNullOrWhiteSpace(url). return BadRequest(\"url empty\");"));
                    return BadRequest("url empty");
                }
                if (url.StartsWith("http"))
                {
                    logs.Add(new log("url.StartsWith(\"http\")"));
                    return await ConvertUrlAsync(logs, url);
                }
                else
                {
                    // GetFullPath resolves a relative url against folder and collapses ".."
                    // segments, so the prefix check keeps results inside folder: with folder
                    // /data/wav, "a/b.mp3" becomes /data/wav/a/b.mp3 and passes, while "../x.mp3"
                    // becomes /data/x.mp3 and fails. Appending the separator stops /data/wav2/...
                    // from matching.
                    var folder = Path.GetFullPath(configuration["ConvertWav:Folder"]);
                    url = Path.GetFullPath(url, folder);
                    if (!url.StartsWith(folder + Path.DirectorySeparatorChar) || !System.IO.File.Exists(url))
                    {
                        logs.Add(new log("!System.IO.File.Exists(url). return BadRequest(url + \" not exist\");"));
                        return BadRequest(url + " not exist");
                    }
                    // The download name reuses the input's base name, so "song.mp3" is returned as
                    // "song.wav".
                    var filename = Path.GetFileNameWithoutExtension(url);
                    return await ConvertFileAsync(logs, filename, url);
                }
            }
            catch (Exception ex)
            {
                logs.Add(new log(ex.ToString()+". return BadRequest(ex);"));
                return BadRequest(ex);
            }
            finally {
                Log.Information(logs.ToJsonString());
            }
        }
        /// <summary>
        /// Output goes to a fresh GUID-named temp path, so concurrent requests do not share files.
        /// Only the download path passes delete_input_file as true.
        /// </summary>
        private async Task<IActionResult> ConvertFileAsync(List<log>logs, string filename, string file_path, bool delete_input_file = false)
        {
            logs.Add(new log($"ConvertFileAsync. filename: {filename}. file_path: {file_path}. delete_input_file: {delete_input_file}"));
            var output_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                if (!System.IO.File.Exists(file_path))
                {
                    logs.Add(new log("!System.IO.File.Exists(file_path). return BadRequest(file_path+\" not exist\");"));
                    return BadRequest(file_path + " not exist");
                }
                    
                logs.Add(new log($"await fFmpeg.ConvertWavAsync({file_path}, {output_file});"));
                await fFmpeg.ConvertWavAsync(file_path, output_file);
                // The existence of the output file, not a return value, is what counts as a
                // successful conversion here.
                if (!System.IO.File.Exists(output_file))
                {
                    logs.Add(new log("!System.IO.File.Exists(output_file). return BadRequest(\"no output file\");"));
                    return BadRequest("no output file");
                }
                    
                // The bytes are read fully before finally deletes the temp file.
                // EnableRangeProcessing lets clients fetch byte ranges of that in-memory result.
                var file_byte = await System.IO.File.ReadAllBytesAsync(output_file);
                logs.Add(new log("return File(file_byte, \"audio/wav\", filename+\".wav\");"));
                var ret = File(file_byte, "audio/wav", filename + ".wav");
                ret.EnableRangeProcessing = true;
                return ret;
            }
            catch (Exception ex)
            {
                logs.Add(new log(ex.ToString()));
                logs.Add(new log("return BadRequest(ex);"));
                return BadRequest(ex);
            }
            finally
            {
                // Cleanup failures are swallowed, so they cannot replace the result already
                // chosen.
                try
                {
                    if (System.IO.File.Exists(output_file))
                    {
                        System.IO.File.Delete(output_file);
                    }
                }
                catch (Exception) { }
                try
                {
                    if (delete_input_file && System.IO.File.Exists(file_path))
                    {
                        System.IO.File.Delete(file_path);
                    }
                }
                catch (Exception) { }
            }
        }
        private async Task<IActionResult> ConvertUrlAsync(List<log> logs, string url)
        {
            logs.Add(new log("ConvertUrlAsync. url: " + url));
            // The downloaded input gets a .wav name whatever its real format. The "N" format gives
            // 32 hex digits without hyphens.
            var file_path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                var uri = new Uri(url);
                if (!configuration["ConvertWav:Hosts"].Split(';').Contains(uri.Host))
                {
                    logs.Add(new log("host not allowed. return BadRequest(url + \" not allowed\");"));
                    return BadRequest(url + " not allowed");
                }
                var filename = Path.GetFileNameWithoutExtension(uri.LocalPath);
                logs.Add(new log("filename: " + filename));
                var client = _clientFactory.CreateClient("my_http_client");
                using var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    // CreateNew throws if the path already exists. The stream is closed before
                    // conversion, so the file is complete when ffmpeg opens it.
                    using (var fs = new FileStream(file_path, FileMode.CreateNew))
                    {
                        await response.Content.CopyToAsync(fs);
                    }
                    logs.Add(new log("File saved to " + file_path));
                    // Passing true hands ownership of the downloaded file to ConvertFileAsync,
                    // which deletes it in its finally.
                    return await ConvertFileAsync(logs, filename, file_path, true);
                }
                else
                {
                    // A non-success upstream status is reported as 500 carrying the numeric code,
                    // for example 404.
                    logs.Add(new log("return StatusCode(500, $\"cannot download file. Status code: {(int)response.StatusCode}\");"));
                    return StatusCode(500,$"cannot download file. Status code: {(int)response.StatusCode}");
                }      
            }
            catch (Exception ex)
            {
                logs.Add(new log(ex.ToString()));
                // Only this path removes a partial download, for failures that happen before
                // ConvertFileAsync takes over the file.
                try
                {
                    if (System.IO.File.Exists(file_path))
                    {
                        System.IO.File.Delete(file_path);
                    }
                }
                catch (Exception) { }
                logs.Add(new log(" return StatusCode(500,ex);"));
                return StatusCode(500, ex);
            }
        }
    }
}
