// Stand-in for the agent service, which talks to the devices and is not rebuilt here. It takes the
// other end of the page's connection, prints each message it gets, answers each with "response",
// and sends each "msg" text back to the page as "rx" with the same "cnx", as a device on a loop would.
using System;
using System.Text;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Stubs
{
    public sealed class AgentService
    {
        private readonly AppServiceConnection _connection;

        public AgentService(AppServiceConnection connection)
        {
            _connection = connection;
            _connection.RequestReceived += Connection_RequestReceived;
        }

        private async void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            ValueSet message = args.Request.Message;
            foreach (var item in message)
            {
                Console.WriteLine(item.Value is byte[] bytes
                    ? $"agent got {item.Key}: {Encoding.ASCII.GetString(bytes)} ({bytes.Length} bytes)"
                    : $"agent got {item.Key}: {item.Value}");
            }
            await args.Request.SendResponseAsync(new ValueSet { { "response", "ok" } });
            if (message.TryGetValue("msg", out object text))
            {
                await _connection.SendMessageAsync(new ValueSet { { "rx", text }, { "cnx", message["cnx"] } });
            }
        }
    }
}
