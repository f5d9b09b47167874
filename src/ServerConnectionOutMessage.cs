/*
 * Outgoing envelope pairing an action string with any payload. Without attributes, Json.NET writes
 * the property names as declared.
 */
using Newtonsoft.Json;
using System;

namespace LorreTra
{
    class ServerConnectionOutMessage
    {
        public string Action { get; set; }
        public object Data { get; set; }

        public ServerConnectionOutMessage(string action, object data)
        {
            Action = action;
            Data = data;
        }
    }
}
