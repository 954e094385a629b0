/*
 * Holds a filter's order, its maximum order and an invert flag, all fixed at construction.
 */
namespace brataVia.Device
{
    public class BandPassParameters
    {
        public BandPassParameters(int order, int maxOrder, bool invert = false)
        {
            Order = order;
            MaxOrder = maxOrder;
            Invert = invert;
        }

        public int Order { get; private set; }
        public int MaxOrder { get; private set; }
        public bool Invert { get; private set; }
        /// <summary>
        /// The number of biquads needed for MaxOrder, rounded up because each biquad covers two
        /// orders: MaxOrder 2 gives 1 and MaxOrder 3 gives 2.
        /// </summary>
        public int MaxBiquad
        {
            get { return (MaxOrder + 1) / 2; }
        }
    }
}
