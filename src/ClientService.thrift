// Wire types and the calls the RR server makes on a RIP unit. No namespace: the C# code names
// these types from the global namespace.

// Thrift reserves BEGIN and END, so PlotType is declared here with other names and the same
// numbers; the build leaves the generated PlotType.cs out and src/PlotType.cs declares the enum.
enum PlotType { PT_BEGIN = 0, PLOT = 1, PT_END = 2 }

enum MarkerType { MT_NONE = 0, MT_NORMAL = 1, MT_LOSSY = 2, MT_TEXT = 3 }
enum TransferType { TRANSFER_NORMAL = 0, TRANSFER_DSC_FAST = 1 }
enum CacheMode { NONE = 0, GLOBAL = 1, ixvera_SESSION = 2 }
enum OutputFormat { ONE_BIT = 0, FLAT_TIFF = 1, TAG_TIFF = 2, JFIF = 3 }
enum RenderingIntent { ICC_ABSOLUTE = 0, ICC_PERCEPTUAL = 1, ICC_RELATIVE = 2, ICC_SATURATION = 3 }
enum BPCType { None = 0, Source = 1, Destination = 2, BPC_CSA_207E = 3, BPC_ISO_15311 = 4, BPC_DISABLED = 5 }
enum ImageMoireReduction { IMR_AUTOMATIC = 0, IMR_NONE = 1, IMR_FULL = 2, IMR_UPSAMPLE_ONLY = 3 }
enum TrapJoinStyle { TJS_MITERED = 0, TJS_ROUNDED = 1, TJS_BEVELED = 2 }
enum TrapEndStyle { TES_NORMAL = 0, TES_CLIPPED = 1 }
enum TrapPlacement { TP_NONE = 0, TP_REGION_EDGE = 1, TP_REGION_CLIP = 2, TP_IMAGE_CLIP = 3 }
enum StrokeAdjust { SA_OFF = 0, SA_ON = 1, SA_QUADPS = 2 }
enum OverruleEmbeddedProfileIntent { OPI_NO = 0, OPI_YES = 1, OPI_FROM_PDF = 2 }
enum BlackOverPrintValues { BOV_INHERIT = 0, BOV_OFF = 1, BOV_ON = 2 }
enum VerticalAlignment { TOP = 0, CENTER = 1, BOTTOM = 2 }
enum HorizontalAlignment { LEFT = 0, CENTER = 1, RIGHT = 2 }
// Same numbers as Ixvera.IFace.Bmmi.OpenMode: Sender casts one to the other.
enum openMode { READ = 0, WRITE = 1 }
enum bitmapFormat { Format_Canvas = 0, Format_Stream = 1 }

struct PairXY { 1: double X, 2: double Y }
struct Box { 1: PairXY Min, 2: PairXY Max }
struct Limits { 1: i64 MaxMem, 2: i64 MaxDisk }

struct TraceParams {
  1: i32 BandLevel, 2: i32 DocLevel, 3: i32 PageLevel, 4: i32 ColorLevel, 5: i32 XobjectLevel,
  6: i32 JobLevel, 7: i32 FrameLevel, 8: i32 MarkLevel, 9: i32 TransferLevel, 10: i32 AdobeLevel,
  11: Box MarkBox
}

struct GlobalBandParams {
  1: MarkerType MarkerType, 2: i32 Height, 3: i32 MaxWidth, 4: i32 NumColors, 5: bool Tagged,
  6: i32 NumBands, 7: bool Lossy, 8: TransferType TransferType
}

struct GlobalParams {
  1: TraceParams TraceParams, 2: string RootDir, 3: string TmpDir, 4: list<string> FontPath,
  5: bool Xcmm, 6: bool EnableGpu, 7: bool UseSystemFonts, 8: Limits DlLimits, 9: Limits CacheLimits,
  10: GlobalBandParams BandParams
}

struct TagParams {
  1: i32 TagByteBackground, 2: i32 TagByteFill, 3: i32 TagByteImage, 4: i32 TagByteStroke,
  5: i32 TagByteText
}

struct JobParams {
  1: CacheMode CacheMode, 2: bool EmulateFonts, 3: MarkerType MarkerType, 4: TagParams TagParams,
  5: bool TagText, 6: i32 Timeout, 7: bool MultipleOutputProfiles, 8: OutputFormat OutputFormat
}

struct FrameColorParams {
  1: optional string InkCurvesPath, 2: i32 MaxGraphicsCoverage, 3: i32 MaxImageCoverage,
  4: i32 MaxTextCoverage, 5: string PrimePath, 6: optional string PrimePathBw,
  7: optional string ProofPath, 8: optional RenderingIntent ProofRi,
  9: optional string OutputIntentPath, 10: bool UsePdfTransferCurve, 11: BPCType BPCType,
  12: bool BlackPreservation, 13: bool CMYKSaturationIntentICCCompliant
}

struct FattenParams {
  1: double FillFattenX, 2: double FillFattenY, 3: double LineFattenX, 4: double LineFattenY,
  5: bool RoundLinewidth, 6: double TextFattenX, 7: double TextFattenY
}

struct RenderParams {
  1: bool ConvertTextToOutlines, 2: FattenParams FattenParams, 3: bool RenderLargeTextAsGraphics,
  4: bool RenderThickLinesAsGraphics, 5: bool GlobalRasterization, 6: bool ImageSmooth,
  7: ImageMoireReduction ImageMoireReduction, 8: bool LowResFlatten,
  9: bool RasterizeRegionsHavingMultipleText, 10: PairXY Resolution, 11: PairXY ShadeResolution,
  12: PairXY Size
}

struct CompressParams {
  1: i32 Brightness, 2: i32 Contrast, 3: bool Lossy, 4: optional string HalftonePath,
  5: optional string TransfercurvePath
}

struct FrameParams { 1: FrameColorParams ColorParams, 2: RenderParams RenderParams, 3: CompressParams CompressParams }

struct TrappingParams {
  1: double TrapWidth, 2: double BlackWidth, 3: double SmallTextTrapWidthScaling,
  4: TrapJoinStyle TrapJoinStyle, 5: TrapEndStyle TrapEndStyle, 6: double StepLimit,
  7: double SlidingTrapLimit, 8: double TrapColorScaling, 9: double SmallTextLimit,
  10: double ThinStrokeLimit, 11: TrapPlacement ImageTrapPlacement, 12: bool ImageToObjectTrapping,
  13: bool ImageToImageTrapping, 14: bool ImageMaskTrapping
}

struct TrapRegion { 1: bool TrappingEnabled, 2: Box Trapzone, 3: TrappingParams TrappingParams }

struct PageRenderParams { 1: TrapRegion TrapRegion, 2: StrokeAdjust StrokeAdjust, 3: double MinLinewidth }

struct Cmyk { 1: double C, 2: double M, 3: double Y, 4: double K }
struct Rgb { 1: double R, 2: double G, 3: double B }

struct ColorMapEntry { 1: optional Cmyk CmykColor, 2: string Name, 3: optional Rgb RgbColor, 4: double Tolerance }

struct InputColorParams {
  1: list<ColorMapEntry> ColorMap, 2: RenderingIntent Intent,
  3: OverruleEmbeddedProfileIntent Overrule, 4: string ProfilePath
}

struct OverprintParams {
  1: bool BlackLineartOverprint, 2: BlackOverPrintValues BlackTextOverprint,
  3: bool OverprintSimulation, 4: bool WhiteTextKnockout
}

struct SpotMapEntry { 1: string Name, 2: string Spot }
struct SpotTableEntry { 1: string Spot, 2: list<i32> Tint }

struct PageColorParams {
  1: InputColorParams Cmyk, 2: bool IgnoreBlendSpace, 3: OverprintParams Overprint,
  4: InputColorParams Rgb, 5: list<SpotMapEntry> SpotMap, 6: list<SpotTableEntry> SpotTable,
  7: optional string OutputIntentPath
}

struct PdfPageParams {
  1: i32 DocumentId, 2: i32 PageNumber, 3: string PdfPath, 4: Box Clip,
  5: PageRenderParams RenderParams, 6: PageColorParams ColorParams
}

struct InfoBarParams { 1: PairXY Size, 2: list<string> Fields }

struct Rectangle { 1: double MinX, 2: double MinY, 3: double MaxX, 4: double MaxY }

struct TextParams {
  1: string Text, 2: Rectangle TextBox, 3: VerticalAlignment VAlign, 4: HorizontalAlignment HAlign,
  5: string FontName, 6: double FontSize
}

struct PlotCommand { 1: PlotType Type, 2: optional double X, 3: optional double Y }

struct PathParams {
  1: Box ClipBox, 2: list<PlotCommand> Path, 3: optional double StrokeWidth,
  4: optional Cmyk StrokeColor, 5: optional Cmyk FillColor
}

struct Transformation { 1: double A, 2: double B, 3: double C, 4: double D, 5: double Tx, 6: double Ty }

struct PlacedObject {
  1: optional PdfPageParams PdfPage, 2: optional InfoBarParams InfoBar, 3: optional TextParams Text,
  4: optional PathParams Path, 5: Transformation Ctm
}

struct BitmapIdData { 1: i32 BitmapId, 2: string RipUnitId }

struct BitmapInfo {
  1: i32 BitmapType, 2: i32 PixelWidth, 3: i32 PixelHeight, 4: i32 ResolutionX, 5: i32 ResolutionY,
  6: string ExternalId, 7: bool Sensitive, 8: i32 BitmapId, 9: string RipUnitId, 10: i64 BitmapSize,
  11: i64 BitmapSizeCompressed
}

struct FileInfo { 1: string FileName, 2: i64 BitmapOffset, 3: i64 BitmapSize }

struct ConfigInfo {
  1: bool Licensed, 2: string SraVersion, 3: i32 MaxXSize, 4: i32 MaxZSize, 5: bitmapFormat Format
}

// Sent by a RIP unit when it registers.
struct ClientInformation { 1: string Ip, 2: string DataPathAddress, 3: string BmmRipUnitId }

// The controller addresses a RIP unit takes commands and data from.
struct SecuritySettings { 1: string ClientIp, 2: string ProductCmdIp, 3: string ProductDataIp }

service ClientService {
  void Ping(),
  void SynchronizeSecuritySettings(1: SecuritySettings settings),
  void EnterPri2Connect(),
  void Shutdown(1: string shutdownMode),
  void SetBlackpointCompensation(1: string sessionId, 2: BPCType bpc),
  void AbortCurrentProcessing(1: string sessionId),
  void TbsiReleaseBitmap(1: string sessionId, 2: i32 frameId, 3: i32 bitmapId, 4: string ripUnitId),
  void SetConfigInfo(1: string sessionId, 2: ConfigInfo configInfo),
  void Initialize(1: GlobalParams globalParams, 2: string sessionId),
  void CreateJob(1: i32 jobId, 2: JobParams jobParams, 3: string sessionId),
  void CreateBitmapSurface(1: i32 surfaceId, 2: FrameParams frameParams, 3: list<PlacedObject> placedObjects, 4: string sessionId),
  void CloseJob(1: string sessionId),
  void DripiReleaseBitmap(1: string sessionId, 2: i32 surfaceId, 3: i32 bitmapId, 4: string ripUnitId),
  void AbortJob(1: string sessionId, 2: i32 jobId),
  void ClearBitmapPersistency(1: i32 bitmapId, 2: string ripUnitId),
  void ClearBitmapsPersistency(1: list<BitmapIdData> ids),
  void SetBitmapPersistency(1: i32 bitmapId, 2: string ripUnitId),
  void SetBitmapsPersistency(1: list<BitmapIdData> ids),
  BitmapInfo AttachBitmap(1: i32 bitmapId, 2: string ripUnitId),
  FileInfo OpenBitmap(1: i32 bitmapId, 2: string ripUnitId, 3: openMode openMode),
  void CloseBitmap(1: i32 bitmapId, 2: string ripUnitId),
  void ReleaseBitmap(1: i32 bitmapId, 2: string ripUnitId),
  void SetEShredConfiguration(1: bool enabled, 2: i32 nbOfPasses)
}
