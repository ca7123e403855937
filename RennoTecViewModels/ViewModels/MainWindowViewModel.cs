/*
 * Holds the main window's state: the selected page, the window title, and the child view models
 * for the pages, the book viewer, the entry form and the debug window. When the store follows an
 * entry link it raises EntryRequested, which the constructor turns into a new EntryViewModel. The
 * viewer opens an epub through EpubOpener. For an imported PDF it opens the book zip, reads its
 * "toc" entry and extracts the PDF to a temp folder. Some setters skip the change notice when the
 * value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Codeplex.Data;
using Ionic.Zip;
using Livet;
using RennoTec.Models;
using RennoTec.Models.API;
using RennoTec.Models.Epub;
using RennoTec.Utils;

namespace RennoTec.ViewModels
{
    /// <summary>
    /// The main window: welcome (0), bookshelf (1) and store (2) pages, the book viewer, the entry form and the
    /// debug window.
    /// </summary>
    public class MainWindowViewModel : ViewModel
    {
        private readonly VersionInfo version;

        public MainWindowViewModel(VersionInfo version)
        {
            this.version = version;
            WindowTitle = version.Title;
            // Each request creates a new object, so the reference check in Entry's setter never
            // skips it.
            Store.EntryRequested += (_, e) => Entry = new EntryViewModel(e);
        }

        public BookShelfCollectionViewModel BookShelves { get; } = new BookShelfCollectionViewModel();
        public WelcomeViewModel Welcome { get; } = new WelcomeViewModel();
        public BookViewerViewModel BookFlyout { get; } = new BookViewerViewModel();
        public StoreViewModel Store { get; } = new StoreViewModel();
        public DebugViewModel Debug { get; } = new DebugViewModel { Parameters = new ObservableSynchronizedCollection<SendParameter>() };

        private EntryViewModel _Entry;

        public EntryViewModel Entry
        {
            get { return _Entry; }
            set
            {
                // An unchanged reference returns early, so no redundant notice is raised.
                if (_Entry == value)
                    return;
                _Entry = value;
                RaisePropertyChanged("Entry");
            }
        }

        private int _SelectedIndex;

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                if (_SelectedIndex == value)
                    return;
                // For example, choosing page 1 while shelf "Novels" is selected gives "<title> -
                // Novels". With no selected shelf row, the name falls back to "マイ本棚", the default
                // shelf 0, which has no row.
                _SelectedIndex = value;
                // The bookshelf page's title carries the selected shelf's name.
                WindowTitle = value == 1
                    ? version.Title + " - " + (RennoTecEntities.CurrentEntities.Shelf.FirstOrDefault(s => s.Selected)?.Name ?? "マイ本棚")
                    : version.Title;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        private string _WindowTitle;

        public string WindowTitle
        {
            get { return _WindowTitle; }
            set
            {
                if (_WindowTitle == value)
                    return;
                _WindowTitle = value;
                RaisePropertyChanged("WindowTitle");
            }
        }

        public void ShowStore()
        {
            // Setting page 2 also resets WindowTitle to the plain version title.
            SelectedIndex = 2;
            // GoHome only sets Address, which raises no notice if it already equals StorePath.
            Store.GoHome();
        }
    }

    public class WelcomeViewModel : ViewModel
    {
        public ObservableSynchronizedCollection<BookViewModel> RecentBooks { get; } = new ObservableSynchronizedCollection<BookViewModel>();

        /// <summary>
        /// The recently read books, newest first.
        /// </summary>
        public void Update()
        {
            // Cleared first so that repeated calls don't accumulate entries.
            RecentBooks.Clear();
            // Never-read books have a null LastReadAt and are excluded. At most 10 are taken, and
            // ToList runs the query before the collection is filled.
            RennoTecEntities.CurrentEntities.Book.Where(b => b.LastReadAt != null).OrderByDescending(b => b.LastReadAt).Take(10)
                .ToList().ForEach(b => RecentBooks.Add(new BookViewModel(b)));
        }
    }

    public class BookViewerViewModel : ViewModel
    {
        public BookViewerViewModel()
        {
            Style.Fonts = new ObservableSynchronizedCollection<FontViewModel>(
                Fonts.SystemFontFamilies.OrderBy(f => f.Source).Select(f => new FontViewModel { FontFamily = f }));
            var saved = Properties.Settings.Default.BookViewFontFamily;
            // Matched by Source. If nothing matches, or nothing was saved, the first font
            // alphabetically is used; with no fonts at all, nothing is selected.
            var selected = Style.Fonts.FirstOrDefault(f => f.FontFamily.Source == saved?.Source) ?? Style.Fonts.FirstOrDefault();
            if (selected != null)
                Style.SelectedItem = selected;
            Style.Initialize(Properties.Settings.Default.BookViewPdfSize);
        }

        public BookViewerStyleViewModel Style { get; } = new BookViewerStyleViewModel();

        private string _Title;

        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                RaisePropertyChanged("Title");
            }
        }

        private string _Text;

        /// <summary>
        /// The chapter's text of an epub; the table of contents of an imported PDF.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                RaisePropertyChanged("Text");
            }
        }

        private string _PdfPath;

        /// <summary>
        /// The imported PDF, taken out of its book file; null for an epub.
        /// </summary>
        public string PdfPath
        {
            get { return _PdfPath; }
            set
            {
                _PdfPath = value;
                RaisePropertyChanged("PdfPath");
            }
        }

        /// <summary>
        /// The list item that opened the book, held only while the viewer is open.
        /// </summary>
        public BookViewModel Opener { get; set; }

        private bool _IsOpen;

        public bool IsOpen
        {
            get { return _IsOpen; }
            set
            {
                _IsOpen = value;
                // Closing tells the list item, so that its next open is counted again.
                if (!value && Opener != null)
                {
                    Opener.IsOpen = false;
                    Opener = null;
                }
                RaisePropertyChanged("IsOpen");
            }
        }

        public async void OpenBook(Book book)
        {
            // A path ending in "epub" opens as an epub; any other path is read as a PDF book zip
            // as EpubGenerator writes it.
            if (book.Path.EndsWith("epub"))
            {
                // Disposing the opener closes the zip after the first chapter is read, while the
                // BookData remains in App.BookData.
                using (var opener = new EpubOpener(book, "password"))
                {
                    App.BookData = opener.Initialize();
                    Title = App.BookData.Title;
                    Text = (await opener.LoadChapter()).Text;
                }
                // Cleared so that a previously opened PDF doesn't stay shown.
                PdfPath = null;
            }
            else
            {
                using (var zip = ZipFile.Read(book.Path))
                {
                    // The toc is {"toc":[{"title":…}]}. For example, the titles "Book" and "Part
                    // 1" become two lines: "Book" and "Part 1".
                    var toc = DynamicJson.Parse(await zip.Entries.First(e => e.FileName.EndsWith("toc")).ReadAsStringAsync("password"));
                    Text = string.Join(Environment.NewLine, ((object[])toc.toc).Select(d => ((dynamic)d).title.ToString()));
                    // Takes the first entry ending in ".pdf", compared case-insensitively;
                    // EpubGenerator stores the PDF under its source file name.
                    var pdf = zip.Entries.First(e => e.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
                    var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RennoTec");
                    // Goes into a RennoTec folder under the temp path and silently replaces an
                    // earlier file with the same name.
                    pdf.ExtractWithPassword(folder, ExtractExistingFileAction.OverwriteSilently, "password");
                    PdfPath = System.IO.Path.Combine(folder, pdf.FileName);
                }
                // The zip carries no package title, so the stored book name is used.
                Title = book.Name;
            }
            // Set last, once the title and content are in place.
            IsOpen = true;
        }
    }

    public class StoreViewModel : ViewModel
    {
        public event EventHandler<EntryEventArgs> EntryRequested;

        private string _Address;

        public string Address
        {
            get { return _Address; }
            set
            {
                if (_Address == value)
                    return;
                _Address = value;
                RaisePropertyChanged("Address");
            }
        }

        public void GoHome()
        {
            Address = NortaVioAuth.StorePath;
        }

        /// <summary>
        /// Called before the store page follows a link: an entry link (/entry?provider=..&amp;item=..) asks for the
        /// entry form instead, and true is returned.
        /// </summary>
        public bool Navigating(Uri uri)
        {
            // Only the path is compared. For example, ".../entry?provider=a&item=b" raises
            // EntryRequested with "a" and "b", and a missing key gives null.
            if (uri.AbsolutePath != "/entry")
                return false;
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            EntryRequested?.Invoke(this, new EntryEventArgs(query["provider"], query["item"]));
            return true;
        }
    }
}
