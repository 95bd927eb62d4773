// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): a plain push stand-in, the host's part delivers messages.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; internal set; }
        public string MessageId { get; internal set; }
        public IDictionary<string, string> Data { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        /// <summary>
        /// Nothing in this stub ever raises TokenReceived, and TokenReceivedEventArgs has no way to
        /// set Token, so no registration token arrives, unlike Firebase, which raises it with the
        /// device's token.
        /// </summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        /// <summary>Host-only: delivers a push message with these data to the subscribers.</summary>
        public static void StandInDeliverMessage(IDictionary<string, string> data, string from = "stand-in", string messageId = null)
        {
            var message = new FirebaseMessage { From = from, MessageId = messageId ?? Guid.NewGuid().ToString("N"), Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>()) };
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        }

        /// <summary>Host-only: removes every subscriber.</summary>
        public static void StandInReset()
        {
            MessageReceived = null;
            TokenReceived = null;
        }
    }
}
