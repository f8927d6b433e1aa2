/*
 * Extension methods that request image device loading and handle its outcome. On success the
 * camera collection is replaced unless the count and every id already match; on failure an error
 * dialog shows the exception message.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

namespace Drarelix.Viper.Core.Actions;

public static class CameraActions {
    public static ActionContext<State, Command> LoadCameraDevices(this ActionContext<State, Command> context)
    {
        return context.WithCommand(new Command.LoadImageDevices());
    }

    public static ActionContext<State, Command> OnLoadCameraDevicesSucceeded(
        this ActionContext<State, Command> context, List<Camera> cameras)
    {
        var oldCameras = context.State.Hardware.Cameras;
        // Example: with stored cameras A and B, a new list [A, B] is ignored, while [A, C] fails
        // the lookup for C and replaces the collection; changed data under the same ids is
        // ignored.
        if (cameras.Count == oldCameras.Count && cameras.TrueForAll(c => oldCameras.TryGet(c.Id, out _)))
            return context; // cameras not changed
        return context.WithState(context.State with
        {
            Hardware = context.State.Hardware with
            {
                Cameras = cameras.ToEntityCollection(x => x.Id)
            }
        });
    }
    
    public static ActionContext<State, Command> OnLoadCameraDevicesFailed(this ActionContext<State, Command> context, Exception exception)
    {
        return context.ShowErrorDialog(exception.Message);
    }
}
