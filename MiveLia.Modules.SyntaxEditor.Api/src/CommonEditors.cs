/*
 * Holds fixed Guid identifiers, one per editor kind, so other code can refer to each editor kind
 * by a stable identity.
 */
using System;

namespace MiveLia.Modules.SyntaxEditor.Api;

public static class CommonEditors
{
    /// <summary>
    /// Each value is parsed once during type initialization, so a malformed literal would throw
    /// TypeInitializationException on first use of any field.
    /// </summary>
    public static readonly Guid TextEditorId = Guid.Parse("{87FA7BEC-3A08-4CD5-B443-9EC538DFCD3A}");
    public static readonly Guid CEditorId = Guid.Parse("{1C5C17D9-D0DA-467E-818E-9B37DFBD73FA}");
    public static readonly Guid CppEditorId = Guid.Parse("{B3BF5F75-8422-4C5C-A1D4-3B3ECD21E373}");
    public static readonly Guid PythonEditorId = Guid.Parse("{AA704B56-F3BE-42A3-9297-D5A477CC8ECC}");
    public static readonly Guid CSharpEditorId = Guid.Parse("{61DF89E8-78A5-46CA-B73E-2F7FD3DB3CE5}");
    public static readonly Guid MarkdownEditorId = Guid.Parse("{950BAAC3-9D2C-4A88-A704-C4FE2D23E6EC}");
    public static readonly Guid JsonEditorId = Guid.Parse("{DE4A07A8-0EA7-40E9-B6E7-9326D7FDBB23}");
    public static readonly Guid XmlEditorId = Guid.Parse("{C100527E-DE0C-4EEC-A022-7A09699E51BF}");
}
