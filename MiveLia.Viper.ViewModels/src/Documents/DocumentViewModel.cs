/*
 * Base for document view models that keeps the document's id and a close command which dispatches
 * a CloseDocument message carrying that same id.
 */
using System;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Documents
{
    public abstract class DocumentViewModel : ReactiveViewModel
    {
        protected DocumentViewModel(DocumentId id, Action<Message> dispatch)
        {
            Id = id;
            CloseCommand = BindCommand(() => dispatch(new Message.CloseDocument(id)));
        }
        
        public DocumentId Id { get; }
        
        public System.Windows.Input.ICommand CloseCommand { get; }
    }
}
