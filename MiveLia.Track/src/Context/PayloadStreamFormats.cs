/*
 * Holds the string keys stored as a track's payload stream format, each pairing a content kind
 * (label, data, video, audio, image) with a file encoding.
 */
namespace MiveLia.Track.Context;

public static class PayloadStreamFormats
{
    public const string LabelCsv = "labelcsv";
    public const string LabelXml = "labelxml";
    public const string DataCsv = "datacsv";
    public const string DataNpy = "datanpy";
    public const string VideoMp4 = "videomp4";
    public const string AudioWav = "audiowav";
    public const string ImageJpg = "imagejpg";
    public const string ImagePng = "imagepng";
}
