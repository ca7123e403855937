/*
 * A context-menu item that moves one book onto the shelf the item names. Its constructor sets the
 * shelf name, shelf id and book id. ChangeShelfCommand runs ChangeShelf, which logs a message,
 * looks the book up by id in the shared entity context, sets its ShelfId, saves, and then
 * re-initializes the root bookshelves view.
 */
using Livet;
using Livet.Messaging;
using Livet.Commands;
using System.Windows;
using Models = RennoTec.Models;
using System.Linq;
using System.Linq.Expressions;

namespace RennoTec.ViewModels
{
    public class ContextMenuClass : ViewModel
    {
        private string _ShelfName;
        private int _ShelfId;
        private int _BookId;



        public string ShelfName
        {
            get
            {
                return this._ShelfName;
            }
            set
            {
                this._ShelfName = value;
            }
        }



        public int ShelfId
        {
            get
            {
                return this._ShelfId;
            }
            set
            {
                this._ShelfId = value;
            }
        }



        public int BookId
        {
            get
            {
                return this._BookId;
            }
            set
            {
                this._BookId = value;
            }
        }



        /// <summary>
        /// The properties are plain and raise no change notification, so the values set here are
        /// what bindings see for the item's lifetime.
        /// </summary>
        public ContextMenuClass(string name, int id, int bookId)
            : base()
        {
            this.ShelfName = name;
            this.ShelfId = id;
            this.BookId = bookId;
        }

        private ViewModelCommand _ChangeShelfCommand;

        public ViewModelCommand ChangeShelfCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned after
                // that.
                if (_ChangeShelfCommand == null)
                    _ChangeShelfCommand = new ViewModelCommand(ChangeShelf);
                return _ChangeShelfCommand;
            }
        }
        
        /// <summary>
        /// As an async void method it returns to the caller at the first await, before the save has
        /// finished.
        /// </summary>
        public async void ChangeShelf()
        {
            App.MessageLogs.Send(ShelfName + "を開いています。", MessageType.Information, true);
            
            var context = Models.RennoTecEntities.CurrentEntities;
            // ToList runs the query; when no book has this id nothing is changed, but the save and
            // the shelf reload below still run.
            var books = context.Book.Where(b => b.Id == this.BookId);
            var found = books.ToList();
            if (found.Count > 0)
            {
                Models.Book b = found[0];
                b.ShelfId = this.ShelfId;
            }
            await context.SaveChangesAsync();
            // The reload runs only after the save completes, so the shelves are rebuilt with the
            // updated ShelfId.
            App.ViewModelRoot.BookShelves.Initialize();
        }
    }
}
