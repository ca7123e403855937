/*
 * Wraps a Book entity for a Livet WPF view. Most properties read and write straight through to the
 * entity and raise change notices, including those for values derived from it. The two-argument
 * constructor also builds a context-menu list of shelves from the current entities context. Once
 * Initialize has attached SaveBookData, setting IsOpen to true (as OpenBook does) records a read
 * in the database. Delete takes the item off its shelf, disposes it, deletes the book and
 * refreshes the welcome view. Match searches the metadata and then the book file's contents, while
 * MatchOld checks the metadata only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq.Expressions;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using System.Threading.Tasks;
using Ionic.Zip;
using System.Xml.Linq;
using RennoTec.Models;
using Codeplex.Data;
using RennoTec.Models.Epub;
using System.Data.Entity;
using System.Linq;

namespace RennoTec.ViewModels {
    public partial class BookViewModel : ViewModel {
        /// <summary>
        /// The entity behind every pass-through property. The parameterless constructor leaves it
        /// null, and only the ShelfId, LastReadAt and ReadTimes getters check for that.
        /// </summary>
        private Book book;
        /// <summary>
        /// The collection this item is shown in. CanDelete allows deletion only when it is set, and
        /// Delete removes this item from it.
        /// </summary>
        Livet.ObservableSynchronizedCollection<BookViewModel> shelf;
        private bool _IsOpen;
        private bool _IsLoading;
        private string _RemoteCoverPath;
        /// <summary>
        /// Context-menu entries, filled only by the two-argument constructor.
        /// </summary>
        public List<ContextMenuClass> _Shelves = new List<ContextMenuClass>();

        /// <summary>
        /// Leaves book null, so members that read book directly need a book before they are used.
        /// </summary>
        public BookViewModel() { }
        
        /// <summary>
        /// With no shelf, CanDelete is false and Shelves stays empty.
        /// </summary>
        public BookViewModel(Book book) {
            this.book = book;
            this.shelf = null;
        }
        
        /// <summary>
        /// A call that passes only a book binds to the one-parameter constructor, so this one runs
        /// only when a shelf argument is written out. It also queries the Shelf table.
        /// </summary>
        public BookViewModel(Book book, Livet.ObservableSynchronizedCollection<BookViewModel> shelf = null) {
            this.book = book;
            this.shelf = shelf;
            
            var entities = RennoTecEntities.CurrentEntities;

            // The fixed entry with id 0 comes first, followed by one entry per Shelf row. Each
            // entry carries this book's Id.
            this.Shelves.Add(new ContextMenuClass("マイ本棚", 0, book.Id));
            // ToArray materializes the query before the entries are added.
            entities.Shelf.ToArray().ForEach(s => this.Shelves.Add(new ContextMenuClass(s.Name, s.Id, book.Id)));
        }

        public int ShelfId { 
            get { return this.book == null ? 0 : this.book.ShelfId; }
        }

        public DateTime? LastReadAt { 
            get { return this.book == null ? null : this.book.LastReadAt; }
            // Changes only the held entity and raises no notice. SaveBookData writes the database
            // through a row it fetches separately.
            set { this.book.LastReadAt = value; }
        }

        public int ReadTimes { 
            get { return this.book == null ? 0 : this.book.ReadTimes; }
            set { this.book.ReadTimes = value; }
        }

        /// <summary>
        /// Raising "IsOpen" is what SaveBookData reacts to. Setting the value it already has raises
        /// nothing, so opening an item that is already open counts no extra read.
        /// </summary>
        public Boolean IsOpen {
            get {return _IsOpen;}
            set {
                if (_IsOpen == value)
                    return;
                _IsOpen = value;
                RaisePropertyChanged("IsOpen");
            }
        }

        public Boolean IsLoading {
            get {return _IsLoading;}
            set {
                if (_IsLoading == value)
                    return;
                _IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public String Name {
            get {return book.Name;}
            set {
                if (book.Name == value)
                    return;
                book.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Returns White when the cover path is non-empty and Black otherwise; for example, null
        /// and "" both give Black.
        /// </summary>
        public String TextColor { 
            get {
                if (book.CoverPath != null && book.CoverPath != "")
                    return "White";
                else
                    return "Black";
            }
        }
        
        public String Identifier {
            get {
                return book.Identifier;
            }
            set {
                if (book.Identifier == value)
                    return;
                book.Identifier = value;
                RaisePropertyChanged("Identifier");
            }
        }

        public String BookPath {
            get {
                return book.Path;
            }
            set {
                if (book.Path == value)
                    return;
                book.Path = value;
                RaisePropertyChanged("BookPath");
                // HasLocalData is derived from Path, so it is raised together with BookPath.
                RaisePropertyChanged("HasLocalData");
            }
        }

        public String CoverPath {
            get {
                return book.CoverPath;
            }
            set {
                if (book.CoverPath == value)
                    return;
                book.CoverPath = value;
                // HasCover and TextColor are derived from the cover path, so they are raised with it.
                RaisePropertyChanged("HasCover");
                RaisePropertyChanged("TextColor");
                RaisePropertyChanged("CoverPath");
            }
        }

        public String Creator {
            get {return book.Creator;}
            set {
                if (book.Creator == value)
                    return;
                book.Creator = value;
                RaisePropertyChanged("Creator");
            }
        }

        public DateTime? DownloadedAt {
            get {return book.DownloadedAt;}
            set {
                if (book.DownloadedAt == value)
                    return;
                book.DownloadedAt = value;
                RaisePropertyChanged("DownloadedAt");
            }
        }

        public DateTime? PublishedAt {
            get { return book.PublishedAt; }
            set {
                if (book.PublishedAt == value)
                    return;
                book.PublishedAt = value;
                RaisePropertyChanged("PublishedAt");
            }
        }

        /// <summary>
        /// Held only in the view model; it is never written to the entity.
        /// </summary>
        public String RemoteCoverPath {
            get {return _RemoteCoverPath;}
            set {
                if (_RemoteCoverPath == value)
                    return;
                _RemoteCoverPath = value;
                RaisePropertyChanged("RemoteCoverPath");
            }
        }

        public Boolean HasCover {
            // True for any non-null path, an empty string included.
            get {return (CoverPath != null);}
        }

        public Boolean HasLocalData {
            // Treats both null and "" as having no local file.
            get { return (book.Path ?? "") != ""; }
        }

        public List<ContextMenuClass> Shelves {
            get { return this._Shelves; }
            set { this._Shelves = value; }
        }

        #region 本を開く
        private ViewModelCommand _OpenBookCommand;
        public ViewModelCommand OpenBookCommand {
            get {
                if (_OpenBookCommand == null)
                    _OpenBookCommand = new ViewModelCommand(OpenBook);
                return _OpenBookCommand;
            }
        }

        /// <summary>
        /// Logs the message first, then sets IsOpen, which starts SaveBookData if it is attached.
        /// Opener is assigned before the flyout's OpenBook is called.
        /// </summary>
        public void OpenBook() {
            App.MessageLogs.Send(
                book.Name + "を開いています。", MessageType.Information, true);
            IsOpen = true;
            App.ViewModelRoot.BookFlyout.Opener = this;
            App.ViewModelRoot.BookFlyout.OpenBook(book);
        }
        #endregion
        #region initialize
        private ViewModelCommand _InitializeCommand;
        public ViewModelCommand InitializeCommand {
            get {
                if (_InitializeCommand == null)
                    _InitializeCommand = new ViewModelCommand(Initialize);
                return _InitializeCommand;
            }
        }

        /// <summary>
        /// Saves the read time and count whenever the book is opened; attached once however often the item loads.
        /// </summary>
        public void Initialize() {
            // Removing before adding keeps exactly one subscription. Removing a handler that is
            // not attached does nothing.
            PropertyChanged -= SaveBookData;
            PropertyChanged += SaveBookData;
        }
        #endregion
        #region delete
        private ListenerCommand<Livet.ObservableSynchronizedCollection<BookViewModel>> _DeleteCommand;

        public ListenerCommand<Livet.ObservableSynchronizedCollection<BookViewModel>> DeleteCommand {
            get {
                if (_DeleteCommand == null)
                    _DeleteCommand = new ListenerCommand<ObservableSynchronizedCollection<BookViewModel>>(Delete, CanDelete);
                return _DeleteCommand;
            }
        }

        public bool CanDelete() { return this.shelf != null; }
        public async void Delete(ObservableSynchronizedCollection<BookViewModel> parameter) {
            // The item leaves the shelf and is disposed before the database delete is awaited.
            this.shelf.Remove(this);

        	// 同時に解放する
        	this.Dispose();

            await this.book.DeleteAsync();

            // Runs only after DeleteAsync has finished.
            App.ViewModelRoot.Welcome.Update();
        }
        #endregion
        #region レスポンスが帰ってきたときの動作。


        /// <summary>
        /// 本が開かれたときの処理
        /// lastreadat, 読んだ回数の更新
        /// </summary>
        private async void SaveBookData(Object sender, PropertyChangedEventArgs e) {
            // This acts only on the "IsOpen" property name, and only while IsOpen is true. It
            // stamps the read time and adds one to the read count.
            if (e.PropertyName == "IsOpen" && this.IsOpen) {
                // Looks the row up by Identifier through the shared context instead of saving the
                // held entity.
                var entities = RennoTecEntities.CurrentEntities;
                // If several rows share the identifier, only the first one returned is updated. If
                // none match, nothing is saved.
                var book = entities.Book.FirstOrDefault(b => b.Identifier == this.Identifier);
                if (book != null) {
                    book.LastReadAt = DateTime.Now;
                    // For example, a ReadTimes of 3 becomes 4, and LastReadAt becomes the local
                    // time now.
                    book.ReadTimes += 1;

                    await entities.SaveChangesAsync();
                }
            }
        }

        #endregion

        #region overrides
        public override string ToString()
        {
            return string.Format("Name:{0}, Identifier:{1}, BookPath:{2}, CoverPath;{3}, Creator:{4}, HasLocalData:{5}",
                            Name, Identifier, BookPath, CoverPath, Creator, HasLocalData);
        }
        #endregion

        #region 検索機能。内部のファイルを見て、検索をする関数。
        #region パース機能

        /// <summary>
        /// Runs the cheap checks first: an empty or whitespace query matches every book, then the
        /// metadata is checked, and only then is the file opened.
        /// </summary>
        internal async Task<Boolean> Match(String parameter)
        {
            if (String.IsNullOrWhiteSpace(parameter))
                return true;

            // string.Contains is ordinal and case-sensitive, so the query "abc" does not match a
            // name of "ABC".
            if ((this.Name ?? "").Contains(parameter) ||
                    (this.Creator ?? "").Contains(parameter) ||
                    (this.book.Publisher ?? "").Contains(parameter))
                return true;

            // A book with no local file has no text to search.
            if (!HasLocalData)
                return false;

            // Any path ending in "epub" goes to the opener. Every other local file is read as a
            // zip.
            if (this.book.Path.EndsWith("epub"))
            {
                // 全部閉じる: the using closes the opener on every way out, a throw included.
                using var od = new EpubOpener(this.book, "password");
                // Assigns the shared App.BookData as a side effect of searching, before the
                // chapter loads.
                App.BookData = od.Initialize();
                var chapter = await od.LoadChapter();

                // The result is taken while the opener is still open, because the chapter comes
                // from it.
                return chapter.Match(parameter);
            }
            else
            {
                // 全部閉じる: the using closes the zip on every way out, a throw included.
                using var zip_file = new ZipFile(this.book.Path);
                var password = "password";
                // Takes the first entry whose file name ends in "toc".
                var toc_zip_entry = zip_file.Entries.FirstOrDefault(e => e.FileName.EndsWith("toc"));
                if (toc_zip_entry != null)
                {
                    // convert to string
                    var toc_json_text = await toc_zip_entry.ReadAsStringAsync(password);
                    dynamic tocObject = DynamicJson.Parse(toc_json_text);
                    // The toc property is cast to an object array so each element's title can be
                    // compared.
                    var tocs = (object[])tocObject.toc;

                    // True when at least one title contains the query. For example, titles "Intro"
                    // and "Chapter 2" with the query "Chap" give true.
                    return tocs.Any(d => ((dynamic)d).title.ToString().Contains(parameter));
                }
                else
                {
                    // A zip with no toc entry never matches on its contents.
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// 本棚へのフィルターの場合はこちらを使う
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal Boolean MatchOld(String parameter)
        {
            // Synchronous and limited to metadata, so it returns without opening any file; the
            // checks are the same as Match's first two.
            if (String.IsNullOrWhiteSpace(parameter))
                return true;

            if ((this.Name ?? "").Contains(parameter) ||
                    (this.Creator ?? "").Contains(parameter) ||
                    (this.book.Publisher ?? "").Contains(parameter))
                return true;
            else
                return false;
        }
        #endregion
    }
}
