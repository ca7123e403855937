// Replacement for Livet's messenger (Livet is not served here): a view model raises messages, its view
// listens to Raised and acts on them.
using System;

namespace Livet.Messaging
{
    public class InteractionMessage : EventArgs
    {
        public InteractionMessage(string messageKey)
        {
            MessageKey = messageKey;
        }

        public string MessageKey { get; }
    }

    /// <summary>
    /// Asks the view to move to the state named by the key.
    /// </summary>
    public class TransitionMessage : InteractionMessage
    {
        public TransitionMessage(string messageKey) : base(messageKey)
        {
        }
    }

    public class InteractionMessenger
    {
        public event EventHandler<InteractionMessage> Raised;

        public void Raise(InteractionMessage message)
        {
            Raised?.Invoke(this, message);
        }
    }
}
