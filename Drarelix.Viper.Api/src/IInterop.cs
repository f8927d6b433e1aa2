namespace Drarelix.Viper.Api
{
    /// <summary>
    /// Dynamic C# code can implement this interface.
    /// </summary>
    public interface IInterop : IAsyncDisposable
    {
        /// <summary>
        /// A configuration function to set input/output tensors and other behaviors.
        /// 
        /// <param>If PropagateVerifyAndFix is enabled, this function must set the ranges of inputs and outputs
        /// so that the generated code matches the range of the target and can be verified.</param>
        /// <param>If PropagateVerifyAndFix is not enabled, ranges are ignored.</param>
        /// <param>You may use the NamedCommunicationDelegate to set the <see cref="NamedCommunicationResponse"> communication response</see>.
        /// Simply assign the communication function inside the Initialize function.</param>
        /// </summary>
        /// <returns></returns>
        Task InitializeAsync(IInteropContext context);

        /// <summary>
        /// Called when the stream is stopped by the host. Some interops use this to
        /// flush buffered writes. Other interops may ignore this call.
        /// </summary>
        /// <returns></returns>
        Task StopWriteAsync();

        /// <summary>
        /// A background async task started by the interop at the beginning of the application
        /// and cancelled at application exit.
        /// 
        /// This function should start a service or other long-running process which should be
        /// running for the entire application lifetime.
        /// 
        /// Note: Use IHost[1] and register your own IHostedService service to replace this feature.
        /// This function will be removed in the future. 
        /// 
        /// [1]: https://learn.microsoft.com/en-us/dotnet/core/extensions/built-in-services
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task StartAsync(CancellationToken cancellationToken);
    }   
}
