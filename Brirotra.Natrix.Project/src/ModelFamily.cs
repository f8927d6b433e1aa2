/*
 * Network architecture families, from dense to convolutional and convolutional LSTM.
 */
namespace Brirotra.Natrix.Project
{
    public enum ModelFamily
    {
        Dense,
        Conv1D,
        Conv1DLSTM,
        Conv2D,
    }
}
