using Brirotra.Logger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brirotra.ConfusionMatrix
{
    /// <summary>
    /// Square matrix of cells indexed [predicted, actual] over the sorted union of labels; flat
    /// index i maps row-major to [i / n, i % n].
    /// </summary>
    public class ConfusionMatrix : IReadOnlyList<ConfusionMatrixCell>
    {
        /// <summary>
        /// Label used for "(unclassified)" vs "(unlabelled)"
        /// </summary>
        public const string EpsilonLabel = "(unlabelled)";
        
        /// <summary>
        /// The matrix of values
        /// </summary>
        ConfusionMatrixCell[,] _matrix;

        /// <summary>
        /// The descriptions of the rows and columns
        /// </summary>
        ConfusionMatrixClass[] _classes;

        /// <summary>
        /// The labels vs index
        /// </summary>
        Dictionary<string,int> _classesDict;

        /// <summary>
        /// Get the labels of the matrix
        /// </summary>
        public IReadOnlyList<ConfusionMatrixClass> Classes { get => _classes; }

        /// <summary>
        /// Number of cells
        /// </summary>
        public int Count => _matrix.Length;

        /// <summary>
        /// Direct access to a cell in the confusion matrix
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ConfusionMatrixCell this[int index] => _matrix[index / _matrix.GetLength(1), index % _matrix.GetLength(1)];

        /// <summary>
        /// Direct access to a cell in the confusion matrix
        /// </summary>
        /// <param name="predicted"></param>
        /// <param name="actual"></param>
        /// <returns></returns>
        public ConfusionMatrixCell this[int predicted, int actual] => _matrix[predicted, actual];

        /// <summary>
        /// Direct access to a cell in the confusion matrix
        /// </summary>
        /// <param name="predicted"></param>
        /// <param name="actual"></param>
        /// <returns></returns>
        public ConfusionMatrixCell this[string predicted, string actual] => _matrix[_classesDict[predicted], _classesDict[actual]];

        /// <summary>
        /// Get the accuracy
        /// </summary>
        public double Accuracy { get; }

        /// <summary>
        /// F1 score (to use when not two classes)
        /// </summary>
        public double F1Score { get; }

        /// <summary>
        /// Get the sum of all cells in the matrix (as TP + TN + FP + FN)
        /// </summary>
        public double TotalSum { get; }

        /// <summary>
        /// Maximal value D_ij
        /// </summary>
        public double MaxNoDia { get; }

        /// <summary>
        /// Miniaml value D_ij
        /// </summary>
        public double MinNoDia { get; }

        /// <summary>
        /// Get Row-wise sum (entries $l_{ij}$ for each class in ConfusionMatrix::Classes list)
        /// </summary>
        public IReadOnlyList<double> RowSum { get; }

        /// <summary>
        /// String that identifies the confusion matrix (The matrix is agnostic the the identity of the dataset it relates to)
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Get Column-wise sum (entries $l_{ij}$ for each class in ConfusionMatrix::Classes list)
        /// </summary>
        public IReadOnlyList<double> ColumnSum { get; }


        /// <summary>
        /// Compute the confusion matrix from a list of items
        /// </summary>
        /// <param name="items"></param>
        public ConfusionMatrix(IReadOnlyList<ConfusionSession> items)
        {
            // Find unique symbols, alphabetically
            var classes = items.Select(x => x.ActualSymbol)
                               .Union(items.Select(x => x.PredictedSymbol))
                               .Distinct()
                               .OrderBy(x => x)
                               .ToArray();

            // Classes come from a distinct list, so Add never meets a duplicate key.
            _classesDict = new Dictionary<string, int>(classes.Length);

            _matrix = new ConfusionMatrixCell[classes.Length, classes.Length];

            for (int i = 0; i < classes.Length; i++)
            {
                _classesDict.Add(classes[i], i);
                for (int j = 0; j < classes.Length; j++)
                {
                    // Each cell is its own instance because the accumulation loop mutates cells in
                    // place.
                    _matrix[i, j] = new ConfusionMatrixCell(0, 0);
                }
            }

            foreach (var item in items)
            {
                // Every label was added to the dictionary from the same items, so this lookup
                // cannot miss.
                var cell = _matrix[_classesDict[item.PredictedSymbol], _classesDict[item.ActualSymbol]];
                cell.TotalTime += item.Duration;
                // Cells sum Score, not a count, so all totals, rates and accuracy are
                // score-weighted.
                cell.Score += item.Score;
                cell.Observations.Add(item);
            }

            double[] rowSums = new double[classes.Length];
            double[] colSums = new double[classes.Length];
            double sum = 0;
            double tot = 0;
            double f1Sum = 0;
            // With one class there are no off-diagonal cells, leaving max at double.MinValue and
            // min at double.MaxValue.
            double maxNoDia = double.MinValue;
            double minNoDiaValue = double.MaxValue;
            for (int i = 0; i < classes.Length; i++)
            {
                rowSums[i] = 0;
                colSums[i] = 0;
                sum += _matrix[i, i].Score;
                for (int j = 0; j < classes.Length; j++)
                {
                    double colVal = _matrix[i, j].Score;
                    double rowVal = _matrix[j, i].Score;

                    // colSums[i] sums cells whose actual is class i; rowSums[i] sums cells
                    // predicted as class i.
                    colSums[i] += rowVal;
                    rowSums[i] += colVal;

                    // If not on diagonal
                    if (i != j)
                    {
                        // Only colVal is checked; over all i and j it still covers every
                        // off-diagonal cell.
                        if (colVal > maxNoDia) { maxNoDia = colVal; }
                        if (colVal < minNoDiaValue) { minNoDiaValue = colVal; }
                    }
                }

                tot += colSums[i];
            }

            this._classes = new ConfusionMatrixClass[classes.Length];
            for (int i = 0; i < classes.Length; i++)
            {
                double tp = _matrix[i, i].Score; // True positive -- diagonal only. Actual A, predicted A
                double fn = colSums[i] - tp; // False negative -- rest of column. Actual A, predicted not A
                double fp = rowSums[i] - tp; // False positive -- rest of row. Actual not A, predicted A
                // Actual not A, predicted not A
                // = sum of all minus "actual A" vs "predicted A" row and column = tot - colSums[i] - rowSums[i] - tp
                // = tot - tp - colSums[i] - rowSums[i] + tp
                // = tot - colSums[i] - rowSums[i] + tp

                double tn = tot - colSums[i] - rowSums[i] + tp;

                _classes[i] = new ConfusionMatrixClass(classes[i], tp, fn, fp, tn);
                // F1 is weighted by each class's actual-class total, giving a support-weighted
                // mean after dividing by tot.
                f1Sum += _classes[i].F1Score * colSums[i];
            }

            ColumnSum = colSums;
            RowSum = rowSums;
            MaxNoDia = maxNoDia;
            MinNoDia = minNoDiaValue;
            TotalSum = tot;
            // With no items or all scores zero, tot is 0 and Accuracy and F1Score become NaN.
            Accuracy = sum / tot;
            F1Score = f1Sum / tot;
        }

       
        /// <summary>
        /// Gives one spelling for the label of unlabeled samples: empty, "unlabeled" and
        /// "unlabelled" (any case) all become "unlabeled"; other labels are returned unchanged.
        /// </summary>
        public static string NormalizeUnlabeledLabel(string label)
        {
            return string.IsNullOrWhiteSpace(label) || label.Equals("unlabeled", StringComparison.OrdinalIgnoreCase) || label.Equals("unlabelled", StringComparison.OrdinalIgnoreCase) ? "unlabeled" : label;
        }

        /// <summary>
        /// Normalizes an off-diagonal entry
        /// </summary>
        public double NormalizeValue(double value) => (value - MinNoDia) / MaxNoDia;


        /// <summary>
        /// Enumerate
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ConfusionMatrixCell> GetEnumerator()
        {
            // Enumerates in row-major order, matching the flat indexer.
            foreach (var item in _matrix)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Enumerate
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Mutable accumulator for one predicted/actual pair; Score and TotalTime are sums over
    /// Observations.
    /// </summary>
    public class ConfusionMatrixCell
    {
        public double Score { get; set; }
        public double TotalTime { get; set; }
        public List<ConfusionSession> Observations { get;  }

        public ConfusionMatrixCell(double score, double totalTime)
        {
            Score = score;
            TotalTime = totalTime;
            Observations = new List<ConfusionSession>();
        }
    }

    public class ConfusionMatrixClass
    {
        /// <summary>
        /// Class name
        /// </summary>
        public string Class { get; }

        /// <summary>
        /// True positive classifications
        /// </summary>
        public double TruePositive { get; }

        /// <summary>
        /// False negative classifications
        /// </summary>
        public double FalseNegative { get; }

        /// <summary>
        /// False positive classifications
        /// </summary>
        public double FalsePositive { get; }

        /// <summary>
        /// true Negative classifications
        /// </summary>
        public double TrueNegative { get; }

        /// <summary>
        /// Recall
        /// </summary>
        public double TruePositiveRate { get; }

        /// <summary>
        /// Specificity
        /// </summary>
        public double TrueNegativeRate { get; }

        /// <summary>
        /// Precision
        /// </summary>
        public double PositivePredictiveValue { get; }

        /// <summary>
        /// Pseudo-Precision(not named in ref. TP/tp+tn)
        /// </summary>
        public double NegativePredictiveValue { get; }

        /// <summary>
        /// Miss rate (type II error)
        /// </summary>
        public double FalseNegativeRate { get; }

        /// <summary>
        /// Fall-out (type I error)
        /// </summary>
        public double FalsePositiveRate { get; }

        /// <summary>
        /// False discovery rate
        /// </summary>
        public double FalsDiscoveryRate { get; }

        /// <summary>
        /// False omission rate
        /// </summary>
        public double FalseOmissionRate { get; }

        /// <summary>
        /// F1 score is the harmonic mean of precision and sensitivity. 2TP/2TP+FP+FN
        /// </summary>
        public double F1Score { get; }


        public ConfusionMatrixClass(string className, double tp, double fn, double fp, double tn)
        {
            Class = className;
            TruePositive = tp;
            FalseNegative = fn;
            FalsePositive = fp;
            TrueNegative = tn;
            // Each rate returns 1 when both its terms are zero, so empty classes score as perfect
            // instead of NaN.
            TruePositiveRate = tp == 0 && fn == 0 ? 1 : tp / (tp + fn);
            TrueNegativeRate = tn == 0 && fp == 0 ? 1 : tn / (tn + fp);
            PositivePredictiveValue = tp == 0 && fp == 0 ? 1 : tp / (tp + fp);
            NegativePredictiveValue = tn == 0 && fn == 0 ? 1 : tn / (tn + fn);
            // The miss rate also falls back to 1, so rate and its complement can both be 1 for an
            // unseen class.
            FalseNegativeRate = tp == 0 && fn == 0 ? 1 : fn / (fn + tp);
            FalsePositiveRate = tn == 0 && fp == 0 ? 1 : fp / (fp + tn);
            FalsDiscoveryRate = tp == 0 && fp == 0 ? 1 : fp / (fp + tp);
            FalseOmissionRate = tn == 0 && fn == 0 ? 1 : fn / (fn + tn);
            // Example: tp 2, fp 1, fn 1 gives 4 / 6 ≈ 0.667.
            F1Score = tp == 0 && fn == 0 && fp == 0 ? 1 : (2 * tp) / (2 * tp + fp + fn);
        }
    }
}
