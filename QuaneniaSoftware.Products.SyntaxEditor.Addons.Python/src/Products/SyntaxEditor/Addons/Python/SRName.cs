namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python
{
    /// <summary>
    /// Identifies a string resource.
    /// </summary>
    public enum SRName
    {
        /// <summary>
        /// Specifies the 'Classes' option.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterButtonClassesToolTip,

        /// <summary>
        /// Specifies the 'Functions' option.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterButtonFunctionsToolTip,

        /// <summary>
        /// Specifies the 'Keywords' option.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterButtonKeywordsToolTip,

        /// <summary>
        /// Specifies the 'Modules' option.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterButtonModulesToolTip,

        /// <summary>
        /// Specifies the 'Packages' option.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterButtonPackagesToolTip,

        /// <summary>
        /// Specifies the 'Variables' option.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterButtonVariablesToolTip,

        /// <summary>
        /// Specifies the 'All' tab text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterTabAllText,

        /// <summary>
        /// Specifies the 'Public' tab text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptCompletionFilterTabPublicText,

        /// <summary>
        /// Specifies the 'Constant:' prefix text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptPopupContentConstantPrefix,

        /// <summary>
        /// Specifies the 'Parameter:' prefix text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptPopupContentParameterPrefix,

        /// <summary>
        /// Specifies the 'Variable:' prefix text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
        IntelliPromptPopupContentVariablePrefix,
    }
}
