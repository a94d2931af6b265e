using ASiConnect;
using Xunit;

// Globals is static: the tests share its process image and must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SlaveDataTests
{
    private HOSTfunctions HOST = new HOSTfunctions();

    [Fact]
    public void ABSlavesTeilenEinByteNachNibbles()
    {
        Assert.Equal(0, HOST.SetSlaveData(4, 0x03, 0x5));
        Assert.Equal(0, HOST.SetSlaveData(4, 0x23, 0xFA));
        Assert.Equal(0xA5, HOST.GetData(4, 3));
        Assert.Equal(5ul, HOST.GetSlaveData(4, 0x03));
        Assert.Equal(0xAul, HOST.GetSlaveData(4, 0x23));
        Assert.Equal(0u, HOST.GetSlaveDataStatus());
    }

    [Fact]
    public void FehlerStatusUndRueckgabe()
    {
        Globals.SetData(13, 2 * 7, 2, 0);   // slave 7 has no analog info
        Assert.Equal(0ul, HOST.GetSlaveData(99, 7));
        Assert.Equal(1u, HOST.GetSlaveDataStatus());
        Assert.Equal(1, HOST.SetSlaveData(99, 7, 1));
        Assert.Equal(0ul, HOST.GetSlaveData(11, 7, 5));
        Assert.Equal(2u, HOST.GetSlaveDataStatus());
        HOST.GetSlaveData(11, 7, 1);
        Assert.Equal(3u, HOST.GetSlaveDataStatus());
        Assert.Equal(3, HOST.SetSlaveData(11, 7, 1));
        Assert.Equal(3, HOST.SetSlaveData(12, 7, 1));
    }

    [Fact]
    public void AnalogwertGroesseAusInfoWort()
    {
        Globals.SetData(11, 4 * 6, 8, 0);
        Globals.SetData(12, 4 * 6, 8, 0);
        Globals.SetData(13, 2 * 6, 2, 0x3100);  // slave 6: 1 byte in, 2 words out
        Assert.Equal(0, HOST.SetSlaveData(11, 6, 0x1234));
        Assert.Equal(0x34ul, Globals.GetData(11, 4 * 6, 8));
        Assert.Equal(0, HOST.SetSlaveData(12, 6, 0x1122334455));
        Assert.Equal(0x22334455ul, Globals.GetData(12, 4 * 6, 8));
        Assert.Equal(0x33ul, HOST.GetSlaveData(12, 6, 3));   // channels 1 to 4: one byte each
        Globals.SetData(13, 2 * 6, 2, 0x0200);  // 1 word in
        HOST.SetSlaveData(11, 6, 0x123456);
        Assert.Equal(0x3456ul, Globals.GetData(11, 4 * 6, 8));
        Assert.Equal(0x56ul, HOST.GetSlaveData(11, 6, 1));
        Assert.Equal(0x34ul, HOST.GetSlaveData(11, 6, 2));
        Assert.Equal(0u, HOST.GetSlaveDataStatus());
    }

    [Fact]
    public void SlaveIndexUndAdresse()
    {
        Assert.Equal(11u, HOST.GetSlaveIndex(0x25u));
        Assert.Equal((byte)10, HOST.GetSlaveIndex((byte)0x05));
        Assert.Equal(0x25u, HOST.GetSlaveAdresse(11u));
        Assert.Equal((byte)0x05, HOST.GetSlaveAdresse((byte)10));
    }

    [Fact]
    public void StartUpdateNimmtDenPortAusDerKommandozeile()
    {
        Assert.Equal(1, new ASiFirmwareUpdate().StartUpdate("ASiFirmwareUpdate.exe -D=FW.BIN"));
        Assert.Equal(1, new ASiFirmwareUpdate().StartUpdate("ASiFirmwareUpdate.exe -S=COM123 -D=FW.BIN"));
        // COM10 is taken: the update then runs and finds no file
        Assert.Equal(HOSTconst.FIRM_UPDATE_ERROR_PFAD, new ASiFirmwareUpdate().StartUpdate("ASiFirmwareUpdate.exe -S=COM10 -D=NICHTDA.BIN"));
    }
}
