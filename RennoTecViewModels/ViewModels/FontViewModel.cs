/*
 * Wraps a FontFamily for display. Name returns the family's ja-JP name when one exists, otherwise
 * the first name it lists.
 */
using Livet;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using System.Windows.Markup;

namespace RennoTec.ViewModels
{
    public class FontViewModel : ViewModel
    {
        public void Initialize()
        {
        }

        public string Name
        {
            get
            {
                return FontFamily.FamilyNames.ContainsKey(XmlLanguage.GetLanguage("ja-JP")) ? FontFamily.FamilyNames[XmlLanguage.GetLanguage("ja-JP")] : FontFamily.FamilyNames.First().Value;
            }
        }
        /// <summary>
        /// A plain auto-property: setting it raises no change notification, so a bound Name is not
        /// refreshed.
        /// </summary>
        public FontFamily FontFamily { get; set; }
    }
}
