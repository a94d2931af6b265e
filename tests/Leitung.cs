using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using ASiConnect;

/// <summary>
/// A line for the tests: a pty pair made by socat, one end under the name the library opens (COMn
/// in the working directory, or a path for the USB stand-in), the other end for the test, which
/// plays the master.
/// </summary>
public class Leitung : IDisposable
{
    private Process Socat;
    private string sName;
    private string sMaster = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    public SerialPort Master;

    public Leitung(string sName)
    {
        this.sName = sName;
        Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + sName + " pty,raw,echo=0,link=" + sMaster) { UseShellExecute = false });
        for (int i = 0; i < 100 && !File.Exists(sMaster); i++)
            Thread.Sleep(20);
        Master = new SerialPort(sMaster) { ReadTimeout = 3000 };
        Master.Open();
    }

    public void Schreiben(params byte[] ucDaten)
    {
        Master.Write(ucDaten, 0, ucDaten.Length);
    }

    /// <summary>A KENNER_SCHREIBEN telegram with the given bytes from index 0, the rest zero.</summary>
    public void Telegramm(byte ucKenner, params byte[] ucAnfang)
    {
        byte[] ucTele = new byte[2 + Globals.GetLaenge(ucKenner)];
        ucTele[0] = ucKenner;
        ucTele[1] = HOSTconst.KENNER_SCHREIBEN;
        ucAnfang.CopyTo(ucTele, 2);
        Schreiben(ucTele);
    }

    public byte[] Lesen(int iLaenge)
    {
        byte[] ucDaten = new byte[iLaenge];
        for (int i = 0; i < iLaenge; )
            i += Master.Read(ucDaten, i, iLaenge - i);
        return ucDaten;
    }

    /// <summary>Calls DataExchange every 10 ms until the condition holds, for at most 3 s.</summary>
    public static bool Takt(HOSTfunctions HOST, uint uiMode, Func<bool> Bedingung)
    {
        for (int i = 0; i < 300; i++)
        {
            HOST.DataExchange(uiMode);
            if (Bedingung())
                return true;
            Thread.Sleep(10);
        }
        return false;
    }

    public void Dispose()
    {
        Master.Close();
        Socat.Kill();
        Socat.WaitForExit();
        File.Delete(sName);   // socat, killed, leaves its links
        File.Delete(sMaster);
    }
}
