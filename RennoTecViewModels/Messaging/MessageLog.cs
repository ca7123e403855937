using System;
using Livet;

namespace RennoTec.Messaging
{
    public class LogMessage
    {
        public DateTime At { get; } = DateTime.Now;
        public string Text { get; set; }
        public MessageType Type { get; set; }

        public override string ToString() => $"{At:HH:mm:ss} [{Type}] {Text}";
    }

    /// <summary>
    /// The app's messages: the latest for the status line, and the log of the ones that are kept.
    /// </summary>
    public class MessageLog : NotificationObject
    {
        public ObservableSynchronizedCollection<LogMessage> Messages { get; } = new ObservableSynchronizedCollection<LogMessage>();

        private LogMessage _Latest;

        public LogMessage Latest
        {
            get { return _Latest; }
            private set
            {
                _Latest = value;
                RaisePropertyChanged("Latest");
            }
        }

        /// <summary>
        /// Shows the message; keep also adds it to the log.
        /// </summary>
        public void Send(string text, MessageType type, bool keep)
        {
            var message = new LogMessage { Text = text, Type = type };
            Latest = message;
            if (keep)
                DispatcherHelper.UIDispatcher.Invoke(() => Messages.Add(message));
        }

        /// <summary>
        /// Shows a progress message, which the log does not keep.
        /// </summary>
        public void SendProgress(string text, MessageType type)
        {
            Send(text, type, false);
        }
    }
}
