// Example of ASiConnect.dll for a calling application: it creates HOSTfunctions, calls DataExchange
// every 50 ms on a timer and runs one call of HOSTfunctions for each line read from standard input.
// Start: mono ASiBeispiel.exe COMn|USB
using System;
using System.Threading;
using ASiConnect;

class ASiBeispiel
{
    static string sHilfe = "get ART ADR [KANAL] | set ART ADR WERT | index ADR | adresse INDEX | raw HEX... | update [DATEI] | info | status";

    // dezimal oder 0x hex
    static ulong Zahl(string sText)
    {
        return sText.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt64(sText, 16) : ulong.Parse(sText);
    }  //  Zahl

    [STAThread]
    static unsafe void Main(string[] args)
    {
        HOSTfunctions HOST = new HOSTfunctions();
        System.Timers.Timer Timer50ms = new System.Timers.Timer(50);
        uint uiDataMode = 0;
        string sZeile;
        string[] w;
        byte[] ucDaten;
        byte ucDatum;
        int iAnzahl;
        HOST.SetComPort(args[0].ToUpper());
        Timer50ms.Elapsed += delegate { HOST.DataExchange(uiDataMode); };
        Timer50ms.Start();
        Console.WriteLine(sHilfe);
        while ((sZeile = Console.ReadLine()) != null)
        {
            w = sZeile.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (w.Length > 0 ? w[0] : "")
                {
                    case "get":
                        ulong ulWert = HOST.GetSlaveData((byte)Zahl(w[1]), (byte)Zahl(w[2]), w.Length > 3 ? (byte)Zahl(w[3]) : (byte)0);
                        Console.WriteLine("GetSlaveData = {0} (0x{0:X}), GetSlaveDataStatus = {1}", ulWert, HOST.GetSlaveDataStatus());
                        break;
                    case "set":
                        Console.WriteLine("SetSlaveData = {0}", HOST.SetSlaveData((byte)Zahl(w[1]), (byte)Zahl(w[2]), Zahl(w[3])));
                        break;
                    case "index":
                        Console.WriteLine("GetSlaveIndex = {0}", HOST.GetSlaveIndex((uint)Zahl(w[1])));
                        break;
                    case "adresse":
                        Console.WriteLine("GetSlaveAdresse = {0} (0x{0:X})", HOST.GetSlaveAdresse((uint)Zahl(w[1])));
                        break;
                    case "raw":
                        ucDaten = new byte[w.Length - 1];
                        for (int i = 1; i < w.Length; i++)
                            ucDaten[i - 1] = Convert.ToByte(w[i], 16);
                        uiDataMode = (uint)HOSTconst.DATA_MODE_DEBUG;
                        HOST.FlushEmpfFiFo();
                        Console.WriteLine("SendRawData = {0}", HOST.SendRawData(ucDaten, (uint)ucDaten.Length));
                        Thread.Sleep(200);
                        for (iAnzahl = 0; HOST.ReadRawData(&ucDatum); iAnzahl++)
                            if (iAnzahl < 32)
                                Console.Write("{0:X2} ", ucDatum);
                        Console.WriteLine("... ReadRawData: {0} Bytes", iAnzahl);
                        uiDataMode = (uint)HOSTconst.DATA_MODE_NORMAL;
                        break;
                    case "update":
                        Console.WriteLine("UpdateFirmware = {0}", w.Length > 1 ? HOST.UpdateFirmware(0, w[1]) : HOST.UpdateFirmware(0));
                        break;
                    case "info":
                        HOST.InfoMenue();
                        break;
                    case "status":
                        Console.WriteLine("GetActiveComPort = {0}, GetComPortStatus = {1}, GetComPortBaudrate = {2}, GetDataMode = {3}",
                            HOST.GetActiveComPort(), HOST.GetComPortStatus(), HOST.GetComPortBaudrate(), HOST.GetDataMode());
                        break;
                    default:
                        Console.WriteLine(sHilfe);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(sHilfe);
            }
        }
    }  //  Main
}  //  class ASiBeispiel
