using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brirotra.Natrix.Project;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels
{
    /// <summary>
    /// One label symbol and its training weight.
    /// </summary>
    public class SymbolWeightViewModel : BindableBase
    {
        private double _weight;

        public string Symbol { get; }

        public double Weight
        {
            get => _weight;
            set => SetProperty(ref _weight, value);
        }

        public SymbolWeightViewModel(string symbol, double weight)
        {
            Symbol = symbol;
            _weight = weight;
        }
    }

    /// <summary>
    /// The training weight of each label symbol of a model.
    /// </summary>
    public class SymbolWeightsViewModel
    {
        public ObservableCollection<SymbolWeightViewModel> Symbols { get; } = new ObservableCollection<SymbolWeightViewModel>();

        /// <summary>
        /// Keeps one entry per given symbol, in the given order: new symbols get weight 1, symbols
        /// no longer given are dropped.
        /// </summary>
        public void UpdateSymbols(IEnumerable<string> symbols)
        {
            var weights = Symbols.ToDictionary(x => x.Symbol, x => x.Weight);
            Symbols.Clear();
            foreach (var symbol in symbols.Distinct())
            {
                Symbols.Add(new SymbolWeightViewModel(symbol, weights.TryGetValue(symbol, out var weight) ? weight : 1.0));
            }
        }

        public void LoadModel(SymbolWeights model)
        {
            Symbols.Clear();
            foreach (var weight in model)
            {
                Symbols.Add(new SymbolWeightViewModel(weight.Key, weight.Value));
            }
        }

        public void UpdateModel(SymbolWeights model)
        {
            model.Clear();
            foreach (var symbol in Symbols)
            {
                model[symbol.Symbol] = symbol.Weight;
            }
        }
    }
}
