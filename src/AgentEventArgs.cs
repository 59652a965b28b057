/*
 * Carries one AgentEvent: a connection number and a text payload, both set once in the constructor
 * and read through getter methods.
 */
using System;

namespace DryFireAgentConnection
{
    public sealed class AgentEventArgs
    {
        private int Connection;
        private String Data;
    
        public AgentEventArgs(int conn, String data)
        {
            Connection = conn;
            Data = data;
        }
    
        public String GetData()
        {
            return Data;
        }
    
        public int GetConnection()
        {
            return Connection;
        } 
    }
}
