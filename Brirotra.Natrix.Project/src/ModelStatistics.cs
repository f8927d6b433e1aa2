using Drarelix.Natrix.Object;

namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Holds the input, output and running shape used while checking that a layer sequence fits
    /// together.
    /// </summary>
    public class ModelStatistics
    {
        /// <summary>
        /// The model input shape
        /// </summary>
        public Shape InShape;
        /// <summary>
        /// The model output shape
        /// </summary>
        public Shape OutShape;
        /// <summary>
        /// Current shape, used when verifying consistency
        /// </summary>
        public Shape CurrentShape;

        public ModelStatistics(Shape inShape, Shape outShape)
        {
            // CurrentShape starts at the input shape and shares that same instance.
            this.CurrentShape = this.InShape = inShape;
            this.OutShape = outShape;
        }
    }
}
