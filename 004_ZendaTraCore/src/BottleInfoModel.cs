/*
 * Plain row for listing one bottle type with text, sort order and image.
 */
namespace ZendaTra.Core
{
    public class BottleInfoModel
    {
        public int BottleType { get; set; }
        public int SortOrder { get; set; }
        public string Text { get; set; }
        public string ImageUrlString { get; set; }
    }
}
