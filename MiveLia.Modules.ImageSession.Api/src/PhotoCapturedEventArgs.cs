/*
 * Event payload that pairs captured image bytes with an ImageFileType, with both set after
 * parameterless construction.
 */
using System;

namespace MiveLia.Modules.ImageSession.Api
{
    public class PhotoCapturedEventArgs : EventArgs
    {
        public byte[] ImageData { get; set; }
        public ImageFileType ImageFileType { get; set; }
        
        public PhotoCapturedEventArgs()
        {
        }        
    }
}
