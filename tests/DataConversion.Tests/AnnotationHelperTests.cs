/*
 * Checks that the Pascal VOC, COCO and YOLO annotation readers turn the same pixel box into one
 * normalized object. It also checks how they handle a null path, a missing file and an unparsable
 * line. Each test instance writes its annotation files into its own temporary directory, which
 * Dispose deletes with everything in it.
 */
using MiveLia.Modules.DataConversion.Helpers;
using MiveLia.Modules.DataConversion.Services;

namespace DataConversion.Tests;

public class AnnotationHelperTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("dataconversion").FullName;
    private readonly ImageInfo _image;

    /// <summary>
    /// The image is 200 wide and 100 high, so every pixel box is divided by these sizes; its file
    /// lies in the temporary directory.
    /// </summary>
    public AnnotationHelperTests() => _image = new ImageInfo(200, 100, 3, Path.Combine(_dir, "cat.jpg"));

    public void Dispose() => Directory.Delete(_dir, true);

    private string Write(string name, string text)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void Pascal_coco_and_yolo_give_the_same_box()
    {
        // One box, x 20..80 and y 10..50 pixels of a 200 x 100 image, in the three formats.
        var pascal = new PascalAnnotationHelper().GetImageAnnotation(Write("cat.xml",
            "<annotation><object><name>cat</name><bndbox><xmin>20</xmin><ymin>10</ymin><xmax>80</xmax><ymax>50</ymax></bndbox></object></annotation>"), _image);
        // COCO gives bbox as x, y, width, height, so 20,10,60,40 is the same box. Image 8 has no
        // counterpart in the list passed in, so only one result comes back for Single.
        var coco = new CocoAnnotationHelper().GetImageSetAnnotations(Write("instances.json",
            "{'images':[{'id':7,'file_name':'cat.jpg','width':200,'height':100},{'id':8,'file_name':'other.jpg','width':10,'height':10}]," +
            "'annotations':[{'image_id':7,'category_id':1,'bbox':[20,10,60,40]}],'categories':[{'id':1,'name':'cat'}]}"), [_image]).Single();
        var yolo = new YoloAnnotationHelper().GetImageAnnotation(Write("cat.txt", "cat 0.25 0.3 0.3 0.4\n"), _image);

        // Normalized center x, center y, width, height: (20 + 80) / 2 / 200 = 0.25, (10 + 50) / 2
        // / 100 = 0.3, 60 / 200 = 0.3, 40 / 100 = 0.4, the numbers of the YOLO line.
        var expected = new ImageAnnotationObject(new BoundingBox(0.25, 0.3, 0.3, 0.4), "cat");
        Assert.Equal(expected, Assert.Single(pascal.ImageAnnotationObjects));
        Assert.Equal(expected, Assert.Single(yolo.ImageAnnotationObjects));
        Assert.Equal(expected, Assert.Single(coco.ImageAnnotationObjects));
        Assert.Equal("cat.jpg", coco.Path);
    }

    [Fact]
    public void Missing_and_broken_files()
    {
        // A null annotation path yields null, and a missing file throws. A non-numeric coordinate
        // throws a plain Exception whose message names the file.
        Assert.Null(new PascalAnnotationHelper().GetImageAnnotation(null, _image));
        Assert.Throws<FileNotFoundException>(() => new PascalAnnotationHelper().GetImageAnnotation(Path.Combine(_dir, "none.xml"), _image));
        var e = Assert.Throws<Exception>(() => new YoloAnnotationHelper().GetImageAnnotation(Write("bad.txt", "cat x 0.3 0.3 0.4\n"), _image));
        Assert.Contains("bad.txt", e.Message);
    }
}
