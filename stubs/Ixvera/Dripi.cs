// Stands in for the controller's DRIPI interface (Ixvera.IFace.Dripi) and its server. The data
// classes start with their nested parts and lists created and their Has flags false.
using System;
using System.Collections.Generic;
namespace Ixvera.IFace.Dripi
{
    // Inside the namespace, so that these win over the wire enums of the same names.
    using Ixvera.IFace.Printqualitysettings;
    using Ixvera.IFace.Renderobjects;

    public enum MarkerType { MT_NONE, MT_NORMAL, MT_LOSSY, MT_TEXT }
    public enum TransferType { TRANSFER_NORMAL, TRANSFER_DSC_FAST }
    public enum CacheMode { NONE, GLOBAL, SESSION }
    public enum OutputFormat { ONE_BIT, FLAT_TIFF, TAG_TIFF, JFIF }
    public enum TrapJoinStyle { TJS_MITERED, TJS_ROUNDED, TJS_BEVELED }
    public enum TrapEndStyle { TES_NORMAL, TES_CLIPPED }
    public enum TrapPlacement { TP_NONE, TP_REGION_EDGE, TP_REGION_CLIP, TP_IMAGE_CLIP }
    public enum StrokeAdjust { SA_OFF, SA_ON, SA_QUADPS }
    public enum BlackOverPrintValues { BOV_INHERIT, BOV_OFF, BOV_ON }
    public enum PlotType { BEGIN, PLOT, END }

    public interface IBitmapSurfaceProvider : IDisposable
    {
        void Initialize(GlobalParams global);
        void CreateJob(int jobId, JobParams job);
        void CreateBitmapSurface(int surfaceId, FrameParams frame, List<PlacedObject> objects);
        void CloseJob();
        void ReleaseBitmap(int surfaceId, int bitmapId, string ripUnitId);
        void AbortJob(int jobId);
    }

    public static class DripiConnector
    {
        private static readonly StandInServer<IBitmapSurfaceProvider> Server = new StandInServer<IBitmapSurfaceProvider>();

        public static StandInServer<IBitmapSurfaceProvider> Connect() => Server;
    }

    public class PairXY
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Box
    {
        public PairXY Min { get; set; } = new PairXY();
        public PairXY Max { get; set; } = new PairXY();
    }

    public class Limits
    {
        public long MaxMem { get; set; }
        public long MaxDisk { get; set; }
    }

    public class TraceParams
    {
        public int BandLevel { get; set; }
        public int DocLevel { get; set; }
        public int PageLevel { get; set; }
        public int ColorLevel { get; set; }
        public int XobjectLevel { get; set; }
        public int JobLevel { get; set; }
        public int FrameLevel { get; set; }
        public int MarkLevel { get; set; }
        public int TransferLevel { get; set; }
        public int AdobeLevel { get; set; }
        public Box MarkBox { get; set; } = new Box();
    }

    public class GlobalBandParams
    {
        public MarkerType MarkerType { get; set; }
        public int Height { get; set; }
        public int MaxWidth { get; set; }
        public int NumColors { get; set; }
        public bool Tagged { get; set; }
        public int NumBands { get; set; }
        public bool Lossy { get; set; }
        public TransferType TransferType { get; set; }
    }

    public class GlobalParams
    {
        public TraceParams TraceParams { get; set; } = new TraceParams();
        public string RootDir { get; set; }
        public string TmpDir { get; set; }
        public List<string> FontPath { get; set; } = new List<string>();
        public bool Xcmm { get; set; }
        public bool EnableGpu { get; set; }
        public bool UseSystemFonts { get; set; }
        public Limits DlLimits { get; set; } = new Limits();
        public Limits CacheLimits { get; set; } = new Limits();
        public GlobalBandParams BandParams { get; set; } = new GlobalBandParams();
    }

    public class TagParams
    {
        public int TagByteBackground { get; set; }
        public int TagByteFill { get; set; }
        public int TagByteImage { get; set; }
        public int TagByteStroke { get; set; }
        public int TagByteText { get; set; }
    }

    public class JobParams
    {
        public CacheMode CacheMode { get; set; }
        public bool EmulateFonts { get; set; }
        public MarkerType MarkerType { get; set; }
        public TagParams TagParams { get; set; } = new TagParams();
        public bool TagText { get; set; }
        public int Timeout { get; set; }
        public bool MultipleOutputProfiles { get; set; }
        public OutputFormat OutputFormat { get; set; }
    }

    public class FrameColorParams
    {
        public bool HasInkCurvesPath { get; set; }
        public string InkCurvesPath { get; set; }
        public int MaxGraphicsCoverage { get; set; }
        public int MaxImageCoverage { get; set; }
        public int MaxTextCoverage { get; set; }
        public string PrimePath { get; set; }
        public bool HasPrimePathBw { get; set; }
        public string PrimePathBw { get; set; }
        public bool HasProofPath { get; set; }
        public string ProofPath { get; set; }
        public bool HasProofRi { get; set; }
        public RenderingIntent ProofRi { get; set; }
        public bool HasOutputIntentPath { get; set; }
        public string OutputIntentPath { get; set; }
        public bool UsePdfTransferCurve { get; set; }
        public BlackpointCompensation BpcType { get; set; }
        public bool BlackPreservation { get; set; }
        public bool CMYKSaturationIntentICCCompliant { get; set; }
    }

    public class FattenParams
    {
        public double FillFattenX { get; set; }
        public double FillFattenY { get; set; }
        public double LineFattenX { get; set; }
        public double LineFattenY { get; set; }
        public bool RoundLinewidth { get; set; }
        public double TextFattenX { get; set; }
        public double TextFattenY { get; set; }
    }

    public class RenderParams
    {
        public bool ConvertTextToOutlines { get; set; }
        public FattenParams FattenParams { get; set; } = new FattenParams();
        public bool RenderLargeTextAsGraphics { get; set; }
        public bool RenderThickLinesAsGraphics { get; set; }
        public bool GlobalRasterization { get; set; }
        public bool ImageSmoothing { get; set; }
        public ImageMoireReduction ImageMoireReduction { get; set; }
        public bool LowResFlatten { get; set; }
        public bool RasterizeRegionsHavingMultipleText { get; set; }
        public PairXY Resolution { get; set; } = new PairXY();
        public PairXY ShadeResolution { get; set; } = new PairXY();
        public PairXY Size { get; set; } = new PairXY();
    }

    public class CompressParams
    {
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public bool Lossy { get; set; }
        public bool HasHalftonePath { get; set; }
        public string HalftonePath { get; set; }
        public bool HasTransfercurvePath { get; set; }
        public string TransfercurvePath { get; set; }
    }

    public class FrameParams
    {
        public FrameColorParams ColorParams { get; set; } = new FrameColorParams();
        public RenderParams RenderParams { get; set; } = new RenderParams();
        public CompressParams CompressParams { get; set; } = new CompressParams();
    }

    public class TrappingParams
    {
        public double TrapWidth { get; set; }
        public double BlackWidth { get; set; }
        public double SmallTextTrapWidthScaling { get; set; }
        public TrapJoinStyle TrapJoinStyle { get; set; }
        public TrapEndStyle TrapEndStyle { get; set; }
        public double StepLimit { get; set; }
        public double SlidingTrapLimit { get; set; }
        public double TrapColorScaling { get; set; }
        public double SmallTextLimit { get; set; }
        public double ThinStrokeLimit { get; set; }
        public TrapPlacement ImageTrapPlacement { get; set; }
        public bool ImageToObjectTrapping { get; set; }
        public bool ImageToImageTrapping { get; set; }
        public bool ImageMaskTrapping { get; set; }
    }

    public class TrapRegionParams
    {
        public bool TrappingEnabled { get; set; }
        public Box Trapzone { get; set; } = new Box();
        public TrappingParams TrappingParams { get; set; } = new TrappingParams();
    }

    public class PageRenderParams
    {
        public TrapRegionParams TrapregionParams { get; set; } = new TrapRegionParams();
        public StrokeAdjust StrokeAdjust { get; set; }
        public double MinLinewidth { get; set; }
    }

    public class Cmyk
    {
        public double C { get; set; }
        public double M { get; set; }
        public double Y { get; set; }
        public double K { get; set; }
    }

    public class Rgb
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
    }

    public class ColorMapEntry
    {
        public bool HasCmykColor { get; set; }
        public Cmyk CmykColor { get; set; } = new Cmyk();
        public string Name { get; set; }
        public bool HasRgbColor { get; set; }
        public Rgb RgbColor { get; set; } = new Rgb();
        public double Tolerance { get; set; }
    }

    public class InputColorParams
    {
        public List<ColorMapEntry> ColorMap { get; set; } = new List<ColorMapEntry>();
        public RenderingIntent Intent { get; set; }
        public OverruleEmbeddedProfileIntent Overrule { get; set; }
        public string ProfilePath { get; set; }
    }

    public class OverprintParams
    {
        public bool BlackLineartOverprint { get; set; }
        public BlackOverPrintValues BlackTextOverprint { get; set; }
        public bool OverprintSimulation { get; set; }
        public bool WhiteTextKnockout { get; set; }
    }

    public class SpotMapEntry
    {
        public string Name { get; set; }
        public string Spot { get; set; }
    }

    public class SpotTableEntry
    {
        public string Spot { get; set; }
        public List<int> Tint { get; set; } = new List<int>();
    }

    public class PageColorParams
    {
        public InputColorParams Cmyk { get; set; } = new InputColorParams();
        public bool IgnoreBlendSpace { get; set; }
        public OverprintParams Overprint { get; set; } = new OverprintParams();
        public InputColorParams Rgb { get; set; } = new InputColorParams();
        public List<SpotMapEntry> SpotMap { get; set; } = new List<SpotMapEntry>();
        public List<SpotTableEntry> SpotTable { get; set; } = new List<SpotTableEntry>();
        public bool HasOutputIntentPath { get; set; }
        public string OutputIntentPath { get; set; }
    }

    public class PdfPageParams
    {
        public int DocumentId { get; set; }
        public int PageNumber { get; set; }
        public string PdfPath { get; set; }
        public Box Clip { get; set; } = new Box();
        public PageRenderParams RenderParams { get; set; } = new PageRenderParams();
        public PageColorParams ColorParams { get; set; } = new PageColorParams();
    }

    public class InfoBarParams
    {
        public PairXY Size { get; set; } = new PairXY();
        public List<string> Fields { get; set; } = new List<string>();
    }

    public class Rectangle
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
    }

    public class TextParams
    {
        public string Text { get; set; }
        public Rectangle TextBox { get; set; } = new Rectangle();
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public string Font { get; set; }
        public double FontSize { get; set; }
    }

    public class PlotCommand
    {
        public PlotType Type { get; set; }
        public bool HasX { get; set; }
        public double X { get; set; }
        public bool HasY { get; set; }
        public double Y { get; set; }
    }

    public class PathParams
    {
        public Box ClipBox { get; set; } = new Box();
        public List<PlotCommand> Path { get; set; } = new List<PlotCommand>();
        public bool HasStrokeColor { get; set; }
        public double StrokeWidth { get; set; }
        public Cmyk StrokeColor { get; set; } = new Cmyk();
        public bool HasFillColor { get; set; }
        public Cmyk FillColor { get; set; } = new Cmyk();
    }

    public class Transformation
    {
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double Tx { get; set; }
        public double Ty { get; set; }
    }

    public class PlacedObject
    {
        public bool HasPdfPage { get; set; }
        public PdfPageParams PdfPage { get; set; } = new PdfPageParams();
        public bool HasInfoBar { get; set; }
        public InfoBarParams InfoBar { get; set; } = new InfoBarParams();
        public bool HasText { get; set; }
        public TextParams Text { get; set; } = new TextParams();
        public bool HasPath { get; set; }
        public PathParams Path { get; set; } = new PathParams();
        public Transformation Ctm { get; set; } = new Transformation();
    }
}
