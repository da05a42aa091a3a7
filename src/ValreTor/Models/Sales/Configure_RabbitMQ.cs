/*
 * Publishes a text message to a named RabbitMQ queue, reading host list, port and optional
 * credentials from configuration on every call. Each call opens its own connection and channel,
 * declares the queue, publishes the UTF-8 bytes and disposes both before returning. Any failure is
 * logged and the send is retried by calling itself again.
 */
using Microsoft.Extensions.Configuration;
using RabbitMQ.Client;
using Serilog;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ValreTor.Models.Sales
{
    public class Configure_RabbitMQ
    {
        public IConfiguration Configuration { get; }

        public Configure_RabbitMQ(IConfiguration Configuration)
        {
           
            this.Configuration = Configuration;
        }
        public async Task SendMessageAsync(string message, string? queue, int solan=0)
        {
            try
            {
                // The setting may list several hosts separated by semicolons, and the whole list
                // is handed to the connection so the client can try them.
                var hostName = Configuration["RabbitMQ:Hostname"].Split(';').ToList();
                // A missing or non-numeric port throws here, which sends the call into the logging
                // and retry path.
                var factory = new ConnectionFactory() { Port = int.Parse(Configuration["RabbitMQ:Port"]) };
                // Credentials are applied only when both are non-empty; otherwise the factory
                // keeps its defaults.
                if (!string.IsNullOrEmpty(Configuration["RabbitMQ:UserName"]) && !string.IsNullOrEmpty(Configuration["RabbitMQ:Password"]))
                {
                    factory.UserName = Configuration["RabbitMQ:UserName"];
                    factory.Password = Configuration["RabbitMQ:Password"];
                }
                using (var connection = factory.CreateConnection(hostName))
                {
                    using (var channel = connection.CreateModel())
                    {
                        channel.QueueDeclare(queue: queue, durable: false, exclusive: false, autoDelete: false, arguments: null);
                        var body = Encoding.UTF8.GetBytes(message);
                        // The empty exchange name is the default exchange, which routes by queue
                        // name, so the routing key must equal the queue.
                        channel.BasicPublish(exchange: "", routingKey: queue, basicProperties: null, body: body);

                        channel.BasicQos(prefetchSize: 0, prefetchCount: 10, global: false);

                    }
                }
            }
            catch(Exception ex)
            {
                // The log entry includes the full message body and the attempt number.
                Log.Error("Loi SendMessage Queue " + queue + " --- mess : " + message + " -- lan " + solan + "--Error--" + ex.ToString());

                // Retry count starts at zero, so one call makes at most four attempts, each
                // opening a new connection and logging its failure; the last failure is thrown.
                if (solan < 3)
                {
                    await SendMessageAsync(message, queue, solan+1);
                }
                else
                {
                    throw;
                }
            }
        }


    }
}
