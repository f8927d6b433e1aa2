namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Common
{
    using System;
    using MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Parsing;

    /// <summary>
    /// This class represents a text insertion of a string and a position in another string.
    /// </summary>
    public class TextInsertion
    {
        /// <summary>
        /// Gets or sets the index for the insertion.
        /// </summary>
        public virtual int  Index { get; set; }

        /// <summary>
        /// Gets or sets the text to insert.
        /// </summary>
        public virtual string  Text { get; set; }

        /// <summary>
        /// Gets or sets the scope for the text to be inserted.
        /// </summary>
        public virtual Scope Scope { get; set; }
    }
}
