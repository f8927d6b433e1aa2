/*
 * Holds one quantization range for a signed integer of Bits bits and maps real values onto it as
 * value / Scale + Offset. Scale and Offset are derived from Min and Max, so the setters rebuild
 * the bounds to change one while keeping the other. OrgMin and OrgMax keep the range given at
 * construction. Merge widens a range with another of the same Id.
 */
using System;
using Drarelix.Natrix.Object;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.CompilerService;



public class QParam
{
    public int Id { get; set; }
    public int Bits { get; private set; }
    public double Min { get; private set; }
    public double Max { get; private set; }
    /// <summary>
    /// For 8 bits BMax is 127 and BMin is -128, so the integer range has 255 steps.
    /// </summary>
    public long BMax => (1 << (Bits - 1)) - 1;
    public long BMin => -(1 << (Bits - 1));
    /// <summary>
    /// With 8 bits, Min -1 and Max 1.55: Scale = 2.55 / 255 = 0.01 and Offset = 127 - 155 = -28.
    /// </summary>
    public double Scale => (Max - Min) / (BMax - BMin);
    public double Offset => BMax - (Max / Scale);

    public bool Saturated
    {
        get;
        private set;
    }

    public bool IsDefined
    {
        get
        {
            return Bits > 0;
        }
    }

    public double OrgMin { get; }

    public double OrgMax { get; }

    public QParam(int id, int bits, double min, double max, bool saturated) : this(id)
    {
        Bits = bits;
        Min = min;
        Max = max;
        OrgMax = max;
        OrgMin = min;
        Saturated = saturated;
    }

    private QParam(int id)
    {
        Id = id;
    }

    public void SetScaleKeepMin(double newScale)
    {
        Max = Min + (newScale * (BMax - BMin));
    }

    public void SetScaleKeepMax(double newScale)
    {
        Min = Max - (newScale * (BMax - BMin));
    }

    public void SetOffsetKeepScale(double newOffset)
    {
        // Keeps Max - Min, and so Scale, unchanged. With Scale 0.01 and newOffset 0, Max becomes
        // 1.27 and Min moves by the same amount.
        var maxNorm = (BMax - newOffset) * Scale;
        Min += maxNorm - Max;
        Max = maxNorm;
    }



    public void SetScaleKeepOffset(double newScale, bool round = false)
    {
        // Takes Offset before Min changes, so the old offset holds while both bounds are rebuilt
        // around it with the new scale.
        var offset = round ? Math.Round(Offset) : Offset;
        Min = Max - (newScale * (BMax - BMin));
        Max = (BMax - offset) * newScale;
        Min = (BMin - offset) * newScale;
    }

    /// <summary>
    /// Widens to the union of both ranges, keeps the larger bit count, and once either side is
    /// saturated the result stays saturated.
    /// </summary>
    public void Merge(QParam other)
    {
        if (other.Id != Id) {
            throw new ArgumentException("Parameter ID do not match.");
        }
        if (other.Bits > Bits) {
            Bits = other.Bits;
        }
        if (other.Max > Max) {
            Max = other.Max;
        }
        if (other.Min < Min) {
            Min = other.Min;
        }
        if (other.Saturated) {
            Saturated = true;
        }
    }

    /// <summary>
    /// Continuing the example: 0.5 gives 50 - 28 = 22, and 2.0 gives 172, which is clamped to 127.
    /// </summary>
    public long Quantize(double value)
    {
        var qint = (long)Math.Round(value / Scale) + (long)Offset;
        if (qint > BMax) {
            return BMax;
        } else if (qint < BMin) {
            return BMin;
        }
        return qint;
    }

    /// <summary>
    /// Only 8, 16 and 32 bits map to a type; any other count throws.
    /// </summary>
    public ValueType GetIntTypeFromBitCount()
    {
        switch (Bits) {
            case 8:
                return ValueType.QDyn8;
            case 16:
                return ValueType.QDyn16;
            case 32:
                return ValueType.QDyn32;
            default:
                throw new ArgumentException("Invalid bit count.");
        }
    }

    public override string ToString()
    {
        return $"{Id} Scale={Scale} Offset={Offset}";
    }
}
