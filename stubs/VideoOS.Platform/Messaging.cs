// Stand-in for the Smart Client's SDK: messages and the Smart Client's message ids and task-panel data.
using System;

namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID source);

    public class Message
    {
        public Message(string messageId) : this(messageId, null)
        {
        }

        public Message(string messageId, object data)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; set; }
        public FQID RelatedFQID { get; set; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string SmartClientMessageButtonClickedIndication = "SmartClient.SmartClientMessageButtonClickedIndication";
            public const string SmartClientMessageCommand = "SmartClient.SmartClientMessageCommand";
            public const string SelectedCameraChangedIndication = "SmartClient.SelectedCameraChangedIndication";
            public const string PlaybackCurrentTimeIndication = "SmartClient.PlaybackCurrentTimeIndication";
            public const string GetSelectedCameraRequest = "SmartClient.GetSelectedCameraRequest";
            public const string GetTimelineSelectedIntervalRequest = "SmartClient.GetTimelineSelectedIntervalRequest";
        }
    }

    public enum SmartClientMessageDataTaskState
    {
        Active,
        Started,
        Completed,
        Failure
    }

    public enum SmartClientMessageDataType
    {
        TaskPanel,
        HighPriority
    }

    public class SmartClientMessageData
    {
        public object MessageId { get; set; }
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public bool IsClosable { get; set; }
        public double TaskProgress { get; set; }
        public SmartClientMessageDataTaskState TaskState { get; set; }
        public SmartClientMessageDataType MessageType { get; set; }
    }
}
