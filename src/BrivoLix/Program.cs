using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using System;
using System.IO;

namespace BrivoLix
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The log file sits under wwwroot/Logs beneath the application's base directory, not
            // the current working directory.
            var logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot", "Logs", "Log.txt");
            // Serilog writes Information and above, but only Warning and above from Microsoft
            // namespaces. The file rolls to a new one each day, or when a file reaches 5 MB, and
            // is flushed to disk every 3 seconds.
            Log.Logger = new LoggerConfiguration()
                
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
                .Enrich.FromLogContext()
                .WriteTo.File(logPath,
                    rollingInterval: RollingInterval.Day, //chu ky ghi log 1 ngày lại tạo 1 file log mới
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"
                    ,rollOnFileSizeLimit: true
                    ,fileSizeLimitBytes: 5000000 //kich thuoc 5mb
                    ,flushToDiskInterval: TimeSpan.FromSeconds(3)
                    )
                
                
                .CreateLogger();
            // The finally block flushes buffered log events whether the host stops normally or
            // with an exception.
            try
            {
                Log.Information("Start website");
                CreateHostBuilder(args)
                    .UseSerilog()
                    .Build()
                    .Run();
            }
            catch (Exception ex)
            {
                // Startup or run failures are logged as Fatal instead of escaping Main.
                Log.Fatal(ex, "Host terminated unexpectedly");
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }
         /// <summary>
         /// The web host uses Startup for services and pipeline and listens over plain HTTP on port
         /// 8443 on all network interfaces.
         /// </summary>
         public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>()
                        .UseUrls("http://0.0.0.0:8443");
                });
    }
}
