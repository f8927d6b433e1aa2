/*
 * Base for tool panels: it stores the tool id and provides a close command that dispatches
 * CloseTool with that id.
 */
using System;
using System.Reactive;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Tools;

public abstract class ToolViewModel : ReactiveViewModel
{
    protected ToolViewModel(ToolId id, Action<Message> dispatch)
    {
        Id = id;
        CloseCommand = BindCommand(() => dispatch(new Message.CloseTool(id)));
    }

    public ToolId Id { get; }

    public System.Windows.Input.ICommand CloseCommand { get; }
}
