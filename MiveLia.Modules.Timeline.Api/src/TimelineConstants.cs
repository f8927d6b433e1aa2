/*
 * Holds one shared Guid, parsed once when the class is first used.
 */
using System;

namespace MiveLia.Modules.Timeline.Api
{
    public static class TimelineConstants
    {
        public static Guid ImsessionEditorId = Guid.Parse("{127E3465-245D-448D-868B-053A8FAAD583}");
    }
}
