/*
 * Holds the address, port and id of a board reached over the network. It converts to and from the
 * "address:port" text form and from a WifiBoardConfig.
 */
using System;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Prism.Mvvm;

namespace MiveLia.Viper.ViewModels.Settings;

public class WifiBoardConfigViewModel : BindableBase
{
    private Guid _id = Guid.NewGuid();
    public Guid Id
    {
        get => _id;
        set => SetProperty(ref _id, value);
    }


    private string _address = "127.0.0.1";
    public string Address
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }


    private int _port = 14325;
    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    public override string ToString() => $"{Address}:{Port}";

    public static WifiBoardConfigViewModel FromString(string config)
    {
        if (string.IsNullOrEmpty(config))
        {
            return new();
        }

        try
        {
            var split = config.Split(':');
            if (split.Length == 2 && int.TryParse(split[1], out var port))
            {
                return new()
                {
                    Address = split[0],
                    Port = port
                };
            }
        }
        catch (Exception)
        {
            // Ignore.
        }

        return new();
    }

    /// <summary>
    /// Unlike FromString, this keeps the stored Id.
    /// </summary>
    public static WifiBoardConfigViewModel FromConfig(WifiBoardConfig config) => new()
    {
        Id = config.Id,
        Address = config.Address,
        Port = config.Port
    };

    public WifiBoardConfigViewModel()
    {
    }
}
