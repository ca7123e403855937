/*
 * Drives a bookshelf screen. It loads stored books into BooksSource and keeps SearchResult as the
 * subset shown for the current shelf and search. Both are exposed through the Books
 * CollectionViewSource, whose filter accepts only items in SearchResult and whose sort comes from
 * SelectedSort. Initialize fills both collections and hooks removal tracking once; on its first
 * call it also deletes cover files that no book refers to. Search, ChangeShelf and Clear each
 * rebuild SearchResult and then refresh the view so the filter re-reads it. Import converts a
 * chosen PDF through EpubGenerator behind a progress dialog and taskbar progress, and ProgressEx
 * can format counts with a K, M or G suffix.
 */
namespace RennoTec.ViewModels
{
    using System;
    using System.Linq;
    using System.ComponentModel;
    using System.Net.Http;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Data;
    using Livet;
    using Livet.Commands;
    using Livet.Messaging;
    using Microsoft.WindowsAPICodePack.Taskbar;
    using Parago.Windows;
    using RennoTec.Models;
    using RennoTec.Models.Utils;
    using RennoTec.Properties;
    using RennoTec.Utils;
    using RennoTec.Messaging;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reactive;
    using System.Reactive.Subjects;
    using System.IO;

    public class BookShelfCollectionViewModel : ViewModel
    {
        /// <summary>
        /// Used only inside Initialize, as a temporary list of every stored book for the cover
        /// sweep. It is cleared afterwards but stays non-null, which marks the sweep as done.
        /// </summary>
        private ObservableSynchronizedCollection<BookViewModel> _AllBooks;

        public ObservableSynchronizedCollection<BookViewModel> AllBooks
        {
            get { return _AllBooks; }
            set
            {
                if (_AllBooks == value)
                    return;
                _AllBooks = value;
                RaisePropertyChanged("AllBooks");
            }
        }
        /// <summary>
        /// View over BooksSource. BooksFilter hides anything not in SearchResult, so changes to
        /// SearchResult show up only after View.Refresh is called.
        /// </summary>
        private CollectionViewSource _Books;

        public CollectionViewSource Books
        {
            get { return _Books; }
            set
            {
                if (_Books == value)
                    return;
                _Books = value;
                RaisePropertyChanged("Books");
            }
        }

        /// <summary>
        /// Every loaded book across all shelves, with one per Identifier. Narrowing by shelf and
        /// search happens in SearchResult, not here.
        /// </summary>
        private ObservableSynchronizedCollection<BookViewModel> _BooksSource;

        public ObservableSynchronizedCollection<BookViewModel> BooksSource
        {
            get { return _BooksSource; }
            set
            {
                if (_BooksSource == value)
                    return;
                _BooksSource = value;
                RaisePropertyChanged("BooksSource");
            }
        }

        /// <summary>
        /// Id of the shelf whose books are shown. Initialize sets it to 0 when no shelf is marked
        /// Selected.
        /// </summary>
        private int ShelfId { get; set; }

        /// <summary>
        /// Subscription to removals from BooksSource. A non-null value means it is already hooked,
        /// and it is also added to CompositeDisposable so it ends with the view model.
        /// </summary>
        private IDisposable booksRemoved;

        /// <summary>
        /// Incremented by each search that passes the same-word check. An awaited search compares
        /// its own number against it to learn that a newer search has started.
        /// </summary>
        private int searchCount;

        private int _SelectedIndex;

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                if (_SelectedIndex == value)
                    return;
                _SelectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// The first entry in SearchHistory, or null when the history is empty. Search compares
        /// against it to skip re-running the current search.
        /// </summary>
        public string SearchWord => SearchHistory.DefaultIfEmpty(null).FirstOrDefault();

        public bool IsSearching => SearchHistory.IsSearching;

        private bool _IsListModeTrue;

        public bool IsListModeTrue
        {
            get { return _IsListModeTrue; }
            // IsListModeTrue and IsListModeFalse act as a radio pair. Each setter sets IsListMode
            // from its value, and neither raises its own change notification.
            set
            {
                if (_IsListModeTrue == value)
                    return;
                _IsListModeTrue = value;
                IsListMode = value;
            }
        }

        private bool _IsListModeFalse;
        public bool IsListModeFalse
        {
            get { return _IsListModeFalse; }
            set
            {
                if (_IsListModeFalse == value)
                    return;
                _IsListModeFalse = value;
                IsListMode = !value;
            }
        }

        private bool _IsListMode;

        public bool IsListMode
        {
            get { return _IsListMode; }
            set
            {
                if (_IsListMode == value)
                    return;
                _IsListMode = value;
                RaisePropertyChanged("IsListMode");
            }
        }

        private ObservableSynchronizedCollection<SortOrder> _SortTypes;

        public ObservableSynchronizedCollection<SortOrder> SortTypes
        {
            get { return _SortTypes; }
            set
            {
                if (_SortTypes == value)
                    return;
                _SortTypes = value;
                RaisePropertyChanged("SortTypes");
            }
        }

        private SortOrder _SelectedSort;
        public SortOrder SelectedSort
        {
            get { return _SelectedSort; }
            set
            {
                if (_SelectedSort == value)
                    return;
                _SelectedSort = value;
                RaisePropertyChanged("SelectedSort");
                ChangeFilter();
            }
        }

        private SearchHistory _SearchHistory;

        public SearchHistory SearchHistory
        {
            get { return _SearchHistory; }
            set
            {
                if (_SearchHistory == value)
                    return;
                _SearchHistory = value;
                RaisePropertyChanged("SearchHistory");
            }
        }
        private ObservableSynchronizedCollection<BookViewModel> _SearchResult;

        public ObservableSynchronizedCollection<BookViewModel> SearchResult
        {
            get { return _SearchResult; }
            set
            {
                if (_SearchResult == value)
                    return;
                _SearchResult = value;
                RaisePropertyChanged("SearchResult");
            }
        }

        public BookShelfCollectionViewModel()
        {
            BooksSource = new ObservableSynchronizedCollection<BookViewModel>();
            SearchResult = new ObservableSynchronizedCollection<BookViewModel>();
            SearchHistory = new SearchHistory();
            // The filter is attached only here. Later Initialize calls reassign the same Source
            // and refresh instead of rebuilding the view source.
            Books = new CollectionViewSource { Source = BooksSource };
            Books.Filter += BooksFilter;
            SortTypes = CreateSortTypes();
            // Assigning SelectedSort runs ChangeFilter, which uses Books, so this line must stay
            // after Books is created.
            SelectedSort = SortTypes.First();
        }

        public void Initialize()
        {
            Models.Utils.LogManager.Logger.Debug("BookShelf Initialize");
            // Both lists are emptied first, so repeated calls reload the books rather than
            // duplicate them.
            BooksSource.Clear();
            SearchResult.Clear();
            using (var entities = RennoTecEntities.CurrentEntities)

            {
                // Without authorization no books are loaded and both lists stay empty, but the
                // welcome view is still updated.
                if (Settings.Current.Authorized)
                {
                    ShelfId = 0;
                    var SelectedShelf = entities.Shelf.Where(shelf => shelf.Selected == true).FirstOrDefault();
                    if (SelectedShelf != null) ShelfId = SelectedShelf.Id;

                    // Books sharing an Identifier collapse to one, and the rest are ordered by
                    // DownloadedAt, oldest first. Each goes into BooksSource, and those on ShelfId
                    // also go into SearchResult; the subscription is made on the UI dispatcher.
                    entities.Book.ToList()
                    .Distinct(b => b.Identifier)
                    .OrderBy(b => b.DownloadedAt)
                    .Select(b => new BookViewModel(b, BooksSource))
                    .ToObservable()
                    .SubscribeOn(DispatcherHelper.UIDispatcher)
                    .Do(b =>
                    {
                        if (b.ShelfId == ShelfId)
                            SearchResult.Add(b);
                    })
                    .Subscribe(BooksSource.Add);
                }
                App.ViewModelRoot.Welcome.Update();
            }

            // Keeps SearchResult in step with BooksSource: a book removed from the source also
            // leaves the visible result. BooksSource stays the same collection, so the subscription
            // made on the first Initialize call serves every later one.
            if (booksRemoved == null)
            {
                booksRemoved = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>
                        (h => BooksSource.CollectionChanged += h, h => BooksSource.CollectionChanged -= h)
                    .Where(h => h.EventArgs.Action == NotifyCollectionChangedAction.Remove)
                    .Subscribe(h => h.EventArgs.OldItems.Cast<BookViewModel>().ForEach(v => SearchResult.Remove(v)));
                CompositeDisposable.Add(booksRemoved);
            }

            // Reassigning the same source and refreshing makes the view re-run BooksFilter against
            // the rebuilt SearchResult.
            Books.Source = BooksSource;
            Books.View.Refresh();



            // Any exception in the sweep, such as a missing cover root from Directory.GetFiles, is
            // swallowed by the empty catch, so Initialize still finishes.
            try
            {
                // The sweep runs once per instance. AllBooks is assigned before any step that can
                // throw, and afterwards it is cleared but never set back to null.
                if(AllBooks == null)
                {
                    AllBooks = new ObservableSynchronizedCollection<BookViewModel>();
                    using (var entities = RennoTecEntities.CurrentEntities)
                    {
                        entities.Book.ToArray().Select(b => new BookViewModel(b)).ForEach(AllBooks.Add);
                    }

                    // Cover paths of all stored books, gathered so that each file under the cover
                    // root can be looked up by exact string match.
                    var booksCoverPath = new string[AllBooks.Count()];

                    var index = 0;
                    foreach(var book in AllBooks)
                    {
                        booksCoverPath[index] = book.CoverPath;
                        index++;
                    }

                    var coverRoot = EpubConstants.CoverRoot;
                    var filesInCoverDir = System.IO.Directory.GetFiles(coverRoot, "*", SearchOption.AllDirectories);
                    if(filesInCoverDir.Count() > 0)
                    {
                        foreach(var file in filesInCoverDir)
                        {
                            // A file is deleted when there are no books or when no CoverPath
                            // equals its path. Array.IndexOf compares strings ordinally, so a
                            // CoverPath must match the GetFiles output character for character for
                            // the file to be kept.
                            if(booksCoverPath.Count() <= 0 || (Array.IndexOf(booksCoverPath, file) == -1))
                            {
                                System.IO.File.Delete(file);
                            }
                        }
                    }
                    
                }
                AllBooks.Clear();
            }
            catch { }

        }

        /// <summary>
        /// Rebuilds the visible set for the new shelf and discards any search filtering, search
        /// history included, so the same word can be searched again on the new shelf.
        /// </summary>
        public void ChangeShelf(int parameter)
        {
            this.ShelfId = parameter;
            ClearSearchWord();
        }

        private ListenerCommand<string> _SearchCommand;

        public ListenerCommand<string> SearchCommand
        {
            get
            {
                if (_SearchCommand == null)
                    _SearchCommand = new ListenerCommand<string>(Search);
                return _SearchCommand;
            }
        }

        public async void Search(string parameter)
        {
            // SearchWord starts as null, so a null parameter before any search returns here, and
            // repeating the current word does nothing either.
            if (parameter == SearchWord)
                return;
            // A later search replaces this one's results, and this one then stops.
            var search = ++searchCount;
            SearchResult.Clear();
            // Blank input restores the whole current shelf. It is still pushed to the history
            // below, so SearchWord becomes that blank string.
            if (string.IsNullOrWhiteSpace(parameter))
            {
                BooksSource.ForEach(b =>
                {
                    if (b.ShelfId == ShelfId)
                        SearchResult.Add(b);
                });
            }
            else
            {
                foreach (var b in BooksSource)
                {
                    if (b.ShelfId != ShelfId)
                    {
                        continue;
                    }
                    // Each book's Match on the current shelf is awaited in turn. If another Search
                    // bumps searchCount meanwhile, the check below leaves without pushing history
                    // or refreshing the view.
                    var matched = await b.Match(parameter);
                    if (search != searchCount)
                        return;
                    if (matched)
                        SearchResult.Add(b);
                }
            }
            SearchHistory.Push(parameter);
            RaisePropertyChanged("SearchWord");
            // Refresh makes BooksFilter re-evaluate against the finished SearchResult.
            Books.View.Refresh();
        }

        private ViewModelCommand _ImportCommand;

        public ViewModelCommand ImportCommand
        {
            get
            {
                if (_ImportCommand == null)
                    _ImportCommand = new ViewModelCommand(Import);
                return _ImportCommand;
            }
        }

        public void Import()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();

            // Only .pdf files are offered for import.
            dialog.Filter = "PDFファイル (*.pdf)|*.pdf";
            if (dialog.ShowDialog() == true)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Indeterminate, Application.Current.MainWindow);
                // Code after Execute resets the taskbar and reloads the shelf view model through
                // App.ViewModelRoot.
                ProgressDialog.Execute(Application.Current.MainWindow, Properties.Resources.Saving,
                    () =>
                {
                    var EpubGenerator = new EpubGenerator();
                    // Progress below 1 is reported per stage, with three stages and Phase as the
                    // stage index. Reaching 1 switches the dialog and taskbar to the indeterminate
                    // saving state.
                    IDisposable subscription = EpubGenerator.ThroughPropertyChanged(_ =>
                    {
                        if (EpubGenerator.ProgressPercentage < 1)
                        {
                            App.MessageLogs.SendProgress(
                                string.Format(RennoTec.Properties.Resources.ExtractingProgress, EpubGenerator.Progress, EpubGenerator.Size, (int)(EpubGenerator.ProgressPercentage * 100)),
                                MessageType.Information
                            );
                            OnProgressUpdated(EpubGenerator.Size, EpubGenerator.Progress, stages: 3, part: EpubGenerator.Phase);
                        }
                        else
                        {
                            OnExtractCompleted();
                        }
                    });

                    var message = new System.Collections.Specialized.NameValueCollection();
                    // The yyyyMMddHHmmssfff format gives a 17-digit local timestamp down to
                    // milliseconds after the "Imported|" prefix.
                    var importedBookId = "Imported|" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    message.Add("bookId", importedBookId);
                    message.Add("bookTitle", dialog.SafeFileName);
                    // Wait blocks the dialog action until saving ends, so the progress
                    // subscription is disposed only after the last update has been handled.
                    EpubGenerator.SaveFromLocalForPdf(dialog.FileName, "", "password", null, message).Wait();
                    subscription.Dispose();
                },
                new ProgressDialogSettings(true, false, false)
                );
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress, Application.Current.MainWindow);
                App.ViewModelRoot.BookShelves.Initialize();
            }
        }

        /// <summary>
        /// Maps progress within a stage to an overall fraction: bytes/total scaled to one stage's
        /// share, plus the stages already done. For total 200, bytes 50, stages 3 and part 1, that
        /// is 0.25/3 + 1/3 ≈ 0.4167, shown as 41% in the dialog and on the taskbar.
        /// </summary>
        private void OnProgressUpdated(double total, double bytes, bool appendSubunit = false, string unit = "", int stages = 1, int part = 0)
        {

            var taskbarPercentage = ((bytes / total) * (1d / stages)) + ((double)part / stages);
            var percentage = (int)(taskbarPercentage * 100);
            // Placeholder {3} puts the unit after both counts. With appendSubunit false, as Import
            // calls it, the counts print as plain doubles.
            ProgressDialog.Current.ReportWithCancellationCheck(
                percentage,
                "{0}{3}/{1}{3} - {2}%",
                bytes.AppendSubunit(appendSubunit),
                total.AppendSubunit(appendSubunit),
                percentage,
                unit
            );
            // Taskbar calls go through a synchronous UI dispatcher Invoke, so the taskbar value is
            // set before the generator continues.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal, Application.Current.MainWindow);
                TaskbarManager.Instance.SetProgressValue(percentage, 100, Application.Current.MainWindow);
            });
        }

        /// <summary>
        /// Runs once ProgressPercentage reaches 1. It logs a message, switches the dialog text to
        /// the import resource and puts the taskbar into indeterminate state through the UI
        /// dispatcher.
        /// </summary>
        private void OnExtractCompleted()
        {
            App.MessageLogs.Send("展開した書籍を保存しています。保存が終わると本棚へ移動します。", MessageType.Information, true);
            ProgressDialog.Current.Report(Properties.Resources.ExtractedAndImporting);
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Indeterminate, Application.Current.MainWindow);
            });

        }



        #region ClearCommand

        private ViewModelCommand _ClearCommand;

        public ViewModelCommand ClearCommand
        {
            get
            {
                if (_ClearCommand == null)
                    _ClearCommand = new ViewModelCommand(Clear);
                return _ClearCommand;
            }
        }

        #endregion

        #region OpenSettingCommand

        private ViewModelCommand _OpenSettingCommand;

        public ViewModelCommand OpenSettingCommand
        {
            get
            {
                if (_OpenSettingCommand == null)
                    _OpenSettingCommand = new ViewModelCommand(OpenSetting);
                return _OpenSettingCommand;
            }
        }

        #endregion

        public async void Clear()
        {
            // Does nothing when no search is active. Otherwise ClearSearchWord runs on the UI
            // dispatcher and is awaited.
            if (IsSearching)
                await DispatcherHelper.UIDispatcher.InvokeAsync(ClearSearchWord);
        }

        public void OpenSetting()
        {
            // The shelf page is chosen before the settings view is opened.
            App.Setting.ShowShelf();
            App.Setting.IsOpen = true;
        }

        private void BooksFilter(object sender, FilterEventArgs e)
        {
            // Membership in SearchResult is the only test. Display order comes from the view's
            // sort, and the order of SearchResult is ignored.
            e.Accepted = SearchResult.Contains(e.Item);
        }

        private void ChangeFilter()
        {
            // Clearing first leaves exactly one sort key, the selected one.
            Books.SortDescriptions.Clear();
            Books.SortDescriptions.Add(SelectedSort.SortDescription);
            Books.View.Refresh();
        }
        private ObservableSynchronizedCollection<SortOrder> CreateSortTypes()
        {
            var data =
@"ダウンロード日時が新しい順,DownloadedAt,Descending
ダウンロード日時が古い順,DownloadedAt,Ascending
出版日が新しい順,PublishedAt,Descending
出版日が古い順,PublishedAt,Ascending
タイトル(あ→ん),Name,Ascending
タイトル(ん→あ),Name,Descending
著作者(あ→ん),Creator,Ascending
著作者(ん→あ),Creator,Descending";
            // Each line holds a display label, a property name and a ListSortDirection name,
            // separated by commas. The last field is parsed with Enum.Parse, and the first line
            // becomes the default because the constructor picks SortTypes.First().
            var lines = data.Split('\n');
            var pairs = lines.Select(l => new { l, arr = l.Split(',') });
            var sortsEnumerable = pairs.Select(a => new SortOrder(a.arr[0], a.arr[1], (ListSortDirection)Enum.Parse(typeof(ListSortDirection), a.arr[2])));
            return new ObservableSynchronizedCollection<SortOrder>(sortsEnumerable);
        }

        private void ClearSearchWord()
        {
            // Emptying the history resets SearchWord to null, so a later Search with the old word
            // runs again instead of returning early.
            SearchHistory.Clear();
            SearchResult.Clear();
            RaisePropertyChanged("IsSearching");
            RaisePropertyChanged("SearchWord");
            // Restores the full current-shelf list, the same set Initialize produces; ChangeShelf
            // calls this after switching ShelfId.
            BooksSource.ToObservable().Subscribe(b =>
            {
                if (b.ShelfId == ShelfId)
                    SearchResult.Add(b);
            });
            Books.View.Refresh();
        }
    }

    internal static class ProgressEx
    {
        /// <summary>
        /// Returns plain ToString when not asked to append or when the value is under 1000.
        /// Otherwise the digit count divided by 3 picks both the power of 1000 and the suffix. For
        /// example, 12345 has 5 digits, 5/3 = 1, so it prints as 12.35K, and 2500000 has 7 digits,
        /// 7/3 = 2, giving 2.50M.
        /// </summary>
        internal static string AppendSubunit(this double value, bool isAppend)
        {
            if (!isAppend)
                return value.ToString();
            if (value < 1000d)
                return value.ToString();

            var digits = ((int)value).ToString().Length;
            var scaled = value / Math.Pow(1000d, digits / 3);
            return scaled.ToString("f2") + " KMG"[digits / 3];
        }
    }
}
