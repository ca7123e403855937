/*
 * Drives an entry form. On construction it fills Name and Mail from the saved profile. The entry
 * command is enabled only while both are non-empty. Entry sends them with the provider and item
 * from the event arguments and moves the view through "Sending" to "Sent", or back to "Entry" on
 * failure with Message holding the error text.
 */
using Livet;
using Livet.Commands;
using Livet.Messaging;
using System.Windows.Controls;
using System;
using RennoTec.Utils;
using RennoTec.Models.API;

namespace RennoTec.ViewModels
{
    #region EntryViewModel
    public class EntryViewModel : ViewModel
    {
        /// <summary>
        /// Only the EntryEventArgs constructor sets this; Entry reads its Provider and Item.
        /// </summary>
        private EntryEventArgs EntryArgs { get; set; }

        public EntryViewModel() : base()
        {
            Initialize();
        }

        /// <summary>
        /// Chaining to the parameterless constructor starts the profile load first. Because
        /// Initialize is async void, the load may finish after this constructor has returned.
        /// </summary>
        public EntryViewModel(EntryEventArgs e) : this()
        {
            EntryArgs = e;
            IsShown = true;
        }

        
        public bool IsShown
        {
            get;
            set;
        }




        #region Mail変更通知プロパティ
        private string _Mail;

        public string Mail
        {
            get
            { return _Mail; }
            set
            {
                if (_Mail == value)
                    return;
                _Mail = value;
                RaisePropertyChanged("Mail");
                // Name and Mail decide CanEntry, so each change asks the command to re-check
                // whether it can run.
                EntryCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion



        #region Name変更通知プロパティ
        private string _Name;

        public string Name
        {
            get
            { return _Name; }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                RaisePropertyChanged("Name");
                EntryCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion



        #region Message変更通知プロパティ
        private string _Message;

        public string Message
        {
            get
            { return _Message; }
            set
            {
                if (_Message == value)
                    return;
                _Message = value;
                RaisePropertyChanged("Message");
            }
        }
        #endregion

        private ViewModelCommand _EntryCommand;

        public ViewModelCommand EntryCommand
        {
            get
            {
                if (_EntryCommand == null)
                    _EntryCommand = new ViewModelCommand(Entry, CanEntry);
                return _EntryCommand;
            }
        }

        private bool CanEntry()
        {
            // For example, Name "X Y" with Mail "" gives false, and the command stays disabled.
            return !string.IsNullOrEmpty(Mail) && !string.IsNullOrEmpty(Name);
        }

        public async void Entry()
        {
            try
            {
                // The view switches to "Sending" before the request starts and to "Sent" only
                // after the reply text has been stored in Message.
                Messenger.Raise(new TransitionMessage("Sending"));
                Message = await new EntrySender().SendEntryAsync(new Models.Entry(EntryArgs.Provider, EntryArgs.Item, Name, Mail));
                Messenger.Raise(new TransitionMessage("Sent"));
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // HTTP failures show a localized resource string instead of the exception text;
                // any other exception shows its own message.
                Message = Properties.Resources.EntryFailed;
                Messenger.Raise(new TransitionMessage("Entry"));
            }
            catch (Exception e)
            {
                Message = e.Message;
                Messenger.Raise(new TransitionMessage("Entry"));
            }
        }

        public async void Initialize()
        {
            // Clears text left over from an earlier entry attempt or load error.
            Message = null;
            try
            {
                var profile = await Models.Settings.Current.LoadProfileAsync();
                // Joins last name, a space, then first name; last_name "A" and first_name "B" give
                // "A B".
                Name = profile.user_profiles.last_name + " " + profile.user_profiles.first_name;
                Mail = profile.notice_email;
            }
            catch (Exception e)
            {
                // Name and Mail stay empty for the user to fill in.
                Message = e.Message;
            }
        }

        
    }
    #endregion
}
