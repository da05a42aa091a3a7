/*
 * Configures the ASP.NET Core host: services in ConfigureServices, the request pipeline in
 * Configure. Controllers use Newtonsoft JSON, and a SOAP endpoint exposes IDialerService. A named
 * HttpClient retries failed calls through Polly policies, and a React single-page app is served
 * from ClientApp. GlobalData, Login_user and the other services are registered as singletons, so
 * one instance is shared by all requests and threads.
 */
using BrivoLix.Services;
using BrivoLix.Services.dashboard;
using BrivoLix.Soap;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SpaServices;
using Microsoft.AspNetCore.SpaServices.ReactDevelopmentServer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Polly;
using Polly.Extensions.Http;
using SoapCore;
using System;
using System.Net.Http;
using System.ServiceModel;

namespace BrivoLix
{
    public class Startup
    {

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// Retries up to 7 times with a fixed 2-second wait, on transient HTTP errors and on any
        /// non-success status code.
        /// </summary>
        static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        {

           
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .OrResult(msg => !msg.IsSuccessStatusCode)
               .WaitAndRetryAsync(7, retryAttempt => TimeSpan.FromSeconds(2));
        }


        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews()
            .AddNewtonsoftJson(options =>
            {
                // DefaultContractResolver keeps JSON property names exactly as declared instead of
                // camel-casing them, and ReferenceLoopHandling.Ignore skips object cycles instead
                // of failing.
                options.SerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver();
                options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            });

            // In production, the React files will be served from this directory
            services.AddSoapCore();
            services.AddSpaStaticFiles(configuration =>
            {
                // Built React files are served from ClientApp/build.
                configuration.RootPath = "ClientApp/build";
            });

            services.AddSingleton<FFmpeg_Utils>();
            services.AddSingleton<Token>();
            services.AddSingleton<MySQLConfiguration>();

            // TryAddSingleton registers DialerService only if IDialerService has no registration
            // yet.
            services.TryAddSingleton<IDialerService, DialerService>();

            // thiết lập 1 bộ pollicy định nghĩa lại việc gọi các api tự động retry
            services.AddHttpClient("my_http_client")
                .AddTransientHttpErrorPolicy(p => p.RetryAsync(7))
                .AddPolicyHandler(GetRetryPolicy())
                .SetHandlerLifetime(TimeSpan.FromMinutes(5))
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    // Cookies are turned off so pooled handlers carry no cookie state between
                    // requests.
                    var handler = new HttpClientHandler()
                    {
                        UseCookies = false
                    };
                    return handler;
                });
            services.AddSingleton<GlobalData>();
            services.AddSingleton<Crypto_js_aes>();
            services.AddSingleton<Login_user>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
           
            // Development shows the detailed exception page; other environments send errors to
            // /Home/Error and add HSTS.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }
            app.UseHttpsRedirection();
            app.UseStaticFiles();
            app.UseSpaStaticFiles();

            app.UseRouting();
            app.UseAuthorization();

            // UseCors sits between UseRouting and UseEndpoints, where endpoint routing applies it,
            // and allows any origin, header and method.
            app.UseCors(builder => builder.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod());
            app.UseEndpoints(endpoints =>
            {
                // The SOAP endpoint uses BasicHttpBinding with DataContractSerializer at this
                // path.
                endpoints.UseSoapEndpoint<IDialerService>("/SOAP/DialerService.asmx", new BasicHttpBinding(), SoapSerializer.DataContractSerializer);

                endpoints.MapControllerRoute(
                 name: "default",
                 pattern: "{controller=Home}/{action=Index}/{id?}");
            });


            // UseSpa comes last, so requests not handled earlier fall through to the React app. In
            // Development the app comes from the npm "start" script instead of the build folder.
            app.UseSpa(spa =>
            {
                spa.Options.SourcePath = "ClientApp";

                if (env.IsDevelopment())
                {
                    spa.UseReactDevelopmentServer(npmScript: "start");
                }
            });
        }
    }
}
