/*
 * Declares a contract that converts an image dataset from a source root directory into a target
 * root directory for a chosen annotation format. It reports progress as strings through a
 * callback, and the class map is optional, defaulting to null.
 */
using System;
using System.Collections.Generic;

namespace MiveLia.Modules.DataConversion.Api
{
    public interface IImageDataConversionService
    {
        void ConvertImageDataset(
            string sourceRootDirectoryPath,
            string targetRootDirectoryPath,
            ImageAnnotationFormat annotationFormat,
            Action<string> onProgress,
            IReadOnlyDictionary<string, string>? classMap = null);
    }
}
