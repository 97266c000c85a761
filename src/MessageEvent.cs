/*
 * Holds one list entry: the message text, a type code string, and the time it was created,
 * formatted as 24-hour hours:minutes:seconds.
 */
using System;

namespace Melratra
{
    public class MessageEvent
    {
        private string _message;
        private string _messageType;
        private string _MessageTime;

        public MessageEvent(string msg,string msgtype)
        {
            Message = msg;
            MessageType = msgtype;
            MessageTime = DateTime.Now.ToString("HH:mm:ss");
        }

        public string Message { get => _message; set => _message = value; }
        public string MessageType { get => _messageType; set => _messageType = value; }
        public string MessageTime { get => _MessageTime; set => _MessageTime = value; }
    }


}
