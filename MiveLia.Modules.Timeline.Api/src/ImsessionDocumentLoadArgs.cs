using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// Immutable options for loading an imsession document. Every argument is optional, so a bare
    /// construction gives a zero start time and null labels and project directory.
    /// </summary>
    public class ImsessionDocumentLoadArgs
    {
        /// <summary>
        /// The starttime to use. A negative value means leave unchanged.
        /// </summary>
        public TimeSpan StartTime { get; }
        public List<string> PredefinedLabels {get;}

        /// <summary>
        /// When non-null, this value is used to determine the project directory. Otherwise it is derived from the
        /// filepath of the imsession document. With virtual timelines as the one in an360 editor module, the imsession
        /// document can be saved in a .cache directory the project directory is not the parent directory of the .cache
        /// directory.
        /// </summary>
        public string ProjectDirectory { get; }

        public ImsessionDocumentLoadArgs(TimeSpan startTime = default, List<string> predefinedLabels=null, string projectDirectory = null)
        {
            StartTime = startTime;
            PredefinedLabels = predefinedLabels;
            ProjectDirectory = projectDirectory;
        }
    }
}
