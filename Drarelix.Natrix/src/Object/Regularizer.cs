namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// Regularization for loss function. Simple regularization in up to second order.
    /// </summary>
    public class Regularizer
    {
        /// <summary>
        /// Weighted L1 error
        /// </summary>
        public double L1 { get; set; }

        /// <summary>
        /// Weighted L2 error
        /// </summary>
        public double L2 { get; set; }

        /// <summary>
        /// Construct a regularization object from weights
        /// </summary>
        /// <param name="l1">Weight for L1 regularization</param>
        /// <param name="l2">Weight for L2 regularization</param>
        public Regularizer(double l1 = 0, double l2 = 0)
        {
            L1 = l1;
            L2 = l2;
        }

        public override string ToString()
        {
            // Only nonzero weights are printed, each to at most seven decimals.
            if (L1 == 0 && L2 == 0)
            {
                return "None";
            }
            if (L1 != 0 && L2 != 0)
            {
                return $"L1={L1:0.#######}, L2={L2:0.#######}";
            }
            if (L1 != 0)
            {
                return $"L1={L1:0.#######}";
            }
            return $"L2={L2:0.#######}";
        }
    }
}
