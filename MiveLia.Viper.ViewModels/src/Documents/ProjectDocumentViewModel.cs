/*
 * Exposes a project as a document whose title, load-error flag and error list each come from their
 * own one-way binding over the same project stream. Each property reads the current value of its
 * binding, so a new Project on the stream refreshes all three views of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Documents
{
    public class ProjectDocumentViewModel : DocumentViewModel
    {
        public ProjectDocumentViewModel(
            DocumentId id,
            IObservable<Project> project,
            Action<Message> dispatch)
            : base(id, dispatch)
        {
            this.documentTitle = CreateOneWayBinding(project.Select(p => p.FilePath.Name), nameof(DocumentTitle));
            this.hasUnitLoadErrors = CreateOneWayBinding(project.Select(p => p.HasLoadErrors()), nameof(HasUnitLoadErrors));
            // Builds a path-to-message map from the project's unit file states, keeping only
            // LoadError entries. For example, states {a: LoadError("x"), b: any other state} give
            // {a: "x"}. The map is rebuilt from ProjectUnitFileStates as SelectDistinct passes
            // them through, not on every project value.
            this.unitLoadErrors = CreateOneWayBinding<IEnumerable<KeyValuePair<FileSystemPath, string>>>(
                project.SelectDistinct(p => p.ProjectUnitFileStates)
                    .Select(d => d.Where(kvp => kvp.Value is UnitFileState.LoadError).ToDictionary(kvp => kvp.Key, kvp => ((UnitFileState.LoadError)kvp.Value).Message)),
                nameof(UnitLoadErrors));
        }
        
        public string DocumentTitle => documentTitle.Value;
        
        private readonly IReactiveOneWayBinding<string> documentTitle;
        
        public bool HasUnitLoadErrors => hasUnitLoadErrors.Value;
        
        private readonly IReactiveOneWayBinding<bool> hasUnitLoadErrors;
        
        public IEnumerable<KeyValuePair<FileSystemPath, string>> UnitLoadErrors => unitLoadErrors.Value;
        
        private readonly IReactiveOneWayBinding<IEnumerable<KeyValuePair<FileSystemPath, string>>> unitLoadErrors;
    }
}
