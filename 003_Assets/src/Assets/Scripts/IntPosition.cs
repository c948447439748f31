/*
 * A value-type grid coordinate whose equality compares X and Y and whose hash matches that
 * equality.
 */
namespace Assets.Scripts
{
    public struct IntPosition
    {
        public readonly int X;

        public readonly int Y;

        public IntPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(IntPosition other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is IntPosition && Equals((IntPosition)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets X * 397 wrap instead of throwing. For example, (1, 2) hashes to 397 ^
            // 2 = 399.
            unchecked
            {
                return (X * 397) ^ Y;
            }
        }
    }
}
