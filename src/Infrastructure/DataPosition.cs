/*
 * Immutable pair of a start index and a length, set once in the constructor without range checks.
 */
namespace brataVia.Infrastructure
{
    public class DataPosition
    {
        public DataPosition(int startIndex, int length)
        {
            StartIndex = startIndex;
            Length = length;
        }

        public int StartIndex { get; private set; }

        public int Length { get; private set; }
    }
}
