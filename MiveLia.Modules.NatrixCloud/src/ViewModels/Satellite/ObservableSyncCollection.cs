/*
 * Mirrors a list of models into an observable list of view models, matched by a key that
 * subclasses read from both sides. Sync updates view models whose key is still present, removes
 * the others and appends new ones, which keeps existing instances bound. Refresh updates one match
 * and never adds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    abstract class ObservableSyncCollection<TModel, TViewModel, TKey> : ObservableCollection<TViewModel>
    {
        protected abstract TKey GetKey(TModel model);
        protected abstract TKey GetKey(TViewModel viewModel);
        protected abstract void Update(TViewModel viewModel, TModel model);
        protected abstract TViewModel Create(TModel model);

        protected ObservableSyncCollection()
        {

        }
        /// <summary>
        /// Runs Sync, and with it the abstract members, before any derived constructor body has
        /// run. A null list leaves the collection empty.
        /// </summary>
        protected ObservableSyncCollection(IEnumerable<TModel> items = null)
        {
            Sync(items);
        }

        public bool Refresh(TModel model)
        {
            var match = this.FirstOrDefault(x => Object.Equals(GetKey(x), GetKey(model)));
            if (match != null)
            {
                Update(match, model);
                return true;
            }
            return false;
        }
        public void Sync(IEnumerable<TModel> items)
        {
            if (items == null)
            {
                return;
            }
            // Duplicate keys in items make ToDictionary throw, so each model key must be unique.
            var modelsByKey = items.ToDictionary(GetKey);

            // update or remove existing view models
            var viewModels2Remove = this.ToList();

            // Loops over a copy, because Remove changes this collection during the loop.
            foreach (var viewModel in viewModels2Remove)
            {
                if (modelsByKey.TryGetValue(GetKey(viewModel), out TModel value))
                {
                    Update(viewModel, value);
                    // Matched keys are taken out, so only new models remain for the add step.
                    modelsByKey.Remove(GetKey(viewModel));
                }
                else
                {
                    Remove(viewModel);
                }
            }

            // add missing view model
            foreach (var model in modelsByKey.Values)
            {
                Add(Create(model));
            }
        }
    }
}
