using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ASiConnect;
using Xunit;

public class FirmwareUpdateTests
{
    private HOSTfunctions HOST = new HOSTfunctions();
    private List<byte> Kommandos = new List<byte>();
    private MemoryStream Speicher = new MemoryStream();

    /// <summary>As ASiFirmwareUpdate calls it: DataExchange on a 50 ms timer while the dialog runs.</summary>
    private int Update(string sPort, string sDatei)
    {
        System.Timers.Timer Timer50ms = new System.Timers.Timer(50);
        HOST.SetComPort(sPort);
        Timer50ms.Elapsed += delegate { HOST.DataExchange(0); };
        Timer50ms.Start();
        try
        {
            return HOST.UpdateFirmware(1, sDatei);
        }
        finally
        {
            Timer50ms.Stop();
        }
    }

    /// <summary>Plays the master: answers each COMM with a STAT of the given status.</summary>
    private void Master(Leitung Linie, byte ucStatus)
    {
        new Thread(delegate ()
        {
            byte[] ucTele;
            try
            {
                while (true)
                {
                    ucTele = Linie.Lesen(2 + HOSTconst.SIZE_COMM);
                    Kommandos.Add(ucTele[2 + HOSTconst.POS_COM_COMMAND]);
                    if (ucTele[2 + HOSTconst.POS_COM_COMMAND] == HOSTconst.HOST_CMD_FLASH_WRITE)
                    {
                        Speicher.Position = ucTele[2 + HOSTconst.POS_COM_D1] | (ucTele[2 + HOSTconst.POS_COM_D2] << 8);
                        Speicher.Write(ucTele, 2 + 10, ucTele[2 + HOSTconst.POS_COM_D0]);
                    }
                    else
                        Kommandos.Add(ucTele[2 + HOSTconst.POS_COM_D0]);
                    Linie.Telegramm(HOSTconst.KENNER_STAT, 0, 0, ucTele[2 + HOSTconst.POS_COM_COMMAND], 0, ucStatus);
                }
            }
            catch (Exception)
            {   // line closed or nothing more sent
            }
        }) { IsBackground = true }.Start();
    }

    [Fact]
    public void DateiKommtGanzAn()
    {
        byte[] ucFirmware = new byte[500];
        new Random(1).NextBytes(ucFirmware);
        string sDatei = Path.GetTempFileName();
        File.WriteAllBytes(sDatei, ucFirmware);
        using (Leitung Linie = new Leitung("COM81"))
        {
            Master(Linie, HOSTconst.HOST_STA_OK);
            Assert.Equal(HOSTconst.FIRM_UPDATE_OK, Update("COM81", sDatei));
        }
        Assert.Equal(ucFirmware, Speicher.ToArray());
        Assert.Equal(new byte[] { HOSTconst.HOST_CMD_FIRM_UPDATE, HOSTconst.CMD_PAR_FORMAT, HOSTconst.HOST_CMD_FLASH_WRITE,
            HOSTconst.HOST_CMD_FLASH_WRITE, HOSTconst.HOST_CMD_FLASH_WRITE, HOSTconst.HOST_CMD_FIRM_UPDATE, HOSTconst.CMD_PAR_JMP_PROG },
            Kommandos.ToArray());
    }

    [Fact]
    public void MasterLehntDieDatenAb()
    {
        using (Leitung Linie = new Leitung("COM82"))
        {
            Master(Linie, HOSTconst.HOST_STA_NOK);
            Assert.Equal(HOSTconst.FIRM_UPDATE_ERROR_DATEN, Update("COM82", Path.GetTempFileName()));
        }
    }

    [Fact]
    public void OhneDateiOderOhneMaster()
    {
        Assert.Equal(HOSTconst.FIRM_UPDATE_ERROR_PFAD, Update("COM83", "/NICHT/DA.BIN"));
        Assert.Equal(HOSTconst.FIRM_UPDATE_ERROR_COM, Update("COM83", Path.GetTempFileName()));
    }
}
