// Stands in for the synchronous ClientService.Client calls of Thrift's older C# library: each
// waits on the generated ...Async call of ApacheThrift 0.25.
using System.Collections.Generic;

public static class ClientServiceSync
{
    public static void Ping(this ClientService.Client c) => c.PingAsync().GetAwaiter().GetResult();
    public static void SynchronizeSecuritySettings(this ClientService.Client c, SecuritySettings settings) => c.SynchronizeSecuritySettingsAsync(settings).GetAwaiter().GetResult();
    public static void EnterPri2Connect(this ClientService.Client c) => c.EnterPri2ConnectAsync().GetAwaiter().GetResult();
    public static void Shutdown(this ClientService.Client c, string shutdownMode) => c.ShutdownAsync(shutdownMode).GetAwaiter().GetResult();
    public static void SetBlackpointCompensation(this ClientService.Client c, string sessionId, BPCType bpc) => c.SetBlackpointCompensationAsync(sessionId, bpc).GetAwaiter().GetResult();
    public static void AbortCurrentProcessing(this ClientService.Client c, string sessionId) => c.AbortCurrentProcessingAsync(sessionId).GetAwaiter().GetResult();
    public static void TbsiReleaseBitmap(this ClientService.Client c, string sessionId, int frameId, int bitmapId, string ripUnitId) => c.TbsiReleaseBitmapAsync(sessionId, frameId, bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static void SetConfigInfo(this ClientService.Client c, string sessionId, ConfigInfo configInfo) => c.SetConfigInfoAsync(sessionId, configInfo).GetAwaiter().GetResult();
    public static void Initialize(this ClientService.Client c, GlobalParams globalParams, string sessionId) => c.InitializeAsync(globalParams, sessionId).GetAwaiter().GetResult();
    public static void CreateJob(this ClientService.Client c, int jobId, JobParams jobParams, string sessionId) => c.CreateJobAsync(jobId, jobParams, sessionId).GetAwaiter().GetResult();
    public static void CreateBitmapSurface(this ClientService.Client c, int surfaceId, FrameParams frameParams, List<PlacedObject> placedObjects, string sessionId) => c.CreateBitmapSurfaceAsync(surfaceId, frameParams, placedObjects, sessionId).GetAwaiter().GetResult();
    public static void CloseJob(this ClientService.Client c, string sessionId) => c.CloseJobAsync(sessionId).GetAwaiter().GetResult();
    public static void DripiReleaseBitmap(this ClientService.Client c, string sessionId, int surfaceId, int bitmapId, string ripUnitId) => c.DripiReleaseBitmapAsync(sessionId, surfaceId, bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static void AbortJob(this ClientService.Client c, string sessionId, int jobId) => c.AbortJobAsync(sessionId, jobId).GetAwaiter().GetResult();
    public static void ClearBitmapPersistency(this ClientService.Client c, int bitmapId, string ripUnitId) => c.ClearBitmapPersistencyAsync(bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static void ClearBitmapsPersistency(this ClientService.Client c, List<BitmapIdData> ids) => c.ClearBitmapsPersistencyAsync(ids).GetAwaiter().GetResult();
    public static void SetBitmapPersistency(this ClientService.Client c, int bitmapId, string ripUnitId) => c.SetBitmapPersistencyAsync(bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static void SetBitmapsPersistency(this ClientService.Client c, List<BitmapIdData> ids) => c.SetBitmapsPersistencyAsync(ids).GetAwaiter().GetResult();
    public static BitmapInfo AttachBitmap(this ClientService.Client c, int bitmapId, string ripUnitId) => c.AttachBitmapAsync(bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static FileInfo OpenBitmap(this ClientService.Client c, int bitmapId, string ripUnitId, openMode openMode) => c.OpenBitmapAsync(bitmapId, ripUnitId, openMode).GetAwaiter().GetResult();
    public static void CloseBitmap(this ClientService.Client c, int bitmapId, string ripUnitId) => c.CloseBitmapAsync(bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static void ReleaseBitmap(this ClientService.Client c, int bitmapId, string ripUnitId) => c.ReleaseBitmapAsync(bitmapId, ripUnitId).GetAwaiter().GetResult();
    public static void SetEShredConfiguration(this ClientService.Client c, bool enabled, int nbOfPasses) => c.SetEShredConfigurationAsync(enabled, nbOfPasses).GetAwaiter().GetResult();
}
