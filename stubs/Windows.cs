// Stand-in for the Windows Runtime types that src/ uses, which do not run off Windows. Only the
// members that src/ calls are here. AppServiceConnection joins two ends inside one process: a
// message sent on one end is raised as RequestReceived on the other, and what that end's handler
// answers with SendResponseAsync comes back as the response's Message.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Metadata
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AllowForWebAttribute : Attribute
    {
    }
}

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<String, object>
    {
    }
}

namespace Windows.ApplicationModel.AppService
{
    public sealed class AppServiceConnection
    {
        private AppServiceConnection _otherEnd;

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        /// <summary>
        /// Two joined ends of one connection.
        /// </summary>
        public static (AppServiceConnection, AppServiceConnection) CreatePair()
        {
            var first = new AppServiceConnection();
            var second = new AppServiceConnection { _otherEnd = first };
            first._otherEnd = second;
            return (first, second);
        }

        public Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var request = new AppServiceRequest(message);
            _otherEnd.RequestReceived?.Invoke(_otherEnd, new AppServiceRequestReceivedEventArgs(request));
            return Task.FromResult(new AppServiceResponse(request.Response));
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }
    }

    public sealed class AppServiceRequest
    {
        public AppServiceRequest(ValueSet message)
        {
            Message = message;
        }

        public ValueSet Message { get; }

        internal ValueSet Response { get; private set; }

        public Task SendResponseAsync(ValueSet message)
        {
            Response = message;
            return Task.CompletedTask;
        }
    }

    public sealed class AppServiceResponse
    {
        public AppServiceResponse(ValueSet message)
        {
            Message = message;
        }

        public ValueSet Message { get; }
    }
}
