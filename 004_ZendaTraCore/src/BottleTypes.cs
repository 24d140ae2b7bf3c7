/*
 * Describes one bottle type row, read through the table data service, with country, image, weight,
 * sort order and ten numbered values each for height, volume, velocity and density. Two lookup
 * methods turn a zero-based position into the matching height or volume column, so callers can
 * loop over positions 0 to 9 instead of naming each property.
 */
namespace ZendaTra.Core
{
    public class BottleTypes : EvlaTec
    {
        public int BottleType { get; set; }
        public string CountryCode { get; set; }
        public string ImageURL { get; set; }
        public int BottleWeight { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// The numeric suffix is one-based, while the lookup methods below take a zero-based
        /// position.
        /// </summary>
        public int Height_1 { get; set; }
        public int Height_2 { get; set; }
        public int Height_3 { get; set; }
        public int Height_4 { get; set; }
        public int Height_5 { get; set; }
        public int Height_6 { get; set; }
        public int Height_7 { get; set; }
        public int Height_8 { get; set; }
        public int Height_9 { get; set; }
        public int Height_10 { get; set; }
        public int Volume_1 { get; set; }
        public int Volume_2 { get; set; }
        public int Volume_3 { get; set; }
        public int Volume_4 { get; set; }
        public int Volume_5 { get; set; }
        public int Volume_6 { get; set; }
        public int Volume_7 { get; set; }
        public int Volume_8 { get; set; }
        public int Volume_9 { get; set; }
        public int Volume_10 { get; set; }
        public int Velocity_1 { get; set; }
        public int Velocity_2 { get; set; }
        public int Velocity_3 { get; set; }
        public int Velocity_4 { get; set; }
        public int Velocity_5 { get; set; }
        public int Velocity_6 { get; set; }
        public int Velocity_7 { get; set; }
        public int Velocity_8 { get; set; }
        public int Velocity_9 { get; set; }        
        public int Velocity_10 { get; set; }
        /// <summary>
        /// Velocity and density columns have no position lookup here, so code reading them must
        /// name each property.
        /// </summary>
        public int Density_1 { get; set; }
        public int Density_2 { get; set; }
        public int Density_3 { get; set; }
        public int Density_4 { get; set; }        
        public int Density_5 { get; set; }
        public int Density_6 { get; set; }
        public int Density_7 { get; set; }
        public int Density_8 { get; set; }
        public int Density_9 { get; set; }
        public int Density_10 { get; set; }

        /// <summary>
        /// Maps position 0 to Height_1 up to position 9 to Height_10; for example, position 3
        /// returns Height_4. Any other position, including negatives, returns 0, which a caller
        /// cannot tell apart from a stored height of 0.
        /// </summary>
        public int GetHeightForPosition(int position)
        {
            switch (position)
            {
                case 0:
                    return Height_1;
                case 1:
                    return Height_2;
                case 2:
                    return Height_3;
                case 3:
                    return Height_4;
                case 4:
                    return Height_5;
                case 5:
                    return Height_6;
                case 6:
                    return Height_7;
                case 7:
                    return Height_8;
                case 8:
                    return Height_9;
                case 9:
                    return Height_10;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Same mapping as for heights: position 9 returns Volume_10, and anything outside 0 to 9
        /// returns 0.
        /// </summary>
        public int GetVolumeForPosition(int position)
        {
            switch (position)
            {
                case 0:
                    return Volume_1;
                case 1:
                    return Volume_2;
                case 2:
                    return Volume_3;
                case 3:
                    return Volume_4;
                case 4:
                    return Volume_5;
                case 5:
                    return Volume_6;
                case 6:
                    return Volume_7;
                case 7:
                    return Volume_8;
                case 8:
                    return Volume_9;
                case 9:
                    return Volume_10;
                default:
                    return 0;
            }
        }

    }
}
