/*
 * Immutable snapshot of one symbol's statistics within one set: observation count and total
 * length. Each comes with the fraction of the symbol's overall total that SymbolViewModel computed
 * for this set.
 */
using System;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels;

public class SymbolCellViewModel : BindableBase
{
    public int Observations { get; }

    public TimeSpan Length { get; }

    public double ObservationsPercentage { get; }

    public double LengthPercentage { get; }

    public SetViewModel OwnerSet { get; }

    public SymbolCellViewModel(SetViewModel ownerSet, int observations, double observationsPercentage, TimeSpan length, double lengthPercentage)
    {
        OwnerSet = ownerSet;
        Observations = observations;
        Length = length;
        ObservationsPercentage = observationsPercentage;
        LengthPercentage = lengthPercentage;
    }
}
