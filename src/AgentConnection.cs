/*
 * Bridges an app service connection to an agent process and exposes it to web script through
 * AllowForWeb. Outgoing calls build a ValueSet with one keyed payload plus the current connection
 * id under "cnx" and send it without waiting for the reply. Incoming requests become AgentEvent
 * raises carrying the "cnx" number and the "rx" text. Several methods raise AgentEvent locally
 * with "!"-prefixed commands instead of sending anything. Only the first non-null connection is
 * kept, and Send also needs a nonzero id from SetAgentConnectionId.
 */
using System;
using System.Text;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace DryFireAgentConnection
{
    [global::Windows.Foundation.Metadata.AllowForWeb]
    public sealed class AgentConnection
    {
        /// <summary>
        /// Raised both for agent messages and for local "!" commands, so subscribers tell them
        /// apart by the text, and some local ones carry connection 0.
        /// </summary>
        public event EventHandler<AgentEventArgs> AgentEvent;
        /// <summary>
        /// Host and screen sizes are only stored and handed back by the getter pairs below; nothing
        /// here reads them otherwise.
        /// </summary>
        private double HostWidth;
        private double HostHeight;
        private uint ScreenWidth;
        private uint ScreenHeight;
        private AppServiceConnection _agentServiceConnection;
        /// <summary>
        /// Zero means no id has been assigned yet: Send returns -2 while it is zero, and every
        /// outgoing message carries this value as "cnx".
        /// </summary>
        private int ConnectionId;
        /// <summary>
        /// While this is positive, each Connect call decrements it and returns -1 without sending.
        /// </summary>
        private int _connectTest = 0;

        public AgentConnection(AppServiceConnection connection)
        {
            if (connection != null)
            {
                SetConnection(connection);
            }
        }

        /// <summary>
        /// Later calls are ignored once a connection is held, so the RequestReceived handler is
        /// attached at most once.
        /// </summary>
        public void SetConnection(AppServiceConnection connection)
        {
            if (connection != null && _agentServiceConnection == null)
            {
                _agentServiceConnection = connection;
                _agentServiceConnection.RequestReceived += AgentServiceConnection_RequestReceived;
            }
        }

        public void SetScreenSize(uint screenWidth, uint screenHeight)
        {
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
        }

        public uint GetScreenWidth()
        {
            return ScreenWidth;
        }

        public uint GetScreenHeight()
        {
            return ScreenHeight;
        }

        public void SetHostSize(Double width, Double height)
        {
            HostWidth = width;
            HostHeight = height;
        }

        public Double GetHostWidth()
        {
            return HostWidth;
        }

        public Double GetHostHeight()
        {
            return HostHeight;
        }

        public void CloseConnection()
        {
            // The id goes as text under "close" and again as a number under "cnx".
            AgentSend("close", ConnectionId.ToString());
        }

        public void SetAgentConnectionId(int connectionId)
        {
            ConnectionId = connectionId;
        }
        public void SetSwingPort(String port)
        {
            AgentSend("swing", port);
        }

        public void LoadFile(String fileName)
        {
            AgentSend("loadfile", fileName);
        }

        /// <summary>
        /// A missing "cnx" leaves connection at 0, and a non-numeric one makes Int32.Parse throw; a
        /// message without "rx" raises no event.
        /// </summary>
        private void AgentServiceConnection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            int connection = 0;

            if (args.Request.Message.TryGetValue("cnx", out object cnx))
            {
                connection = Int32.Parse(cnx.ToString());
            }
            if (args.Request.Message.TryGetValue("rx", out object rx))
            {
                if (this.AgentEvent != null)
                {
                    var handler = this.AgentEvent;
                    handler(this, new AgentEventArgs(connection, rx.ToString()));
                }
            }
        }


        /// <summary>
        /// Returns -1 when blocked or unconnected, else 0 after queuing "client"; unlike Send it
        /// needs no connection id.
        /// </summary>
        public int Connect(String data)
        {
            if (_connectTest > 0)
            {
                _connectTest--;
                return -1;
            }
            if (_agentServiceConnection == null)
            {
                return -1;
            }
            AgentSend("client", data);
            return 0;
        }

    
        public int Send(String data)
        {
            if (_agentServiceConnection == null)
            {
                return -1;
            }
    
            if (ConnectionId == 0)
            {
                return -2;
            }

            // Text such as "savebin:ab" goes as 10 ASCII bytes under "bin" instead of as a string
            // under "msg"; non-ASCII characters become '?'.
            if (data.StartsWith("savebin:"))
            {
                byte[] dataBytes = Encoding.ASCII.GetBytes(data);
                AgentSendBinary("bin", dataBytes);
                return 0;
            }
    
            AgentSend("msg", data);
    
            return 0;
        }
    
        /// <summary>
        /// These local commands never reach the agent; the first three carry connection 0 and the
        /// rest the current id.
        /// </summary>
        public void BluetoothScan()
        {
            AgentEvent?.Invoke(this, new AgentEventArgs(0, "!ble"));
        }
    

        public void GunMotionEvent(String eventCode)
        {
            AgentEvent?.Invoke(this, new AgentEventArgs(0, "!gm " + eventCode));
        }

        public void StartSimPluginDetection(String state)
        {
            // No separator is inserted, so state "on" yields "!simplugon".
            AgentEvent?.Invoke(this, new AgentEventArgs(0, "!simplug" + state));
        }

        public void GetSaveFilename(String reply)
        {
            AgentEvent?.Invoke(this, new AgentEventArgs(ConnectionId, "!getfile:"+reply));
        }
    
        public void ShotSound(String opt)
        {
            AgentEvent?.Invoke(this, new AgentEventArgs(ConnectionId, "!shot:" + opt));
        }

        public void sendProjection(String data)
        {
            AgentEvent?.Invoke(this, new AgentEventArgs(ConnectionId, "!proj:"+data));
        }
    
        /// <summary>
        /// Being async void, the caller resumes at the first await, before the agent replies; with
        /// no connection the message is built and dropped.
        /// </summary>
        private async void AgentSend(String key, String data)
        {
            var newMessage = new ValueSet();
            newMessage.Add(key, data);
            newMessage.Add("cnx", this.ConnectionId);
            
            if (_agentServiceConnection != null)
            {
                AppServiceResponse appServiceResponse = await _agentServiceConnection.SendMessageAsync(newMessage);
                if (appServiceResponse.Message != null)
                {
                    object response = appServiceResponse.Message["response"];
                }
            }
        }
    
        /// <summary>
        /// Works like AgentSend, but the payload under key is a byte array.
        /// </summary>
        private async void AgentSendBinary(String key, byte[] data)
        {
            var newMessage = new ValueSet();
            newMessage.Add(key, data);
            newMessage.Add("cnx", this.ConnectionId);
            
            if (_agentServiceConnection != null)
            {
                AppServiceResponse appServiceResponse = await _agentServiceConnection.SendMessageAsync(newMessage);
                if (appServiceResponse.Message != null)
                {
                    object response = appServiceResponse.Message["response"];
                }
            }
        }
    }
}
