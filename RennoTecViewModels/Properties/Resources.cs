/*
 * Holds the app's fixed Japanese texts in two static classes. It also holds the book viewer's
 * style as user-scoped settings, whose declared defaults apply until a saved value exists.
 */
namespace RennoTec.Properties
{
    /// <summary>
    /// The app's texts.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// {0}: bytes done, {1}: all bytes, {2}: percent.
        /// </summary>
        public static string ExtractingProgress => "PDFを取り込んでいます。{0}/{1} ({2}%)";

        /// <summary>
        /// {0}: the app's title and version.
        /// </summary>
        public static string NeedConnectAndLogin => "{0} を使うにはインターネットに接続してログインしてください。";

        public static string OfflineAuthorized => "サービスに接続できません。オフラインで {0} を起動しました。";

        public static string RevokeDeviceFailed => "端末の登録解除に失敗しました。";

        public static string ShelfEditFailed => "本棚の名前を変更できませんでした。";

        public static string ShelfDeleteFailed => "本棚を削除できませんでした。";
    }
}

namespace RennoTec.ViewModels.Properties
{
    public static class Resources
    {
        public static string Saving => "書籍を保存しています。";

        public static string ExtractedAndImporting => "展開した書籍を本棚に取り込んでいます。";

        public static string EntryFailed => "エントリーを送信できませんでした。接続を確かめてもう一度お試しください。";
    }

    /// <summary>
    /// The book viewer's style, kept in the user's settings.
    /// </summary>
    public sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for thread-safe access, and this one wrapped instance is
        /// shared app-wide.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Without a saved value the indexer yields the default "16" as an int, which the getter's
        /// cast relies on.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("16")]
        public int BookViewFontSize
        {
            get { return (int)this["BookViewFontSize"]; }
            set { this["BookViewFontSize"] = value; }
        }

        /// <summary>
        /// Passed to the viewer style's Initialize when BookViewerViewModel is constructed.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("100")]
        public int BookViewPdfSize
        {
            get { return (int)this["BookViewPdfSize"]; }
            set { this["BookViewPdfSize"] = value; }
        }

        /// <summary>
        /// The default string is turned into a FontFamily; the viewer matches it to a system font
        /// by Source.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("Meiryo UI")]
        public System.Windows.Media.FontFamily BookViewFontFamily
        {
            get { return (System.Windows.Media.FontFamily)this["BookViewFontFamily"]; }
            set { this["BookViewFontFamily"] = value; }
        }
    }
}
