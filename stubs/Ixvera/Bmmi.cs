// Stands in for the controller's bitmap data types (Ixvera.IFace.Bmmi).
namespace Ixvera.IFace.Bmmi
{
    public enum BitmapType
    {
        Canvas = 0,
        Stream = 1
    }

    /// <summary>Same numbers as the wire openMode.</summary>
    public enum OpenMode
    {
        Read = 0,
        Write = 1
    }

    public class BitmapInfo
    {
        public BitmapType Type { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public int ResolutionX { get; set; }
        public int ResolutionY { get; set; }
        public string ExternalId { get; set; }
        public bool Sensitive { get; set; }
        public int BitmapId { get; set; }
        public string RipUnitId { get; set; }
        public long Size { get; set; }
        public long SizeCompressed { get; set; }
    }

    public class FileInfo
    {
        public string FileName { get; set; }
        public long BitmapOffset { get; set; }
        public long BitmapSize { get; set; }
    }
}
