/*
 * Lists saved image session files under a folder and finds video capture sources through the
 * Windows media frame APIs, turning each source into a Camera with its distinct resolutions. The
 * two methods are independent and share only the injected file system.
 */
using Brirotra;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Services.Api;
using System.Collections.Immutable;
using Windows.Media.Capture.Frames;

namespace Drarelix.Viper.Services;

public class ImageSessionService : IImageSessionService
{
    private readonly IFileSystem _fileSystem;

    public ImageSessionService(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public Task<List<FileSystemPath>> GetImageSessions(FileSystemPath directoryPath)
    {
        // Enumeration runs synchronously, and the list is only wrapped in an already completed
        // task.
        return Task.FromResult(_fileSystem.EnumerateFilePaths(directoryPath, true, "*.imsession").ToList());
    }

    public async Task<List<Camera>> LoadImageDevices()
    {
        IReadOnlyList<MediaFrameSourceGroup> mediaFrameSourceGroups = await MediaFrameSourceGroup.FindAllAsync();
        // One source can appear in several groups, so only VideoRecord streams are kept and they
        // are deduplicated by Id. Resolutions repeated across profiles, such as two 1280x720
        // profiles at different frame rates, are merged by Distinct.
        return mediaFrameSourceGroups
			.SelectMany(g => g.SourceInfos)
			.Where(s => s.MediaStreamType == Windows.Media.Capture.MediaStreamType.VideoRecord)
			.DistinctBy(s => s.Id)
			.Select(s => new Camera(new CameraId(s.Id), s.DeviceInformation.Name, s.SourceKind.ToString(), s.VideoProfileMediaDescription
				.Select(p => new CameraSettings((int)p.Width, (int)p.Height))
				.Distinct()
				.ToImmutableList()))
			.ToList();
	}
}
