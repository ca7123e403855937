/*
 * Drives a settings panel that covers account login, device registration, the registered-device
 * list and the user's bookshelves. Most properties pass through to the Settings object in Setting,
 * which must be assigned before Initialize runs or any property that reads it is bound. Because
 * Settings changes are not observed, each operation raises the affected property names by hand
 * when it ends. Initialize and Login call into Settings and turn each exception type into values
 * for IsOpen, LoginFailed, Offline and SelectedIndex. Shelf commands and drag-and-drop edit rows
 * in RennoTecEntities.CurrentEntities, save, then raise "Shelves" so the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Security.Authentication;
using Livet.Commands;
using RennoTec.Models;
using RennoTec.Models.Utils;
using RennoTec.Views.Contents;
using GongSolutions.Wpf.DragDrop;
using RennoTec.Properties;
using System.Windows;
using RennoTec.Utils;
using System.Diagnostics;

namespace RennoTec.ViewModels
{
    /// <summary>
    /// Implements the GongSolutions IDropTarget so that shelves can be reordered by dragging them
    /// within the bound shelf list.
    /// </summary>
    public class SettingViewModel : Livet.ViewModel, IDropTarget
    {
        /// <summary>
        /// Raised with null event args after Initialize succeeds, when an offline start still has
        /// stored authorization, and when Login succeeds or fails offline while already authorized.
        /// </summary>
        public event EventHandler AuthorizationSucceeded;

        /// <summary>
        /// Every pass-through getter below reads this without a null check. Only RegistryLimited
        /// tests it first.
        /// </summary>
        public Settings Setting { get; set; }
        
        /// <summary>
        /// Read-only. Initialize raises its change so the view picks up the value Settings holds.
        /// </summary>
        public string DeviceId
        {
            get { return Setting.DeviceId; }
        }

        public string LoginId
        {
            get { return Setting.LoginId; }
            // Refreshes LoginCommand's CanExecute because CanLogin depends on both LoginId and
            // UserPassword.
            set
            {
                Setting.LoginId = value;
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public string UserPassword
        {
            get { return Setting.UserPassword; }
            // Same write-through and command refresh as LoginId.
            set
            {
                Setting.UserPassword = value;
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Has no notification of its own. Initialize, Login, Open and the IsOpen setter raise
        /// "Authorized" after anything that may change it.
        /// </summary>
        public bool Authorized
        {
            get { return Setting.Authorized; }
        }

        public string Message
        {
            get { return Setting.Message; }
        }

        public Livet.ObservableSynchronizedCollection<Device> Devices
        {
            get { return Setting.Devices; }
        }

        /// <summary>
        /// Builds a new collection on every read, so raising "Shelves" makes the binding fetch a
        /// fresh list. Index 0 is always the synthetic default shelf with Id 0, which has no row in
        /// the context.
        /// </summary>
        public Livet.ObservableSynchronizedCollection<Shelf> Shelves
        {
            get
            {
                var context = RennoTecEntities.CurrentEntities;
                // Decides whether the default entry shows as selected. For example, if no shelf
                // row has Selected set, the Id 0 entry is the selected one.
                var anySelected = context.Shelf.Where(x => x.Selected).Count() > 0;

                var shelfList = new Livet.ObservableSynchronizedCollection<Shelf>();
                //デフォルトの本棚追加！
                shelfList.Add(new Shelf
                {
                    Name = "マイ本棚",
                    Id = 0,
                    Selected = !anySelected
                });

                // Rows follow the default entry in ascending Order. AddShelf sets Order from a new
                // shelf's Id, and Drop swaps Order values between shelves.
                context.Shelf.OrderBy(x => x.Order).ToArray().ForEach(shelfList.Add);

                return shelfList;
            }
        }

        public bool NeedRegistryDevice
        {
            get
            {
                return _NeedRegistryDevice;
            }
            set
            {
                // Like the other backed flags below, it raises a change only when the value
                // actually differs.
                if (_NeedRegistryDevice == value) return;
                _NeedRegistryDevice = value;
                RaisePropertyChanged("NeedRegistryDevice");
            }
        }
        private bool _NeedRegistryDevice;
        
        public bool LoginFailed
        {
            get
            {
                return _LoginFailed;
            }
            set
            {
                if (_LoginFailed == value) return;
                _LoginFailed = value;
                RaisePropertyChanged("LoginFailed");
            }
        }
        private bool _LoginFailed;

        /// <summary>
        /// True as soon as one device is listed. With an empty Devices list it is false.
        /// </summary>
        public bool RegistryLimited
        {
            get { return Setting != null && Devices.Any(); }
        }

        /// <summary>
        /// Setting this raises the device, message and authorization bindings before IsOpen itself,
        /// so the panel's content is current when it opens or closes.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _IsOpen;
            }
            set
            {
                if (_IsOpen == value) return;
                _IsOpen = value;
                RaisePropertyChanged("Devices");
                RaisePropertyChanged("Message");
                RaisePropertyChanged("Authorized");
                RaisePropertyChanged("RegistryLimited");
                // Whenever the value changes and the user is not authorized, the Account page
                // (index 0) is forced, whether the panel is opening or closing.
                if (!Authorized)
                    SelectedIndex = (int)SelectedPage.Account;
                RaisePropertyChanged("IsOpen");
            }
        }
        private bool _IsOpen;

        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                if (_IsLoading == value) return;
                _IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private bool _IsLoading;

        public bool Offline
        {
            get
            {
                return _Offline;
            }
            set
            {
                if (_Offline == value) return;
                _Offline = value;
                RaisePropertyChanged("Offline");
            }
        }
        private bool _Offline;


        /// <summary>
        /// Holds the page index, which follows SelectedPage order: Account 0, Shelf 1, Dictionary
        /// 2, Version 3.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                if (_SelectedIndex == value) return;
                _SelectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }
        private int _SelectedIndex;


        public string SignUpPath
        {
            get { return Models.API.NortaVioAuth.SignUpPath; }
        }

        public VersionInfo VersionInfo { get; set; }

        public SettingViewModel()
        {
        }

        /// <summary>
        /// Raises the credential bindings first so the view shows the stored values, then registers
        /// the device through Settings. Each exception type decides whether the panel stays open
        /// and which page it shows.
        /// </summary>
        public async Task Initialize()
        {
            LogManager.Logger.Debug("Setting Initialize");

            RaisePropertyChanged("DeviceId");
            RaisePropertyChanged("LoginId");
            RaisePropertyChanged("UserPassword");

            try
            {
                // On success the handler fires, and control then passes the finally block to the
                // closing steps at the end of the method.
                await Setting.RegistryDevice();
                AuthorizationSucceeded(this, null);
            }
            catch (OfflineException)
            {
                // OfflineException path: a user with stored authorization continues offline with a
                // warning, while an unauthorized user gets an error and must connect.
                var version = ((App)Application.Current).Version.Title;

                if (!Setting.Authorized)
                {
                    App.MessageLogs.Send(string.Format(Resources.NeedConnectAndLogin, version), MessageType.Error, true);
                }
                else
                {
                    App.MessageLogs.Send(string.Format(Resources.OfflineAuthorized, version), MessageType.Warning, true);
                    AuthorizationSucceeded(this, null);
                }
                // The panel opens only when the user is not authorized. If IsOpen already held
                // that value, its setter returns early, so the next line is what guarantees the
                // page.
                IsOpen = !Setting.Authorized;
                // An authorized user gets Dictionary (2), anyone else gets Account (0).
                SelectedIndex = Authorized ? (int)SelectedPage.Dictionary : (int)SelectedPage.Account;
                return;
            }
            catch (LoginFailedException)
            {
            }
            catch (RegistryDeviceException)
            {
                // The failure flag is set, then control falls through to close the panel, just as
                // with LoginFailedException.
                LoginFailed = true;
            }
            catch (LoginException)
            {
                // Rethrown after the finally block runs, so it propagates out of Open as well.
                throw;
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException is handled exactly as OfflineException is above.
                var version = ((App)Application.Current).Version.Title;

                if (!Authorized)
                {
                    App.MessageLogs.Send(string.Format(Resources.NeedConnectAndLogin, version), MessageType.Error, true);
                }
                else
                {
                    App.MessageLogs.Send(string.Format(Resources.OfflineAuthorized, version), MessageType.Warning, true);
                    AuthorizationSucceeded(this, null);
                }
                IsOpen = !Setting.Authorized;
                SelectedIndex = Authorized ? (int)SelectedPage.Dictionary : (int)SelectedPage.Account;
                return;
            }
            catch (AuthenticationException)
            {
                // Leaves the panel open with the failure flag set. If the user is unauthorized,
                // the IsOpen setter has already moved to the Account page.
                IsOpen = true;
                LoginFailed = true;
                return;
            }
            catch (ArgumentException)
            {
                // Also opens the panel, but clears the failure flag instead.
                IsOpen = true;
                LoginFailed = false;
                return;
            }
            finally
            {
                // Runs on every path, including the early returns and the rethrow, so loading
                // always ends and the bindings are refreshed.
                IsLoading = false;
                RaisePropertyChanged("Message");
                RaisePropertyChanged("OpenPage");
                RaisePropertyChanged("Devices");
                RaisePropertyChanged("RegistryLimited");
                RaisePropertyChanged("Authorized");
            }

            // Reached only after success or one of the catches that fall through (LoginFailedException,
            // RegistryDeviceException).
            IsOpen = false;
            // Moves to Version (3) when authorized, otherwise to Account (0).
            ShowAbout();
        }

        /// <summary>
        /// Offers a move only when both the dragged item and the target are Shelf objects and
        /// neither is the default shelf with Id 0. In every other case dropInfo is left untouched.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            var source = dropInfo.Data as Shelf;
            var dest = dropInfo.TargetItem as Shelf;

            if (source == null || dest == null)
            {
                return;
            }

            //上段は移動させない
            if (source.Id == 0 || dest.Id == 0)
            {
                return;
            }

            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Swaps the Order values of the dragged shelf and the target rather than inserting one
        /// before the other. For example, a source with Order 3 dropped on a target with Order 5
        /// leaves the target at 3 and the source at 5.
        /// </summary>
        async void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var dest = dropInfo.TargetItem as Shelf;
            var source = dropInfo.Data as Shelf;
            var context = RennoTecEntities.CurrentEntities;
            // The target's Order is saved first because the next steps overwrite it.
            var order = dest.Order;
            // Both rows are fetched by Id from the current context so that the context tracks and
            // saves the changes.
            var destShelf = context.Shelf.Find(dest.Id);
            destShelf.Order = source.Order;
            var sourceShelf = context.Shelf.Find(source.Id);
            sourceShelf.Order = order;
            await context.SaveChangesAsync();

            RaisePropertyChanged("Shelves");
        }

        #region AddShelfCommand
        public ViewModelCommand AddShelfCommand
        {
            get
            {
                if (_AddShelfCommand == null)
                    _AddShelfCommand = new ViewModelCommand(AddShelf);
                return _AddShelfCommand;
            }
        }
        private ViewModelCommand _AddShelfCommand;
        /// <summary>
        /// A null or empty name from the prompt cancels without adding anything.
        /// </summary>
        public async void AddShelf()
        {
            var name = PromptDialog.Prompt("本棚名を入力してください", "本棚追加");
            if (name == null || name == "") return;

            var newShelf = new Shelf(name);

            var context = RennoTecEntities.CurrentEntities;
            context.Shelf.Add(newShelf);
            // Id is read only after this first save. It then becomes Order, and a second save
            // stores that value.
            await context.SaveChangesAsync();
            newShelf.Order = newShelf.Id;
            await context.SaveChangesAsync();

            RaisePropertyChanged("Shelves");

            // Rebuilds the bookshelf view so that the new shelf appears there too.
            App.ViewModelRoot.BookShelves.Initialize();
        }
        #endregion

        #region LoginCommand
        public ViewModelCommand LoginCommand
        {
            get
            {
                if (_LoginCommand == null)
                    _LoginCommand = new ViewModelCommand(Login, CanLogin);
                return _LoginCommand;
            }
        }
        private ViewModelCommand _LoginCommand;

        /// <summary>
        /// Only a null LoginId or UserPassword disables the command. Empty strings still allow a
        /// login.
        /// </summary>
        public bool CanLogin()
        {
            return LoginId != null && UserPassword != null;
        }

        public async void Login()
        {
            // Ignores repeated invocations while a login or device operation is running.
            if (IsLoading) return;
            IsLoading = true;

            try
            {
                var result = await Setting.Login(LoginId, UserPassword);
                // A false result leaves the panel open and LoginFailed unchanged, and only clears
                // Offline.
                if (result)
                {
                    LoginFailed = false;
                    // The settings are saved before Close so that the new login is persisted
                    // before the panel hides and the page changes.
                    Setting.Save();
                    Close();
                    AuthorizationSucceeded(this, null);
                }
                Offline = false;
            }
            catch (InvalidOperationException)
            {
                // Treated as a lost connection. A user who is already authorized can still
                // proceed.
                Offline = true;
                if (Authorized)
                {
                    AuthorizationSucceeded(this, null);
                }
            }
            catch
            {
                // Any other failure sets LoginFailed from whether Settings reports that access was
                // granted.
                Offline = false;
                LoginFailed = !Setting.AccessGranted;
            }
            finally
            {
                IsLoading = false;
                RaisePropertyChanged("Devices");
                RaisePropertyChanged("Message");
                RaisePropertyChanged("Authorized");
                RaisePropertyChanged("RegistryLimited");
            }
            // Reached on every completed path, because the catch-all keeps exceptions inside. With
            // authorization it refreshes shelves and the welcome view, then sends the store home
            // if the root is on index 2, or switches to the store otherwise.
            if (Authorized)
            {
                App.ViewModelRoot.BookShelves.Initialize();
                App.ViewModelRoot.Welcome.Update();
                if (App.ViewModelRoot.SelectedIndex == 2)
                {
                    App.ViewModelRoot.Store.GoHome();
                }
                else
                {
                    App.ViewModelRoot.ShowStore();
                }
            }
        }
        #endregion

        #region RevokeDeviceCommand
        public ListenerCommand<Device> RevokeDeviceCommand
        {
            get
            {
                if (_RevokeDeviceCommand == null)
                    _RevokeDeviceCommand = new ListenerCommand<Device>(RevokeDevice);
                return _RevokeDeviceCommand;
            }
        }
        private ListenerCommand<Device> _RevokeDeviceCommand;

        /// <summary>
        /// The device is removed from the local list only when Settings reports success. Any
        /// exception shows an error message instead, and the finally block always clears IsLoading.
        /// </summary>
        public async void RevokeDevice(Device parameter)
        {
            try
            {
                IsLoading = true;
                var result = await Setting.RevokeDeviceAsync(parameter);
                if (result)
                {
                    // Removing the last device turns RegistryLimited false, so that binding is
                    // raised as well.
                    Devices.Remove(parameter);
                    RaisePropertyChanged("Devices");
                    RaisePropertyChanged("RegistryLimited");
                }
            }
            catch (Exception)
            {
                App.MessageLogs.Send(Resources.RevokeDeviceFailed, MessageType.Error, true);
            }
            finally
            {
                IsLoading = false;
            }
        }
        #endregion

        #region ShelfEditCommand
        public ListenerCommand<Shelf> ShelfEditCommand
        {
            get
            {
                if (_ShelfEditCommand == null)
                    _ShelfEditCommand = new ListenerCommand<Shelf>(ShelfEdit);
                return _ShelfEditCommand;
            }
        }
        private ListenerCommand<Shelf> _ShelfEditCommand;

        /// <summary>
        /// Renames the shelf row that has the same Id and stamps UpdatedAt with local time.
        /// </summary>
        public async void ShelfEdit(Shelf parameter)
        {
            try
            {
                var name = PromptDialog.Prompt("本棚名を入力してください", "本棚編集", parameter.Name);
                if (name == null || name == "") return;

                var context = RennoTecEntities.CurrentEntities;
                var shelf = context.Shelf.Find(parameter.Id);
                shelf.Name = name;
                shelf.UpdatedAt = DateTime.Now;
                await context.SaveChangesAsync();
                RaisePropertyChanged("Shelves");

                //選択している場所を変更しようとした場合、変更する。
                if (shelf.Selected && App.ViewModelRoot.SelectedIndex == 1)
                {
                    // The window title becomes the version title, " - " and the new name, but only
                    // when the renamed shelf is the selected one and the root is on index 1.
                    App.ViewModelRoot.WindowTitle = ((App)Application.Current).Version.Title + " - " + name;
                }
            }
            catch (Exception)
            {
                // The default shelf has no row to rename, and a failed save keeps the old name.
                App.MessageLogs.Send(Resources.ShelfEditFailed, MessageType.Error, true);
            }
        }
        #endregion

        #region ShelfDeleteCommand
        public ListenerCommand<Shelf> ShelfDeleteCommand
        {
            get
            {
                if (_ShelfDeleteCommand == null)
                    _ShelfDeleteCommand = new ListenerCommand<Shelf>(ShelfDelete);
                return _ShelfDeleteCommand;
            }
        }
        private ListenerCommand<Shelf> _ShelfDeleteCommand;

        /// <summary>
        /// Deletes a shelf. If it holds books, the user is asked before the books' rows and files
        /// are removed along with it.
        /// </summary>
        public async void ShelfDelete(Shelf parameter)
        {
            try
            {
                // Captured before the lookup below replaces parameter, so the title update uses
                // the selection state of the listed item.
                var selected = parameter.Selected;
                var books = new List<Book>();

                var context = RennoTecEntities.CurrentEntities;
                // The listed shelf may belong to a context that BookShelves.Initialize disposed, so it
                // is found again in the context in use. The default shelf (Id 0) has no row.
                parameter = context.Shelf.Find(parameter.Id) ?? parameter;
                // Collects every book row that points to this shelf.
                books = context.Book.Where(book => book.ShelfId == parameter.Id).ToList();

                if (books.Count > 0)
                {
                    // Answering No leaves the shelf and its books unchanged, but BookShelves is
                    // still re-initialized afterwards.
                    var result = System.Windows.MessageBox.Show(parameter.Name + "に本が存在されていますが、すべての本を削除してもよろしいですか?", "", System.Windows.MessageBoxButton.YesNo);

                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        // The shelf goes first: the default shelf has no row, so its removal throws
                        // before any book is marked for removal.
                        context.Shelf.Remove(parameter);

                        context.Book.RemoveRange(books);

                        await context.SaveChangesAsync();

                        books.ForEach(book =>
                        {
                            // Each book file is deleted from disk only after its row is gone, so a
                            // failed save leaves every book readable. Files that no longer exist
                            // are skipped.
                            if (System.IO.File.Exists(book.Path))
                                System.IO.File.Delete(book.Path);
                        });

                        // Deleting the selected shelf while the root is on index 1 resets the
                        // title to the default shelf's name.
                        RaisePropertyChanged("Shelves");

                        //選択している場所を削除しようとした場合、本棚メニューを表示する。
                        if (selected && App.ViewModelRoot.SelectedIndex == 1)
                        {
                            App.ViewModelRoot.WindowTitle = ((App)Application.Current).Version.Title + " - " + "マイ本棚";
                        }
                    }
                }
                else
                {
                    // A shelf with no books is removed without asking.
                    context.Shelf.Remove(parameter);
                    await context.SaveChangesAsync();
                    RaisePropertyChanged("Shelves");

                    //選択している場所を削除しようとした場合、本棚メニューを表示する。
                    if (selected && App.ViewModelRoot.SelectedIndex == 1)
                    {
                        App.ViewModelRoot.WindowTitle = ((App)Application.Current).Version.Title + " - " + "マイ本棚";
                    }
                }
                // Runs after both branches, including a declined prompt.
                App.ViewModelRoot.BookShelves.Initialize();
            }
            catch (Exception)
            {
                // Covers failures in the lookup, the removal, the save or the file deletion.
                App.MessageLogs.Send(Resources.ShelfDeleteFailed, MessageType.Error, true);
            }
        }
        #endregion


        #region ShelfSelectCommand
        public ListenerCommand<Shelf> ShelfSelectCommand
        {
            get
            {
                if (_ShelfSelectCommand == null)
                    _ShelfSelectCommand = new ListenerCommand<Shelf>(ShelfSelect);
                return _ShelfSelectCommand;
            }
        }
        private ListenerCommand<Shelf> _ShelfSelectCommand;

        /// <summary>
        /// Selection rule: at most one shelf row has Selected set, and having none means the
        /// default shelf is selected.
        /// </summary>
        public async void ShelfSelect(Shelf parameter)
        {
            try
            {
                var context = RennoTecEntities.CurrentEntities;
                var shelf = context.Shelf.Find(parameter.Id);

                //Nullの場合はデフォルトの本棚！
                if (shelf == null)
                {
                    // Find returns null for the default shelf's Id 0, so choosing it clears every
                    // selected row.
                    var selectedShelves = context.Shelf.Where(x => x.Selected);
                    if (selectedShelves != null)
                    {
                        foreach (var selectedShelf in selectedShelves)
                        {
                            selectedShelf.Selected = false;
                        }

                        await context.SaveChangesAsync();
                        RaisePropertyChanged("Shelves");
                    }
                }
                else
                {
                    //すでに選択している場合は処理を行わない！
                    if (shelf.Selected)
                        return;

                    // Clears only the first selected row, which relies on the rule that at most
                    // one row is selected.
                    var selectedShelf = context.Shelf.FirstOrDefault(x => x.Selected);
                    if (selectedShelf != null)
                    {
                        selectedShelf.Selected = false;
                    }

                    shelf.Selected = true;
                    await context.SaveChangesAsync();

                    RaisePropertyChanged("Shelves");
                }

                //選択している場所を変更しようとした場合、変更する。
                if (App.ViewModelRoot.SelectedIndex == 1)
                {
                    // With the root on index 1, the title shows the chosen shelf's name, or the
                    // default name when shelf is null.
                    App.ViewModelRoot.WindowTitle = ((App)Application.Current).Version.Title + " - " + (shelf == null ? "マイ本棚" : shelf.Name);
                }

                //選択している場所が選択された場合、BookView を変更する。
                if (App.ViewModelRoot.BookShelves != null)
                {
                    // Receives Id 0 for the default shelf.
                    App.ViewModelRoot.BookShelves.ChangeShelf(parameter.Id);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        public ViewModelCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                    _CloseCommand = new ViewModelCommand(Close);
                return _CloseCommand;
            }
        }
        private ViewModelCommand _CloseCommand;

        public bool CanClose()
        {
            return Authorized;
        }

        /// <summary>
        /// Hides the panel, then shows the Version page, or Account when the user is not
        /// authorized.
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            ShowAbout();
        }

        public ViewModelCommand SignUpCommand
        {
            get
            {
                if (_SignUpCommand == null)
                    _SignUpCommand = new ViewModelCommand(SignUp);
                return _SignUpCommand;
            }
        }
        private ViewModelCommand _SignUpCommand;

        public void SignUp()
        {
            // Opens the sign-up page through the external navigation helper.
            NavigateUtils.NavigateExternalSite(Models.API.NortaVioAuth.SignUpPath);
        }

        public override string ToString()
        {
            return string.Format("{0}", Setting);
        }

        /// <summary>
        /// Each value's position is the SelectedIndex of its page.
        /// </summary>
        enum SelectedPage
        {
            Account,
            Shelf,
            Dictionary,
            Version
        }

        /// <summary>
        /// Awaits Initialize, raises Authorized again, then runs the callback if one is given. If
        /// Initialize throws, the callback is not run.
        /// </summary>
        public async void Open(bool needAuthorize = false, bool needRegistryDevice = false, bool isLogin = true, bool authFailed = false, bool registryLimited = false, Action callback = null)
        {
            await Initialize();
            RaisePropertyChanged("Authorized");
            if (callback != null)
            {
                callback();
            }
        }

        private void ShowDictionary()
        {
            // Like ShowAbout and ShowShelf, it falls back to Account when the user is not
            // authorized.
            SelectedIndex = Authorized ? (int)SelectedPage.Dictionary : (int)SelectedPage.Account;
        }

        public void ShowAbout()
        {
            SelectedIndex = Authorized ? (int)SelectedPage.Version : (int)SelectedPage.Account;
        }

        public void ShowShelf()
        {
            SelectedIndex = Authorized ? (int)SelectedPage.Shelf : (int)SelectedPage.Account;
        }
    }
}
