/*
 * Database row holding one text for a bottle type and a language code.
 */
namespace ZendaTra.Core
{
    public class BottleTypeTexts : EvlaTec
    {
        public int Id { get; set; }
        public int BottleType { get; set; }
        public string LanguageCode { get; set; }
        public string Text { get; set; }
    }
}
