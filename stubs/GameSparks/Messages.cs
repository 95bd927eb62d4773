// Stand-in for the GameSparks SDK's server messages (GameSparks.Api.Messages): the host delivers them with GS.DeliverMessage.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public abstract class GSMessage
    {
        protected GSMessage(GSData data) { BaseData = data; }

        /// <summary>The whole message.</summary>
        protected GSData BaseData { get; }
    }

    public class ScriptMessage : GSMessage
    {
        internal ScriptMessage(GSData data) : base(data) { }

        /// <summary>Receives each ScriptMessage at the frame after it arrived.</summary>
        public static Action<ScriptMessage> Listener;

        public string ExtCode => BaseData.GetString("extCode");

        public GSData Data => BaseData.GetGSData("data");

        public string MessageId => BaseData.GetString("messageId");
    }

    public class UploadCompleteMessage : GSMessage
    {
        internal UploadCompleteMessage(GSData data) : base(data) { }

        /// <summary>Receives each UploadCompleteMessage at the frame after it arrived.</summary>
        public static Action<UploadCompleteMessage> Listener;
    }
}
