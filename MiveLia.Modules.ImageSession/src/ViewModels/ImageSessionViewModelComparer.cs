/*
 * Orders session view models by session file name without extension, ignoring case under the
 * invariant culture, so session-b sorts after Session-A.
 */
using System.Collections;
using System.Collections.Generic;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    internal class ImageSessionViewModelComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is not ImageSessionViewModel tracksAnnotationViewModelX ||
                y is not ImageSessionViewModel tracksAnnotationViewModelY)
            {
                // If either side is not a session view model, the pair counts as equal.
                return 0;
            }

            return string.Compare(tracksAnnotationViewModelX.SessionFilePath.NameWithoutExtension,
                tracksAnnotationViewModelY.SessionFilePath.NameWithoutExtension,
                System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
