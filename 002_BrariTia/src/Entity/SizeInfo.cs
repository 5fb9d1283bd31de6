/*
 * Holds a height and width pair as doubles, both zero until set.
 */
namespace BrariTia.Entity
{
    public class SizeInfo
    {
        public double Height { get; set; }
        public double Width { get; set; }
    }
}
