/*
 * Declares an asynchronous service that lists the image sessions under a directory and loads the
 * available camera devices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brirotra;
using Drarelix.Viper.Model.HardwareDevices.Cameras;


namespace Drarelix.Viper.Services.Api;
public interface IImageSessionService
{
    Task<List<FileSystemPath>> GetImageSessions( FileSystemPath directoryPath );
    Task<List<Camera>> LoadImageDevices();
}
