// Stands in for SourceChord.FluentWPF (not served by any registry here): the global theme choice
// Themer sets for the acrylic themes.
namespace SourceChord.FluentWPF
{
    public enum ElementTheme
    {
        Default,
        Light,
        Dark,
    }

    public class ResourceDictionaryEx
    {
        /// <summary>
        /// The theme the library's themed dictionaries follow. The program merges none of them, so
        /// the choice is only kept here.
        /// </summary>
        public static ElementTheme? GlobalTheme { get; set; }
    }
}
