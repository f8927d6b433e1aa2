/*
 * Holds the results of a model performance and validation run and renders them as a Markdown
 * report with memory, latency and validation sections. Memory and cycle numbers use the n0 format,
 * so digits are grouped by the current culture.
 */
using Drarelix.Viper.Infrastructure.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Statements;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Drarelix.Viper.Services.MlCoretools
{
	public class MlCoretoolsReport
	{
		private class BasicMetrics
		{
			public string DataType = string.Empty;
			public long ModelMemory;
			public long ScratchMemory;
		}

		/// <summary>
		/// One column of the validation table. ErrorCount is shown against the sample count that
		/// all columns share.
		/// </summary>
		private class ValidationResult
		{
			public long ErrorCount;
			public double Accuracy;
			public string PredictionFile = string.Empty;
			public string Header = string.Empty;
		}

		private string _sourceModel;
		private string _dateTime;
		private List<BasicMetrics> _basicMetrics;
		private List<KeyValuePair<string, long>> _cyclesPerOp;
		private long _totalCpuCycles;
		private long _totalNpuCycles;
		private string _validationDataSource;
		private List<ValidationResult> _validationResults;
		private long _validationSampleCount;

		public string FormatMarkDown()
		{
			StringBuilder b = new StringBuilder();

			string newLine = Environment.NewLine;
			b.Append("# Model performance and validation report" + newLine);
			// The two trailing spaces force a Markdown line break, so the date appears on its own
			// line.
			b.Append($"**Source model:** {_sourceModel}  " + newLine);
			b.Append($"**Generated:** {_dateTime}" + newLine + newLine);

			// Model memory
			b.Append("### Memory usage" + newLine);
			b.Append("| Model | Model memory (Bytes) | Scratch memory (Bytes) |" + newLine);
			b.Append("| :--- | :--- | :--- |" + newLine);
			foreach (var mm in _basicMetrics)
			{
				b.Append($"| {mm.DataType} | {mm.ModelMemory:n0} | {mm.ScratchMemory:n0} |" + newLine);
			}
			b.Append(newLine);

			// Latency
			b.Append("### Latency" + newLine);
			// With per-layer cycles, the table's total row shows only the CPU total. Without them,
			// the totals are printed as text, and the NPU line appears only when that total is
			// above zero.
			if (_cyclesPerOp.Count > 0)
			{
				b.Append("| Layer | Cycles |" + newLine);
				b.Append("| :--- | :--- |" + newLine);
				foreach (var kv in _cyclesPerOp)
				{
					b.Append($"| {kv.Key} | {kv.Value:n0} |" + newLine);
				}
				b.Append($"| **TOTAL** | **{_totalCpuCycles:n0}** |" + newLine + newLine);
			}
			else
			{
				b.Append($"**Total CPU cycles:** {_totalCpuCycles:n0}" + newLine + newLine);
				if (_totalNpuCycles > 0)
				{
					b.Append($"**Total NPU cycles:** {_totalNpuCycles:n0}" + newLine + newLine);
				}
			}

			// Validation
			b.Append("### Validation" + newLine);
			b.Append($"**Validation data source:** {_validationDataSource}" + newLine);
			if (_validationResults.Count > 0)
			{
				b.Append(newLine);
				b.Append("| Metric |" + string.Concat(_validationResults.Select(x => " " + x.Header + " |")) + newLine);
				b.Append("| :--- |" + string.Concat(_validationResults.Select(x => " :--- |")) + newLine);
				b.Append("| Classification difference from reference model |" + string.Concat(_validationResults.Select(x => $" {x.ErrorCount} / {_validationSampleCount:n0} |")) + newLine);
				// Accuracy is printed with one decimal, e.g. 97.46 gives 97.5%.
				b.Append("| Relative accuracy |" + string.Concat(_validationResults.Select(x => $" {x.Accuracy:n1}% |")) + newLine + newLine);
			}
			return b.ToString();
		}

		/// <summary>
		/// Reads a file of space-separated scores, one sample per line, and returns the index of
		/// the largest value on each non-blank line. Blank lines yield no entry.
		/// </summary>
		private static int[] GetArgmaxVector(string path)
		{
			List<int> arg = new List<int>();
			using (var reader = new StreamReader(path))
			{
				while (!reader.EndOfStream)
				{
					string? line = reader.ReadLine();
					if (line != null)
					{
						line = line.Trim(); // remove line ending \r from files from Windows
						if (line != "")
						{
							string[] tokens = line.Split(' ');
							int index = 0;
							double max = 0;
							int argmax = 0;
							foreach (var x in tokens)
							{
								// Empty tokens from repeated spaces are skipped without advancing
								// the index, so positions count real values only.
								if (x != "")
								{
									var d = double.Parse(x);
									// Only a strictly greater value moves the best index, so ties
									// keep the earlier position. Since max starts at 0, a line
									// with no positive value gives index 0.
									if (d > max)
									{
										max = d;
										argmax = index;
									}
									index++;
								}
							}
							arg.Add(argmax);
						}
					}
				}
			}
			return arg.ToArray();
		}
	}
}
