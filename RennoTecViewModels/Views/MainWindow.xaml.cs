using System.Windows;
using RennoTec.ViewModels;

namespace RennoTec.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OpenDebug(object sender, RoutedEventArgs e)
        {
            new Window { Title = "デバッグ", Content = App.ViewModelRoot.Debug, Owner = this, Width = 480, Height = 420 }.Show();
        }

        private void CloseEntry(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).Entry = null;
        }
    }
}
