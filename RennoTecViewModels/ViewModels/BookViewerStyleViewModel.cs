/*
 * Holds the book viewer's font size, PDF size and selected font as bindable properties, writing
 * each change to the application settings and saving them at once before raising PropertyChanged.
 * Initialize restores the stored font size and applies a PDF size, while the font list starts
 * empty.
 */
using Livet;

namespace RennoTec.ViewModels
{
	/// <summary>
	///     PDFと電子ブック共通のスタイル設定を行うViewModel
	/// </summary>
	public class BookViewerStyleViewModel : ViewModel
	{
		private int _FontSize;
		private int _PdfSize;
		private FontViewModel _SelectedItem;
		private ObservableSynchronizedCollection<FontViewModel> _Fonts;


		public BookViewerStyleViewModel()
		{
			this.Fonts = new ObservableSynchronizedCollection<FontViewModel>();
		}


		public int FontSize
		{
			get { return this._FontSize; }
			set
			{
				// An unchanged value returns early, so no settings save or notification happens.
				if ( this._FontSize == value )
					return;
				this._FontSize = value;
				Properties.Settings.Default.BookViewFontSize = value;
				Properties.Settings.Default.Save();
				this.RaisePropertyChanged( "FontSize" );
			}
		}

		public int PdfSize
		{
			get { return this._PdfSize; }
			set
			{
				if ( this._PdfSize == value )
					return;
				this._PdfSize = value;
				Properties.Settings.Default.BookViewPdfSize = value;
				Properties.Settings.Default.Save();
				this.RaisePropertyChanged( "PdfSize" );
			}
		}

		public FontViewModel SelectedItem
		{
			get { return this._SelectedItem; }
			set
			{
				if ( this._SelectedItem == value )
					return;
				this._SelectedItem = value;
				Properties.Settings.Default.BookViewFontFamily = value.FontFamily;
				Properties.Settings.Default.Save();
				this.RaisePropertyChanged( "SelectedItem" );
			}
		}

		public ObservableSynchronizedCollection<FontViewModel> Fonts
		{
			get { return this._Fonts; }
			set
			{
				if ( this._Fonts == value )
					return;
				this._Fonts = value;
				this.RaisePropertyChanged( "Fonts" );
			}
		}

		/// <summary>
		/// PDFサイズをセット
		/// </summary>
		/// <param name="pdfsize"></param>
		public void Initialize( int pdfsize = 100 )
		{
			// Going through the setter re-saves the stored value; a stored 0 equals the initial
			// field, so nothing is raised.
			this.FontSize = Properties.Settings.Default.BookViewFontSize;
			// With the default argument, a PDF size other than 100 is overwritten with 100 and
			// saved.
			PdfSize = pdfsize;
		}
	}
}
