/*
 * Backs a debug panel with change-notifying properties for a message, its type, an endpoint, a
 * method name and a list of key/value parameters. Commands add and remove parameters, send the
 * message to the app-wide message log, and import, whose handler has an empty body. Endpoint and
 * Method are only stored and raised here, and no code in this class reads them. Parameters starts
 * null and nothing here assigns it, so it must be set before AddParameter or RemoveParameter is
 * used.
 */
using Livet;
using Livet.Commands;
using Livet.Messaging;
using System.Windows.Controls;
using System.IO.Ports;


namespace RennoTec.ViewModels
{
    public class DebugViewModel : ViewModel
    {
        /// <summary>
        /// Has an empty body; nothing is set up here.
        /// </summary>
        public void Initialize()
        {

        }

        #region Message変更通知プロパティ
        private string _Message;

        public string Message
        {
            get
            { return _Message; }
            set
            {
                // Every setter in this file returns early on an equal value, so PropertyChanged
                // fires only on a real change.
                if (_Message == value)
                    return;
                _Message = value;
                RaisePropertyChanged("Message");
            }
        }
        #endregion

        #region MessageType変更通知プロパティ
        private MessageType _MessageType;

        public MessageType MessageType
        {
            get
            { return _MessageType; }
            set
            {
                if (_MessageType == value)
                    return;
                _MessageType = value;
                RaisePropertyChanged("MessageType");
            }
        }
        #endregion

        #region Endpoint変更通知プロパティ
        private string _Endpoint;

        public string Endpoint
        {
            get
            { return _Endpoint; }
            set
            { 
                if (_Endpoint == value)
                    return;
                _Endpoint = value;
                RaisePropertyChanged("Endpoint");
            }
        }
        #endregion

        #region Method変更通知プロパティ
        private string _Method;

        public string Method
        {
            get
            { return _Method; }
            set
            { 
                if (_Method == value)
                    return;
                _Method = value;
                RaisePropertyChanged("Method");
            }
        }
        #endregion

        #region Parameters変更通知プロパティ
        private Livet.ObservableSynchronizedCollection<SendParameter> _Parameters;

        public Livet.ObservableSynchronizedCollection<SendParameter> Parameters
        {
            get
            { return _Parameters; }
            set
            { 
                // This is a reference comparison, so assigning the same collection instance raises
                // no notification even if its contents changed.
                if (_Parameters == value)
                    return;
                _Parameters = value;
                RaisePropertyChanged("Parameters");
            }
        }
        #endregion

        #region AddParameterCommand
        private ListenerCommand<string> _AddParameterCommand;

        public ListenerCommand<string> AddParameterCommand
        {
            get
            {
                // ListenerCommand<string> passes the view's command parameter through as the new
                // key.
                if (_AddParameterCommand == null)
                    _AddParameterCommand = new ListenerCommand<string>(AddParameter);
                return _AddParameterCommand;
            }
        }
        public void AddParameter(string parameter)
        {
            // Adds a pair with the given key and an empty value; keys are not checked, so the same
            // key can be added twice.
            Parameters.Add(new SendParameter() { Key= parameter, Value= "" });
        }
        #endregion

        #region RemoveParameterCommand
        private ListenerCommand<SendParameter> _RemoveParameterCommand;

        public ListenerCommand<SendParameter> RemoveParameterCommand
        {
            get
            {
                if (_RemoveParameterCommand == null)
                    _RemoveParameterCommand = new ListenerCommand<SendParameter>(RemoveParameter);
                return _RemoveParameterCommand;
            }
        }
        /// <summary>
        /// SendParameter does not override Equals, so the item to remove is matched by reference to
        /// the instance the view passes.
        /// </summary>
        public void RemoveParameter(SendParameter parameter)
        {
            Parameters.Remove(parameter);
        }
        #endregion

        #region SendMessageCommand
        private ViewModelCommand _SendMessageCommand;

        public ViewModelCommand SendMessageCommand
        {
            get
            {
                if (_SendMessageCommand == null)
                    _SendMessageCommand = new ViewModelCommand(SendMessage);
                return _SendMessageCommand;
            }
        }
        public void SendMessage()
        {
            // Forwards the current Message and MessageType to the shared message log, with the
            // same true flag ContextMenuClass passes.
            App.MessageLogs.Send(this.Message, MessageType, true);
        }
        #endregion

        #region ImportCommand
        private ListenerCommand<string> _ImportCommand;

        public ListenerCommand<string> ImportCommand
        {
            get
            {
                if (_ImportCommand == null)
                    _ImportCommand = new ListenerCommand<string>(Import);
                return _ImportCommand;
            }
        }
        public void Import(string parameter)
        {
        }
        #endregion
    }
    
    /// <summary>
    /// A key/value pair that notifies on each change, so edits in the parameter list update the
    /// view.
    /// </summary>
    public class SendParameter : NotificationObject
    {
        #region Key変更通知プロパティ
        private string _Key;

        public string Key
        {
            get
            { return _Key; }
            set
            { 
                if (_Key == value)
                    return;
                _Key = value;
                RaisePropertyChanged("Key");
            }
        }
        #endregion

        #region Value変更通知プロパティ
        private string _Value;

        public string Value
        {
            get
            { return _Value; }
            set
            { 
                if (_Value == value)
                    return;
                _Value = value;
                RaisePropertyChanged("Value");
            }
        }
        #endregion

        public override string ToString()
        {
            // For example, Key "id" and Value "3" give "id=3"; a null part is concatenated as an
            // empty string.
            return Key + "=" + Value;
        }
    }
}
