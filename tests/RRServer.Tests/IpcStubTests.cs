using System;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Dripi;
using Ixvera.IFace.Rsi;
using Ixvera.IFace.Tbsi;
using RipUnitStandIn;
using Xunit;
using Bmmi = Ixvera.IFace.Bmmi;
using Dripi = Ixvera.IFace.Dripi;
using Pqs = Ixvera.IFace.Printqualitysettings;
using Tbsi = Ixvera.IFace.Tbsi;

namespace RRServer.Tests
{
    /// <summary>One server with a registered RIP unit stand-in that opened a DRIPI and a TBSI session.</summary>
    public class RegisteredUnit : IDisposable
    {
        public RegisteredUnit()
        {
            Host = new Host(watchdogInterval: 60000);
            // "D-ipc" and "T-ipc" are the keys that the tests later look up in
            // DripiConnector.Clients and TbsiConnector.Sessions.
            Unit = Host.Unit("RU-ipc", "D-ipc", "T-ipc");
        }

        public Host Host { get; }
        public RipUnit Unit { get; }

        public int Count() => Unit.Calls.Count;

        /// <summary>Waits for the unit to receive count calls after the first 'from'.</summary>
        public List<KeyValuePair<string, object[]>> Received(int from, int count)
        {
            // Received waits until the list reaches from + count entries, then returns everything
            // after from. It can return more than count if extra calls arrive. For example, from 5
            // and count 8 waits for 13 calls and returns the calls from index 5 onward.
            Harness.WaitUntil(() => Unit.Calls.Count >= from + count, count + " calls");
            return Unit.Calls.Skip(from).ToList();
        }

        public void Dispose() => Host.Dispose();
    }

    public class IpcStubTests : IClassFixture<RegisteredUnit>
    {
        private readonly RegisteredUnit _unit;

        public IpcStubTests(RegisteredUnit unit)
        {
            _unit = unit;
        }

        [Fact]
        public void BamiCallsReachTheUnitInTheOrderMadeAndReturnWhatItAnswered()
        {
            // BAMI clients are keyed by RIP unit id, not by a session id.
            var bami = BamiConnector.Connect().Clients["RU-ipc"];
            var from = _unit.Count();
            bami.SetBitmapPersistency(1, "RU-ipc");
            bami.SetBitmapsPersistency(new List<Ixvera.IFace.Bami.BitmapIdData> { new Ixvera.IFace.Bami.BitmapIdData { BitmapId = 2, RipUnitId = "A" }, new Ixvera.IFace.Bami.BitmapIdData { BitmapId = 3, RipUnitId = "B" } });
            bami.ClearBitmapPersistency(4, "RU-ipc");
            bami.ClearBitmapsPersistency(new List<Ixvera.IFace.Bami.BitmapIdData> { new Ixvera.IFace.Bami.BitmapIdData { BitmapId = 5, RipUnitId = "C" } });
            var info = bami.AttachBitmap(7, "RU-ipc");
            var file = bami.OpenBitmap(8, "RU-ipc", Bmmi.OpenMode.Write);
            bami.CloseBitmap(9, "RU-ipc");
            bami.ReleaseBitmap(10, "RU-ipc");

            // The expected count of 8 matches the eight calls above. AttachBitmap and OpenBitmap
            // return values, so they complete before the next call is made, which fixes the order
            // checked on the next line.
            var calls = _unit.Received(from, 8);
            Assert.Equal(new[] { "SetBitmapPersistency", "SetBitmapsPersistency", "ClearBitmapPersistency", "ClearBitmapsPersistency", "AttachBitmap", "OpenBitmap", "CloseBitmap", "ReleaseBitmap" }, calls.Select(c => c.Key));
            Assert.Equal(new object[] { 1, "RU-ipc" }, calls[0].Value);
            // The wire types are the Thrift-generated classes in the global namespace. global::
            // distinguishes them from the Ixvera.IFace types of the same name.
            Assert.Equal(new[] { (2, "A"), (3, "B") }, ((List<global::BitmapIdData>)calls[1].Value[0]).Select(i => (i.BitmapId, i.RipUnitId)));
            Assert.Equal(new object[] { 4, "RU-ipc" }, calls[2].Value);
            Assert.Equal((5, "C"), ((List<global::BitmapIdData>)calls[3].Value[0]).Select(i => (i.BitmapId, i.RipUnitId)).Single());
            // Bmmi.OpenMode.Write reaches the unit as the Thrift enum value openMode.WRITE.
            Assert.Equal(new object[] { 8, "RU-ipc", openMode.WRITE }, calls[5].Value);
            Assert.Equal(new object[] { 10, "RU-ipc" }, calls[7].Value);
            Assert.Equal((Bmmi.BitmapType.Stream, 70, 140, "RU-ipc/7", 7, "RU-ipc", 7000L, 700L), (info.Type, info.PixelWidth, info.PixelHeight, info.ExternalId, info.BitmapId, info.RipUnitId, info.Size, info.SizeCompressed));
            Assert.Equal(("/bitmaps/RU-ipc/8.WRITE", 8L, 8000L), (file.FileName, file.BitmapOffset, file.BitmapSize));
        }

        [Fact]
        public void DripiCallsCarryTheSessionAndMapEnumsAndSendOnlyFlaggedParts()
        {
            var dripi = DripiConnector.Connect().Clients["D-ipc"];
            var global = new Dripi.GlobalParams { RootDir = "/root", FontPath = { "f1", "f2" } };
            global.TraceParams.MarkBox.Max.X = 5;
            // 1L << 33 is 8589934592, which is above the int range. It shows that MaxMem keeps 64
            // bits through the conversion.
            global.DlLimits.MaxMem = 1L << 33;
            global.BandParams.MarkerType = Dripi.MarkerType.MT_TEXT;
            global.BandParams.TransferType = Dripi.TransferType.TRANSFER_DSC_FAST;
            var job = new Dripi.JobParams { CacheMode = Dripi.CacheMode.SESSION, MarkerType = Dripi.MarkerType.MT_LOSSY, OutputFormat = Dripi.OutputFormat.JFIF };
            job.TagParams.TagByteText = 7;
            var frame = new Dripi.FrameParams();
            frame.ColorParams.InkCurvesPath = "not flagged";
            // Setting HasProofRi is what lets ProofRi go out. Compare InkCurvesPath, which has no
            // flag.
            frame.ColorParams.HasProofRi = true;
            frame.ColorParams.ProofRi = Pqs.RenderingIntent.ICC_SATURATION;
            frame.ColorParams.BpcType = Pqs.BlackpointCompensation.BPC_ISO_15311;
            frame.RenderParams.ImageSmoothing = true;
            frame.CompressParams.HasHalftonePath = true;
            frame.CompressParams.HalftonePath = "ht";
            var pdf = new Dripi.PlacedObject { HasPdfPage = true };
            pdf.PdfPage.PdfPath = "/page.pdf";
            pdf.PdfPage.RenderParams.TrapregionParams.TrappingParams.TrapJoinStyle = Dripi.TrapJoinStyle.TJS_BEVELED;
            pdf.PdfPage.ColorParams.Cmyk.ColorMap.Add(new Dripi.ColorMapEntry { Name = "red", HasRgbColor = true, RgbColor = { R = 1 } });
            pdf.PdfPage.ColorParams.SpotTable.Add(new Dripi.SpotTableEntry { Spot = "s", Tint = { 1, 2 } });
            var infoBar = new Dripi.PlacedObject { HasInfoBar = true, InfoBar = { Fields = { "job" } } };
            var text = new Dripi.PlacedObject { HasText = true, Text = { Text = "hi", Font = "Sans", VerticalAlignment = Ixvera.IFace.Renderobjects.VerticalAlignment.BOTTOM } };
            var path = new Dripi.PlacedObject { HasPath = true, Ctm = { Tx = 3 } };
            path.Path.Path.Add(new Dripi.PlotCommand { Type = Dripi.PlotType.BEGIN, HasX = true, X = 1 });
            path.Path.Path.Add(new Dripi.PlotCommand { Type = Dripi.PlotType.END });
            path.Path.ClipBox.Max.Y = 9;
            path.Path.HasFillColor = true;
            path.Path.FillColor.K = 1;

            var from = _unit.Count();
            dripi.Initialize(global);
            dripi.CreateJob(11, job);
            dripi.CreateBitmapSurface(12, frame, new List<Dripi.PlacedObject> { pdf, infoBar, text, path });
            dripi.CloseJob();
            dripi.ReleaseBitmap(12, 13, "RU-ipc");
            dripi.AbortJob(11);

            var calls = _unit.Received(from, 6);
            Assert.Equal(new[] { "Initialize", "CreateJob", "CreateBitmapSurface", "CloseJob", "DripiReleaseBitmap", "AbortJob" }, calls.Select(c => c.Key));
            // Contains checks membership anywhere in the argument array, so every DRIPI call must
            // carry the session id somewhere.
            Assert.All(calls, c => Assert.Contains("D-ipc", c.Value));
            Assert.Equal(new object[] { "D-ipc", 12, 13, "RU-ipc" }, calls[4].Value);
            Assert.Equal(new object[] { "D-ipc", 11 }, calls[5].Value);

            var wireGlobal = (global::GlobalParams)calls[0].Value[0];
            Assert.Equal(("/root", 5.0, 1L << 33, global::MarkerType.MT_TEXT, global::TransferType.TRANSFER_DSC_FAST), (wireGlobal.RootDir, wireGlobal.TraceParams.MarkBox.Max.X, wireGlobal.DlLimits.MaxMem, wireGlobal.BandParams.MarkerType, wireGlobal.BandParams.TransferType));
            Assert.Equal(new[] { "f1", "f2" }, wireGlobal.FontPath);
            var wireJob = (global::JobParams)calls[1].Value[1];
            // CacheMode.SESSION arrives as the wire value ixvera_SESSION. The other enums keep
            // their names.
            Assert.Equal((11, global::CacheMode.ixvera_SESSION, global::MarkerType.MT_LOSSY, global::OutputFormat.JFIF, 7), ((int)calls[1].Value[0], wireJob.CacheMode, wireJob.MarkerType, wireJob.OutputFormat, wireJob.TagParams.TagByteText));

            var wireFrame = (global::FrameParams)calls[2].Value[1];
            Assert.False(wireFrame.ColorParams.__isset.InkCurvesPath);
            Assert.Equal((global::RenderingIntent.ICC_SATURATION, global::BPCType.BPC_ISO_15311, true), (wireFrame.ColorParams.ProofRi, wireFrame.ColorParams.BPCType, wireFrame.RenderParams.ImageSmooth));
            Assert.Equal("ht", wireFrame.CompressParams.HalftonePath);
            Assert.False(wireFrame.CompressParams.__isset.TransfercurvePath);

            var objects = (List<global::PlacedObject>)calls[2].Value[2];
            // Each wire object is mapped to the name of its set union member, and the result must
            // match the order in which the objects were passed.
            Assert.Equal(new[] { "PdfPage", "InfoBar", "Text", "Path" }, objects.Select(o => o.__isset.PdfPage ? "PdfPage" : o.__isset.InfoBar ? "InfoBar" : o.__isset.Text ? "Text" : o.__isset.Path ? "Path" : "none"));
            Assert.All(objects, o => Assert.Equal(1, new[] { o.__isset.PdfPage, o.__isset.InfoBar, o.__isset.Text, o.__isset.Path }.Count(b => b)));
            var page = objects[0].PdfPage;
            Assert.Equal(("/page.pdf", global::TrapJoinStyle.TJS_BEVELED), (page.PdfPath, page.RenderParams.TrapRegion.TrappingParams.TrapJoinStyle));
            var entry = page.ColorParams.Cmyk.ColorMap.Single();
            Assert.Equal(("red", 1.0, false), (entry.Name, entry.RgbColor.R, entry.__isset.CmykColor));
            Assert.Equal(new[] { 1, 2 }, page.ColorParams.SpotTable.Single().Tint);
            Assert.Equal(new[] { "job" }, objects[1].InfoBar.Fields);
            Assert.Equal(("hi", "Sans", global::VerticalAlignment.BOTTOM), (objects[2].Text.Text, objects[2].Text.FontName, objects[2].Text.VAlign));
            var wirePath = objects[3].Path;
            Assert.Equal((global::PlotType.BEGIN, true, 1.0, false), (wirePath.Path[0].Type, wirePath.Path[0].__isset.X, wirePath.Path[0].X, wirePath.Path[0].__isset.Y));
            Assert.Equal((global::PlotType.END, false), (wirePath.Path[1].Type, wirePath.Path[1].__isset.X));
            Assert.Equal((9.0, 1.0, false, false), (wirePath.ClipBox.Max.Y, wirePath.FillColor.K, wirePath.__isset.StrokeColor, wirePath.__isset.StrokeWidth));
            Assert.Equal(3.0, objects[3].Ctm.Tx);
        }

        [Fact]
        public void RsiConfigurationReachesTheUnit()
        {
            var from = _unit.Count();
            // The configuration object reaches the unit as two plain arguments, its Enabled flag
            // and its pass count.
            RsiConnector.Connect().Clients["RU-ipc"].SetEShredConfiguration(new Configuration { Enabled = true, NbOfPasses = 3 });

            var call = _unit.Received(from, 1).Single();
            Assert.Equal("SetEShredConfiguration", call.Key);
            Assert.Equal(new object[] { true, 3 }, call.Value);
        }

        [Fact]
        public void TbsiBitmapAndConfigCallsCarryTheSession()
        {
            // TBSI sessions are keyed by session id. The BitmapClient and ConfigClient of one
            // session both send "T-ipc" as their first argument.
            var session = TbsiConnector.Connect().Sessions["T-ipc"];
            var from = _unit.Count();
            session.BitmapClient.SetBlackpointCompensation(BlackpointCompensation.Destination);
            session.BitmapClient.AbortCurrentProcessing();
            session.BitmapClient.ReleaseBitmap(4, 5, "RU-ipc");
            session.ConfigClient.SetConfigInfo(new Tbsi.ConfigInfo { Licensed = true, SraVersion = "2.1", MaxXSize = 100, MaxZSize = 200, BitmapFormat = BitmapFormat.Format_Stream });

            var calls = _unit.Received(from, 4);
            // BlackpointCompensation.Destination maps to BPCType.Destination.
            Assert.Equal(new object[] { "T-ipc", BPCType.Destination }, calls[0].Value);
            Assert.Equal(("AbortCurrentProcessing", "T-ipc"), (calls[1].Key, calls[1].Value.Single()));
            Assert.Equal(new object[] { "T-ipc", 4, 5, "RU-ipc" }, calls[2].Value);
            var config = (global::ConfigInfo)calls[3].Value[1];
            // The BitmapFormat field is renamed Format on the wire and takes the Thrift enum
            // bitmapFormat.
            Assert.Equal(("T-ipc", true, "2.1", 100, 200, bitmapFormat.Format_Stream), (calls[3].Value[0], config.Licensed, config.SraVersion, config.MaxXSize, config.MaxZSize, config.Format));
        }

        [Fact]
        public void UnmappedEnumValuesAreReportedAsFatalAndTheCallStillGoesOut()
        {
            var session = TbsiConnector.Connect().Sessions["T-ipc"];
            // The mark is taken before the calls, so the Since(mark) checks below see only the
            // output these three calls produced.
            var mark = Harness.Mark();
            var from = _unit.Count();
            session.BitmapClient.SetBlackpointCompensation((BlackpointCompensation)99);
            session.ConfigClient.SetConfigInfo(new Tbsi.ConfigInfo { BitmapFormat = (BitmapFormat)99 });
            DripiConnector.Connect().Clients["D-ipc"].CreateJob(1, new Dripi.JobParams { CacheMode = (Dripi.CacheMode)99 });

            var calls = _unit.Received(from, 3);
            Assert.Equal(BPCType.None, calls[0].Value[1]);
            Assert.Contains("FATAL Non Supported Blackpoint Compensation", Harness.Since(mark));
            Assert.Contains("FATAL Non Supported BitmapFormat", Harness.Since(mark));
            Assert.Contains("FATAL Unknown Cache Mode", Harness.Since(mark));
        }

        [Fact]
        public void CallOnADisposedStubFailsItsAssertAndSendsNothing()
        {
            // A separate session, "D-disposed", is registered through the server's Thrift
            // interface. Disposing its stub therefore leaves "D-ipc", which the other tests in
            // this fixture use, untouched.
            _unit.Host.Call(c => c.RegisterDripiSessionAsync("RU-ipc", "D-disposed").Wait());
            var stub = DripiConnector.Connect().Clients["D-disposed"];
            stub.Dispose();
            var mark = Harness.Mark();
            var from = _unit.Count();

            Assert.ThrowsAny<Exception>(() => stub.CloseJob());
            Assert.Contains("ASSERT NO mSender", Harness.Since(mark));
            // An unchanged call count shows that the failed CloseJob sent nothing to the unit.
            Assert.Equal(from, _unit.Count());
        }
    }
}
