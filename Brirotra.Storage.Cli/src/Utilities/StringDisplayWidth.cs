namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Utility for calculating display width of strings with emoji and Unicode characters
/// </summary>
public static class StringDisplayWidth
{
    /// <summary>
    /// Calculate the display width of a string, accounting for wide characters (emoji, CJK, etc.)
    /// </summary>
    public static int GetDisplayWidth(string str)
    {
        // This counts text elements, which are user-perceived characters, not UTF-16 code units. A
        // null or empty string has width 0.
        if (string.IsNullOrEmpty(str))
            return 0;

        int width = 0;
        // Use StringInfo to iterate over actual grapheme clusters (user-perceived characters)
        // This correctly handles emoji with variation selectors, ZWJ sequences, etc.
        var enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(str);
        while (enumerator.MoveNext())
        {
            string textElement = enumerator.GetTextElement();
            // Only the first code point of each cluster decides the width. A ZWJ emoji sequence
            // therefore counts as one 2-wide element, and a letter with a combining mark counts as
            // 1.
            int codePoint = char.ConvertToUtf32(textElement, 0);
            
            // Check for wide characters
            if (IsWideCharacter(codePoint))
                width += 2;  // Wide character (emoji, CJK, etc.)
            else
                width += 1;  // Normal-width character
        }
        
        return width;
    }
    
    /// <summary>
    /// Determine if a Unicode code point is a wide character
    /// </summary>
    private static bool IsWideCharacter(int codePoint)
    {
        // Emoji ranges (most common wide characters)
        // Main emoji blocks
        if (codePoint >= 0x1F300 && codePoint <= 0x1F9FF) return true;  // Misc Symbols and Pictographs through Supplemental Symbols and Pictographs
        // Ranges may overlap with earlier checks. The first match returns, so overlapping ranges
        // change nothing.
        if (codePoint >= 0x1F600 && codePoint <= 0x1F64F) return true;  // Emoticons
        if (codePoint >= 0x1F680 && codePoint <= 0x1F6FF) return true;  // Transport and Map Symbols
        if (codePoint >= 0x2600 && codePoint <= 0x27BF) return true;    // Misc symbols and Dingbats
        if (codePoint >= 0x1F900 && codePoint <= 0x1F9FF) return true;  // Supplemental Symbols and Pictographs
        if (codePoint >= 0x1FA00 && codePoint <= 0x1FA6F) return true;  // Chess Symbols
        if (codePoint >= 0x1FA70 && codePoint <= 0x1FAFF) return true;  // Symbols and Pictographs Extended-A
        if (codePoint >= 0x2700 && codePoint <= 0x27BF) return true;    // Dingbats
        
        // CJK (Chinese, Japanese, Korean) characters are double-width
        if (codePoint >= 0x1100 && codePoint <= 0x115F) return true;  // Hangul Jamo
        if (codePoint >= 0x2E80 && codePoint <= 0x2EFF) return true;  // CJK Radicals Supplement
        if (codePoint >= 0x3000 && codePoint <= 0x303F) return true;  // CJK Symbols and Punctuation
        if (codePoint >= 0x3040 && codePoint <= 0x309F) return true;  // Hiragana
        if (codePoint >= 0x30A0 && codePoint <= 0x30FF) return true;  // Katakana
        if (codePoint >= 0x3100 && codePoint <= 0x312F) return true;  // Bopomofo
        if (codePoint >= 0x3130 && codePoint <= 0x318F) return true;  // Hangul Compatibility Jamo
        if (codePoint >= 0x3200 && codePoint <= 0x32FF) return true;  // Enclosed CJK Letters and Months
        if (codePoint >= 0x3300 && codePoint <= 0x33FF) return true;  // CJK Compatibility
        if (codePoint >= 0x3400 && codePoint <= 0x4DBF) return true;  // CJK Extension A
        if (codePoint >= 0x4E00 && codePoint <= 0x9FFF) return true;  // CJK Unified Ideographs
        if (codePoint >= 0xA960 && codePoint <= 0xA97F) return true;  // Hangul Jamo Extended-A
        if (codePoint >= 0xAC00 && codePoint <= 0xD7AF) return true;  // Hangul Syllables
        if (codePoint >= 0xD7B0 && codePoint <= 0xD7FF) return true;  // Hangul Jamo Extended-B
        if (codePoint >= 0xF900 && codePoint <= 0xFAFF) return true;  // CJK Compatibility Ideographs
        if (codePoint >= 0xFE30 && codePoint <= 0xFE4F) return true;  // CJK Compatibility Forms
        if (codePoint >= 0xFF00 && codePoint <= 0xFFEF) return true;  // Fullwidth forms
        // Planes 2 and 3 are counted as wide in full, including code points that are not assigned.
        if (codePoint >= 0x20000 && codePoint <= 0x2FFFF) return true; // Supplementary Ideographic Plane
        if (codePoint >= 0x30000 && codePoint <= 0x3FFFF) return true; // Tertiary Ideographic Plane
        
        return false;
    }
    
    /// <summary>
    /// Pad a string to a specific display width (accounts for multi-width characters like emojis)
    /// </summary>
    public static string PadRightToDisplayWidth(string str, int totalWidth)
    {
        // An empty or null input becomes pure padding. A negative totalWidth makes the string
        // constructor throw.
        if (string.IsNullOrEmpty(str))
            return new string(' ', totalWidth);
        
        int displayWidth = GetDisplayWidth(str);
        
        
        // Over-wide text is returned untruncated, so a column can overflow its width.
        if (displayWidth >= totalWidth)
            return str;
        
        // Calculate padding: total width - display width
        int paddingNeeded = totalWidth - displayWidth;
        
        // Pad as normal characters
        return str + new string(' ', paddingNeeded);
    }
    
}
