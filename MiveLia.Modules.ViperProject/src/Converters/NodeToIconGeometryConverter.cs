/*
 * Chooses an icon geometry for a graph node view model in a one-way binding. Unit nodes are
 * matched first by their exact UnitId string. Unmatched unit nodes fall back to their UnitType:
 * Compound gives Graph and Function gives Binary. Other node view models are matched by runtime
 * type. Anything unmatched returns DependencyProperty.UnsetValue, so the binding uses its
 * fallback. The geometries are plain settable properties.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using MiveLia.Viper.ViewModels.Graph.Nodes;

namespace MiveLia.Modules.ViperProject.Converters;

public class NodeToIconGeometryConverter : IValueConverter
{
	/// <summary>
	/// Each property holds one icon. One left unset is returned as null, because the ! operator in
	/// Convert only silences the nullable warning.
	/// </summary>
	public Geometry? Microphone { get; set; }
	public Geometry? Microchip { get; set; }
	public Geometry? Assert { get; set; }
	public Geometry? BuiltIn { get; set; }
	public Geometry? Function { get; set; }
	public Geometry? Graph { get; set; }
	public Geometry? Binary { get; set; }
	public Geometry? Kernel { get; set; }
	public Geometry? Input { get; set; }
	public Geometry? Output { get; set; }
	public Geometry? Wave { get; set; }
	public Geometry? Label { get; set; }
	public Geometry? Value { get; set; }

	public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		// Switch arms are tried top to bottom. A value matching several type patterns gets the
		// icon of the first one. For example, a unit node whose UnitId.Id is
		// "Drarelix.Units.Io.SerialCapture" gets Microchip whatever its UnitType.
		return value switch
		{
			UnitNodeViewModel unitNode => unitNode.UnitId.Id switch
			{
				"MiveLia.Modules.DataTrack" => Wave!,
				"MiveLia.Modules.LabelTrack" => Label!,
				"Drarelix.Units.Io.Microphone" => Microphone!,
				"Drarelix.Units.Io.BrirotraSerialCapture" => Microchip!,
				"Drarelix.Units.Io.SerialCapture" => Microchip!,
				_ => unitNode.UnitType switch
				{
					Drarelix.Viper.Model.UnitType.Compound => Graph!,
					Drarelix.Viper.Model.UnitType.Function => Binary!,
					_ => DependencyProperty.UnsetValue
				}
			},

			AssertNodeViewModel => Assert!,

			ExpressionNodeViewModel => Function!,

			DotNetNodeViewModel => BuiltIn!,

			KernelNodeViewModel => Kernel!,
			
			ParameterInputNodeViewModel => Input!,

			ParameterOutputNodeViewModel => Output!,

			ConstantNodeViewModel => Value!,
			
			DeviceNodeViewModel => Microchip!,

			_ => DependencyProperty.UnsetValue
		};
	}

	/// <summary>
	/// Only one-way conversion is supported; converting back throws.
	/// </summary>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
