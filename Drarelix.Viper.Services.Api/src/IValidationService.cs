using System.Threading.Tasks;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// Service for validating project files and links with hardware.
/// </summary>
public interface IValidationService
{
    /// <summary>
    /// Link a project with hardware asynchronously.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <param name="hardware">The hardware.</param>
    /// <returns>
    /// An awaitable <see cref="Task" /> with a <see cref="LinkResults" /> as its result.
    /// </returns>
    Task<LinkResults> LinkProjectAsync( Project project, Hardware hardware );
}
