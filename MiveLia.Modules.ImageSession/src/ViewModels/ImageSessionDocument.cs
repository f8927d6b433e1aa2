/*
 * Wraps an image session view model as a dockable, saveable, undoable shell document. The
 * constructor creates the view model and, when it derives from BindableBase, listens for its
 * IsModified changes and copies them into this document's own IsModified. Saving is offered as one
 * save action per modified session, each calling the view model's SaveSession. Undo and redo go
 * through the view model's context. Disposal raises Disposed, then disposes the base, then the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;

using MiveLia.Wpf.UndoRedo;
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    public class ImageSessionDocument : DockingItemBase, IImageSessionDocument, ITaggedDocument, ISaveableDocument, IUndoRedoDocument
    {
        public MenuManager MenuManager { get; } = new MenuManager();
        public MenuManager ToolBarManager { get; } = new MenuManager();
        public MenuManager StatusBarManager { get; } = new MenuManager();

        public ImageSessionDocument(ISystemDialogService dialogService)
        {
            ViewModel = new ImageSessionDocumentViewModel(dialogService);

            BindableBase? bindableBase = ViewModel as BindableBase;
            if (bindableBase != null)
            {
                bindableBase.PropertyChanged += BindableBaseOnPropertyChanged;
            }
        }

        public IDocument Document => this;
        public override bool IsTool => false;
        public object Tag
        {
            get; 
            set;  // Not used in this document, but required by ITaggedDocument
        }

        public IImageSessionViewModel ViewModel
        {
            get; 
            set;
        }
        public event EventHandler Disposed;
         
        /// <summary>
        /// Only IsModified is copied, and only when the sender is the concrete view model; other
        /// properties and senders are ignored.
        /// </summary>
        void BindableBaseOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsModified))
            {
                var viewModel = sender as ImageSessionDocumentViewModel;
                if (viewModel != null)
                {
                    IsModified = viewModel.IsModified;
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Handlers run with a null sender while the view model is not yet disposed.
            Disposed?.Invoke(null, EventArgs.Empty);
            base.Dispose(disposing);
            ((IDisposable)ViewModel).Dispose();
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region text save support members

        public string SaveDescription { get; }

        bool _isModified;

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                // Prism's SetProperty raises PropertyChanged only when the value actually differs.
                SetProperty(ref _isModified, value);
            }
        }

        public bool IsReadOnly => false;
        /// <summary>
        /// Runs lazily, so the modified sessions are picked when the caller enumerates, not when
        /// this is called; a view model of another type yields nothing.
        /// </summary>
        public IEnumerable<ISaveAction> GetSaveActions()
        {
            IImageSessionViewModel sessions = ViewModel;
            if(sessions is not ImageSessionDocumentViewModel vm) yield break;

            foreach (var session in vm.Sessions.Where(t => t.IsModified == true))
            {
                var path = session.SessionFilePath.Path;
                yield return new SaveAction(path, null, async () => await vm.SaveSession(session));
            }

        }
        #endregion text save support members

        /// <summary>
        /// The cast needs ViewModel to still hold an ImageSessionDocumentViewModel, or it throws.
        /// </summary>
        public IUndoRedoContext UndoRedoContext => ((ImageSessionDocumentViewModel)ViewModel).UndoRedoContext;
    }
}
