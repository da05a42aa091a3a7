/*
 * Publishes UTF-8 text messages to RabbitMQ, either to a named queue through the default exchange
 * or to a fanout exchange. Broker hosts, port and credentials are read once from configuration in
 * the constructor. Each send builds a fresh connection and channel, declares its target, publishes
 * one message and closes both. No exceptions are caught, so connection, declaration and publish
 * failures reach the caller.
 */
using Microsoft.Extensions.Configuration;
using RabbitMQ.Client;
using Serilog;
using System;
using System.Text;

namespace BrivoLix.Services
{
    public class RabbitMQ_Utils : IDisposable
    {
        public string[] RabbitMQHostName { get; set; }
        public int RabbitMQPort { get; set; }
        public string RabbitMQUserName { get; set; }
        public string RabbitMQPassword { get; set; }
        public RabbitMQ_Utils(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            // Hostname may list several brokers separated by ';', so "mq1;mq2" becomes
            // ["mq1","mq2"], which CreateConnection receives as a list of hosts to connect to.
            RabbitMQHostName = configuration["RabbitMQ:Hostname"].Split(';');
            RabbitMQPort = Convert.ToInt32(configuration["RabbitMQ:Port"]);
            RabbitMQUserName = configuration["RabbitMQ:UserName"];
            RabbitMQPassword = configuration["RabbitMQ:Password"];
        }
        public void SendMessageToQueue(string messageBody, string queueName)
        {
            var factory = new ConnectionFactory()
            {
                Port = RabbitMQPort,
                UserName = RabbitMQUserName,
                Password = RabbitMQPassword
            };

            using (var connection = factory.CreateConnection(RabbitMQHostName))
            using (var channel = connection.CreateModel())
            {
                // Declaring a queue that already exists with the same settings does nothing. If
                // the existing queue has different durable, exclusive or autoDelete flags, the
                // broker rejects the call.
                channel.QueueDeclare(queue: queueName,
                                     durable: false,
                                     exclusive: false,
                                     autoDelete: false,
                                     arguments: null);

                byte[] body = Encoding.UTF8.GetBytes(messageBody);

                // The empty exchange name selects the default exchange, which routes by queue
                // name, so routingKey must equal queueName.
                channel.BasicPublish(exchange: "",
                                     routingKey: queueName,
                                     basicProperties: null,
                                     body: body);
                // The channel is closed before its connection, and the using blocks dispose both
                // again afterwards.
                channel.Close();
                connection.Close();

                Log.Warning("Sent message to RabbitMQ queue " + queueName + ". Message: " + messageBody);
            }
        }
        public void SendMessageToExchange(string messageBody, string exchangeName)
        {
            var factory = new ConnectionFactory()
            {
                Port = RabbitMQPort,
                UserName = RabbitMQUserName,
                Password = RabbitMQPassword
            };

            using (var connection = factory.CreateConnection(RabbitMQHostName))
            using (var channel = connection.CreateModel())
            {
                // A fanout exchange copies each message to every bound queue and ignores the
                // routing key, which is why the key below is left empty. With no bound queues, the
                // message is dropped.
                channel.ExchangeDeclare(exchange: exchangeName,
                                        type: ExchangeType.Fanout,
                                        arguments: null);

                byte[] body = Encoding.UTF8.GetBytes(messageBody);

                channel.BasicPublish(exchange: exchangeName,
                                     routingKey: "",
                                     basicProperties: null,
                                     body: body);
                channel.Close();
                connection.Close();

                Log.Warning("Sent message to RabbitMQ exchange " + exchangeName + ". Message: " + messageBody);
            }
        }

        /// <summary>
        /// Holds no broker resources between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
