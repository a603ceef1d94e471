/*
 * Plain data holder: one public bool array and three public Rectangle fields, with no behavior of
 * its own.
 */
using System.Drawing;

namespace LanmeVio
{
    class ConnectedRegions
    {
        public ConnectedRegions()
        {
        }

        public bool[] connected;

        public Rectangle maxRect;

        public Rectangle minRect;

        public Rectangle closestCenterRect;
    }
}
