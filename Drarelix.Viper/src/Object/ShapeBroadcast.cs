/*
 * Reduces broadcasting shape b into shape a to five axis-length products, filled from Right to
 * Left. They cover runs that alternate between axes where the sizes match and axes where b is 1.
 * The constructor walks the axes once and advances a run counter each time the kind of axis
 * changes. StateSwitch multiplies a's axis length into that run's product, and any other size
 * mismatch throws.
 */
using System;
using System.Linq;
using Brirotra;
using Drarelix.Viper.Object.Expressions;


namespace Drarelix.Viper.Object;

public class ShapeBroadcast
{
	public int Left { get; private set; } = 1;
	public int Group1 { get; private set; } = 1;
	public int Middle { get; private set; } = 1;
	public int Group2 { get; private set; } = 1;
	public int Right { get; private set; } = 1;

	/// <summary>
	/// Example, axes visited as a 4,3,2 against b 4,1,2: 4 matches and stays in state 0 (Right 4),
	/// 3 against 1 opens state 1 (Group2 3), 2 matches and opens state 2 (Middle 2), giving
	/// &lt;1,1,2,3,4&gt;.
	/// </summary>
	public ShapeBroadcast(Shape a, Shape b)
	{
		int maxCount = Math.Max(a.Count, b.Count);
		int state = 0;
		// Starting true means a broadcast first axis moves straight to state 1, leaving Right at
		// 1.
		bool bEqualsOne = true;
		for (int i = 0; i < maxCount; i++)
		{
			//Shape is traversed from right to left - end to beginning
			if (a[ i ].Size == b[ i ].Size)
			{
				if (!bEqualsOne)
				{
					state++;
					bEqualsOne = true;
				}
				StateSwitch(state, (int)a[ i ]);
			}
			else if ((int)b[ i ] == 1)
			{
				if (bEqualsOne)
				{
					state++;
				}
				bEqualsOne = false;
				StateSwitch(state, (int)a[ i ]);
			}
			else
			{
				throw new ArgumentException($"Unable to broadcast shape {b} into {a}");
			}
		}
	}

	/// <summary>
	/// State 0 feeds Right, 1 Group2, 2 Middle, 3 Group1 and 4 Left; any other state changes
	/// nothing.
	/// </summary>
	public void StateSwitch(int state, int AxisLength)
	{
		switch (state)
		{
			default:
				return;
			case 0:
				Right *= AxisLength;
				return;
			case 1:
				Group2 *= AxisLength;
				return;
			case 2:
				Middle *= AxisLength;
				return;
			case 3:
				Group1 *= AxisLength;
				return;
			case 4:
				Left *= AxisLength;
				return;
		}
	}

	public override string ToString()
	{
		return $"<{Left},{Group1},{Middle},{Group2},{Right}>";
	}
}
