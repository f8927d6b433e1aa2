namespace Drarelix.Viper.Model;

/// <summary>
/// Where the Ethos-U NPU keeps its tensors.
/// </summary>
public enum EthosUMemoryMode
{
    SharedSram,
    SramOnly
}

/// <summary>
/// What the Ethos-U compiler optimises for.
/// </summary>
public enum EthosUOptimize
{
    Size,
    Performance
}

/// <summary>
/// How the Ethos-U compiler places tensors in memory.
/// </summary>
public enum EthosUTensorAllocator
{
    Greedy,
    Linear,
    HillClimb
}
