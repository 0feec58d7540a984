using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Evritix.Library
{
    /// <summary>
    /// Represents a single point
    /// </summary>
    public struct Point
    {
        /// <summary>
        /// The zero point
        /// </summary>
        public static readonly Point Zero = new Point(0, 0);
        private readonly int x;
        private readonly int y;

        /// <summary>
        /// Initialises a new instance of the <see cref="Point"/> class.
        /// </summary>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "x")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "y")]
        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Gets x value
        /// </summary>
        [Pure]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "X")]
        public int X { get { return x; } }

        /// <summary>
        /// Gets y value
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Y")]
        [Pure]
        public int Y { get { return y; } }

        /// <summary>
        /// Equality compares both coordinates exactly.
        /// </summary>
        [Pure]
        public static bool operator ==(Point pointA, Point pointB)
        {
            return pointA.x == pointB.x && pointA.y == pointB.y;
        }

        [Pure]
        public static bool operator !=(Point pointA, Point pointB)
        {
            return pointA.x != pointB.x || pointA.y != pointB.y;
        }

        [Pure]
        public override bool Equals(object obj)
        {
            if(obj is Point)
            {
                    return this == (Point)obj;
            }
            return false;
        }

        [Pure]
        public bool Equals(Point otherPoint)
        {
            return this == otherPoint;
        }

        [Pure]
        public override int GetHashCode()
        {
            // XOR makes the hash symmetric, so (1, 2) and (2, 1) both hash to 3, and every point
            // (n, n) hashes to 0.
            return x ^ y;
        }

        [Pure]
        public static Point operator +(Point pointA, Point pointB)
        {
            // Unchecked int arithmetic, so coordinates wrap on overflow, for example int.MaxValue
            // + 1 gives int.MinValue.
            return new Point(pointA.x + pointB.x, pointA.y + pointB.y);
        }

        [Pure]
        public static Point operator -(Point pointA, Point pointB)
        {
            return new Point(pointA.x - pointB.x, pointA.y - pointB.y);
        }

        /// <summary>
        /// Subtracts the specified point from this point.
        /// </summary>
        /// <param name="otherPoint">The other point.</param>
        /// <returns>The difference of the two points.</returns>
        public Point Subtract(Point otherPoint)
        {
            return this - otherPoint;
        }

        /// <summary>
        /// Adds the specified point to this point.
        /// </summary>
        /// <param name="otherPoint">The other point.</param>
        /// <returns>The sum of the two points.</returns>
        public Point Add(Point otherPoint)
        {
            return this + otherPoint;
        }
    }
}
