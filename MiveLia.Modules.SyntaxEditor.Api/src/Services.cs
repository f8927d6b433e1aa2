/*
 * Resolves the editor service from the Prism container on each access.
 */
using Prism.Ioc;

namespace MiveLia.Modules.SyntaxEditor.Api;

public static class Services
{
    public static ISyntaxEditorService SyntaxEditorService => ContainerLocator.Container.Resolve<ISyntaxEditorService>();
}
