/*
 * Wraps one cloud blob record as a bindable view model, copying its fields into change-notifying
 * properties so bound views refresh. The constructor and later refreshes share the same Update
 * path, and setting the expiry also recomputes the remaining time.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using Prism.Mvvm;
using System;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    internal class BlobViewModel : BindableBase
    {
        private long _size;
        private string _displayName;
        private DateTime _expiresUtc;
        private TimeSpan _expiresIn;
        private BlobStatus _status;

        public Guid Id { get; private set; }
        public DateTime CreatedUtc { get; private set; }
        /// <summary>
        /// Computed on each read and raises no change notification, so bound views won't refresh it
        /// on their own.
        /// </summary>
        public TimeSpan Age => DateTime.UtcNow - CreatedUtc;

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        public BlobStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public DateTime ExpiresUtc
        {
            get => _expiresUtc;
            set
            {
                SetProperty(ref _expiresUtc, value);
                // Snapshot taken at assignment and not refreshed as time passes; it goes negative
                // once expired, e.g. expiry 10:00 set at 10:05 gives minus five minutes.
                ExpiresIn = value - DateTime.UtcNow;
            }
        }

        public TimeSpan ExpiresIn
        {
            get => _expiresIn;
            set => SetProperty(ref _expiresIn, value);
        }

        public long Size
        {
            get => _size;
            set => SetProperty(ref _size, value);
        }

        public string User { get; private set; }
        public BlobListDocumentViewModel Owner { get; private set; }

        public BlobViewModel(BlobListDocumentViewModel owner, CloudBlob model)
        {
            Owner = owner;
            // Owner is set once here; Update never changes it.
            Update(model);
        }

        public void Update(CloudBlob model)
        {
            Id = model.Id;
            CreatedUtc = model.CreatedUtc;
            Status = model.Status;
            ExpiresUtc = model.ExpiresUtc;
            Size = (long)model.Size;
            User = model.User;
            // A null display name is shown as "Untitled".
            DisplayName = model.DisplayName ?? "Untitled";
        }
    }
}
