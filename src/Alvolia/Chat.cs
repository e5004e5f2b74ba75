/*
 * Serializable message record of sender, receiver, time and text; the parameterless constructor
 * leaves null strings and a DateTime.MinValue time.
 */
using System;

namespace Alvolia
{
    [Serializable]
    public class Chat
    {
        public string Message;
        public string Receiver;
        public string Sender;
        public DateTime Time;

        public Chat()
        {
        }

        public Chat(string sender, string receiver, DateTime time, string message)
        {
            Sender = sender;
            Receiver = receiver;
            Time = time;
            Message = message;
        }
    }
}
