using System.IO;

namespace RennoTec.Models
{
    public static class EpubConstants
    {
        /// <summary>
        /// The covers folder in the data folder, made when first asked for.
        /// </summary>
        public static string CoverRoot => Directory.CreateDirectory(Path.Combine(RennoTecEntities.DataFolder, "Covers")).FullName;

        /// <summary>
        /// The folder imported books go to.
        /// </summary>
        public static string BookRoot => Directory.CreateDirectory(Path.Combine(RennoTecEntities.DataFolder, "Books")).FullName;
    }
}
