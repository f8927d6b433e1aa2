/*
 * Shows a session as a document whose preview-tab flag can be changed from the view, while its
 * title and session info stay read-only. Writing the flag does not touch the model directly: it
 * dispatches a message, and the new state is expected to arrive back through the session stream.
 */
using System;
using System.Reactive.Linq;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Documents
{
    public class ViperSessionDocumentViewModel : DocumentViewModel
    {
        public ViperSessionDocumentViewModel(
            DocumentId id,
            IObservable<Drarelix.Viper.Model.Document.ViperSession> session,
            Action<Message> dispatch)
            : base(id, dispatch)
        {
            // Setting the flag dispatches SetViperSessionDocumentIsPreviewTab with this document's
            // id and the new value. Reading it returns the latest IsPreviewTab from the session
            // stream.
            this.isPreviewTab = CreateTwoWayBinding(session.Select(s => s.IsPreviewTab), v => dispatch(new Message.SetViperSessionDocumentIsPreviewTab(id, v)), nameof(IsPreviewTab));
            this.documentTitle = CreateOneWayBinding(session.Select(s => s.Title), nameof(DocumentTitle));
            this.sessionInfo = CreateOneWayBinding(session.Select(s => s.SessionInfo), nameof(SessionInfo));
        }
        
        public bool IsPreviewTab { get => isPreviewTab.Value; set => isPreviewTab.Value = value; }
        
        private readonly IReactiveTwoWayBinding<bool> isPreviewTab;
        
        public string DocumentTitle => documentTitle.Value;
        
        private readonly IReactiveOneWayBinding<string> documentTitle;
        
        public ViperSessionInfo SessionInfo => sessionInfo.Value;
        
        private readonly IReactiveOneWayBinding<ViperSessionInfo> sessionInfo;
    }
}
