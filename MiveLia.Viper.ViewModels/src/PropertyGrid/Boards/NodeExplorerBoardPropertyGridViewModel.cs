/*
 * Presents one board in a property grid, where the System.ComponentModel attributes give each
 * property its category, label and help text. The board id is turned into a string once. The name,
 * connection description and versions follow observables through one-way bindings that the getters
 * read. The device list follows an observable of id pairs and builds a child view model for each
 * pair through the supplied factory.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace MiveLia.Viper.ViewModels.PropertyGrid.Boards;

public partial class NodeExplorerBoardPropertyGridViewModel : PropertyGridViewModel
{
	private readonly IReactiveOneWayBinding<string> name;
	private readonly IReactiveOneWayBinding<string> connectionDescription;
	private readonly IReactiveOneWayBinding<string> firmwareVersion;
	private readonly IReactiveOneWayBinding<string> protocolVersion;

	/// <summary>
	/// Set once at construction from boardId.Id, so later changes to the board id are not
	/// reflected.
	/// </summary>
	[Category("Board")]
	[DisplayName("Id")]
	[Description("Serial number identifier.")]
	public String BoardId { get; }

	[Category("Board")]
	[Description("User-friendly name of the board.")]
	public String Name => this.name.Value;

	[Category("Board")]
	[DisplayName("Connection Description")]
	[Description("User-friendly name describing the physical board connection.")]
	public String ConnectionDescription => this.connectionDescription.Value;

	[Category("Board")]
	[DisplayName("Firmware Version")]
	[Description("Firmware version of the board.")]
	public String FirmwareVersion => this.firmwareVersion.Value;

	[Category("Board")]
	[DisplayName("Protocol Version")]
	[Description("Protocol version used.")]
	public String ProtocolVersion => this.protocolVersion.Value;

	public NodeExplorerBoardPropertyGridViewModel(
		PropertyGridKey key,
		Action<Message> dispatch,
		BoardId boardId,
		IObservable<String> boardName,
		IObservable<String> connectionDescription,
		IObservable<String> firmwareVersion,
		IObservable<String> protocolVersion,
		IObservable<IImmutableList<(DeviceId deviceId, BoardId boardId)>> deviceIds,
		Func<(DeviceId deviceId, BoardId boardId), BoardDevicePropertyGridViewModel> createBoardDevicePropertyGridViewModel) : base(key)
	{
		this.BoardId = boardId.Id.ToString();
		this.name = CreateOneWayBinding(boardName, nameof(this.Name));
		this.connectionDescription = CreateOneWayBinding(connectionDescription, nameof(this.ConnectionDescription));
		this.firmwareVersion = CreateOneWayBinding(firmwareVersion, nameof(this.FirmwareVersion));
		this.protocolVersion = CreateOneWayBinding(protocolVersion, nameof(this.ProtocolVersion));
		// Existing child view models are matched to incoming pairs by device id alone, and the
		// board id half of each pair is not compared.
		this.Devices = this.BindCollectionPropertyAsViewModels(
			deviceIds,
			createBoardDevicePropertyGridViewModel,
			(vm, id) => vm.DeviceId == id.deviceId,
			nameof(this.Devices));
	}
}
