/*
 * Mutable holder for a center x0, y0 and a radius, all zero by default.
 */
namespace LanmeVio
{
    public class circle
    {
        public int x0;
        public int y0;
        public int radius;

        public circle()
        {
        }

    }
}
