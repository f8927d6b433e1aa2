/*
 * Runs a call on one service as an effect and reports its progress to the program as messages
 * through the parent's dispatch. The overloads whose work returns no value wrap it in a function
 * that returns null and forward to the generic versions, turning onSuccess into a function that
 * ignores that null. Cancellable runs register a key with the cancellation manager shared with the
 * parent for as long as the work runs, so a Cancel(key) on any context sharing that manager
 * reaches the work's token.
 */
using System.Threading;

namespace GalnoZo.Embryo.Core;

/// <summary>
/// Effect context bound to one service. Each Execute call dispatches onStarted before the work and
/// then onSuccess or onFailure; a message factory left null sends nothing. Without onFailure an
/// exception is not caught.
/// </summary>
public class EffectContext<TService, T> : EffectContext<T>
{
    /// <summary>
    /// Shares the parent's dispatch and cancellation manager.
    /// </summary>
    public EffectContext(TService service, EffectContext<T> parent)
        : base(parent.Dispatch, parent.CancellationManager)
    {
        Service = service;
    }

    public TService Service { get; }

    public void Execute(
        Action<TService> execute,
        Func<T> onStarted = null,
        Func<T> onSuccess = null,
        Func<Exception, T> onFailure = null)
    {
        // A null onSuccess stays null instead of being wrapped, so the generic overload still
        // sends nothing on success.
        Execute<object>(
            service =>
            {
                execute(service);
                return null;
            },
            onStarted,
            onSuccess == null ? null : _ => onSuccess(),
            onFailure);
    }

    public void Execute<TResult>(
        Func<TService, TResult> execute,
        Func<T> onStarted = null,
        Func<TResult, T> onSuccess = null,
        Func<Exception, T> onFailure = null)
    {
        // The started message goes out before execute is called, so if execute throws and there is
        // no onFailure, the started message has been sent and nothing follows it.
        Dispatch(onStarted);

        TResult result;

        // When onFailure is null the exception filter is false, so the exception passes to the
        // caller untouched instead of being caught and rethrown.
        try
        {
            result = execute(Service);
        }
        catch (Exception exception) when (onFailure != null)
        {
            Dispatch(onFailure(exception));
            return;
        }

        // onSuccess runs outside the try, so an exception thrown by it or by its dispatch reaches
        // the caller and is never turned into an onFailure message.
        if (onSuccess != null)
        {
            Dispatch(onSuccess(result));
        }
    }

    public Task ExecuteAsync(
        Func<TService, Task> execute,
        Func<T> onStarted = null,
        Func<T> onSuccess = null,
        Func<Exception, T> onFailure = null)
    {
        return ExecuteAsync<object>(
            async service =>
            {
                await execute(service);
                return null;
            },
            onStarted,
            onSuccess == null ? null : _ => onSuccess(),
            onFailure);
    }

    public async Task ExecuteAsync<TResult>(
        Func<TService, Task<TResult>> execute,
        Func<T> onStarted = null,
        Func<TResult, T> onSuccess = null,
        Func<Exception, T> onFailure = null)
    {
        // An async method runs synchronously up to its first await, so onStarted is dispatched
        // before ExecuteAsync returns its task.
        Dispatch(onStarted);

        TResult result;

        try
        {
            // Awaiting rethrows a faulted task's exception, so it goes to onFailure just as an
            // exception thrown by execute before it returns a task does.
            result = await execute(Service);
        }
        catch (Exception exception) when (onFailure != null)
        {
            Dispatch(onFailure(exception));
            return;
        }

        if (onSuccess != null)
        {
            Dispatch(onSuccess(result));
        }
    }

    public Task ExecuteWithCancellationAsync(
        object key,
        Func<TService, CancellationToken, Task> execute,
        Func<T> onStarted,
        Func<T> onSuccess,
        Func<Exception, T> onFailure,
        Func<T> onCancelled)
    {
        // Unlike the other overloads these callbacks have no defaults, so the caller passes each
        // one, with null meaning no message.
        return ExecuteWithCancellationAsync<object>(
            key,
            async (service, token) =>
            {
                await execute(service, token);
                return null;
            },
            onStarted,
            onSuccess == null ? null : _ => onSuccess(),
            onFailure,
            onCancelled);
    }

    /// <summary>
    /// The key stays registered while the work runs, so Cancel(key) reaches its token. A work item
    /// that ends with OperationCanceledException after a cancel sends onCancelled, not onFailure.
    /// </summary>
    public async Task ExecuteWithCancellationAsync<TResult>(
        object key,
        Func<TService, CancellationToken, Task<TResult>> execute,
        Func<T> onStarted,
        Func<TResult, T> onSuccess,
        Func<Exception, T> onFailure,
        Func<T> onCancelled)
    {
        // The key is registered before onStarted is sent, so it is already known when the started
        // message goes out.
        var token = CancellationManager.Register(key);

        try
        {
            Dispatch(onStarted);

            TResult result;

            try
            {
                // Cancelling only sets the token; the work ends early only if it watches the
                // token.
                result = await execute(Service, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                Dispatch(onCancelled);
                return;
            }
            catch (Exception exception) when (onFailure != null)
            {
                Dispatch(onFailure(exception));
                return;
            }

            if (onSuccess != null)
            {
                Dispatch(onSuccess(result));
            }
        }
        finally
        {
            // The finally block runs on every exit, including the early returns and exceptions
            // passed to the caller, so the key is always unregistered.
            CancellationManager.Unregister(key);
        }
    }
}
