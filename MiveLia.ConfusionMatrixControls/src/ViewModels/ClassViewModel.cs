/*
 * Wraps one class of a confusion matrix for display, reading its counts and rates straight from
 * the model on each get. The four count strings are formatted once in the constructor with the
 * caller's format function, while the two size factors are plain notifying properties that the
 * matrix view model fills in after construction.
 */
using System;
using Brirotra.ConfusionMatrix;
using Prism.Mvvm;

namespace MiveLia.ConfusionMatrixControls.ViewModels {
  public class ClassViewModel : BindableBase {
    private readonly ConfusionMatrixClass _model;
    /// <summary>
    /// Set to the class's row sum divided by the matrix total; a row sum of 30 in a total of 120
    /// gives 0.25.
    /// </summary>
    private double _predictedSizeFactor;
    /// <summary>
    /// Set the same way from the column sum, so it is the class's share of actual cases.
    /// </summary>
    private double _actualSizeFactor;

    /// <summary>
    /// These read-through properties raise no change notification, so bound views see new model
    /// values only when rebound.
    /// </summary>
    public string Class => _model.Class;
    public double TruePositive => _model.TruePositive;
    public double FalseNegative => _model.FalseNegative;
    public double FalsePositive => _model.FalsePositive;
    public double TrueNegative => _model.TrueNegative;
    public double TruePositiveRate => _model.TruePositiveRate;
    public double TrueNegativeRate => _model.TrueNegativeRate;
    public double PositivePredictiveValue => _model.PositivePredictiveValue;
    public double NegativePredictiveValue => _model.NegativePredictiveValue;
    public double FalseNegativeRate => _model.FalseNegativeRate;
    public double FalsePositiveRate => _model.FalsePositiveRate;
    public double FalsDiscoveryRate => _model.FalsDiscoveryRate;
    public double FalseOmissionRate => _model.FalseOmissionRate;
    public double F1Score => _model.F1Score;
    public double PredictedSizeFactor
    {
      get { return _predictedSizeFactor; }
      set { SetProperty(ref _predictedSizeFactor, value); }
    }

    public double ActualSizeFactor
    {
      get { return _actualSizeFactor; }
      set { SetProperty(ref _actualSizeFactor, value); }
    }

    public string TruePositiveStr { get; }
    public string FalseNegativeStr { get; }
    public string FalsePositiveStr { get; }
    public string TrueNegativeStr { get; }

    public ClassViewModel(ConfusionMatrixClass model,
                          Func<double, string> format)
    {
      _model = model;
      // The format function is called once per count here, so these strings do not follow later
      // changes to the model.
      TruePositiveStr = format(TruePositive);
      FalseNegativeStr = format(FalseNegative);
      FalsePositiveStr = format(FalsePositive);
      TrueNegativeStr = format(TrueNegative);
    }
  }
}
