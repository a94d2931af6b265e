// Stand-in for the ASi master, a device: a console program on the other end of the line (a pty
// made by socat, as COM port or behind the WinUSB stand-in). Every 50 ms it asks for ODI, AODI and
// POI, sends IDI (the last ODI: outputs wired back to inputs), AIDI (the last AODI) and SST, CAXD,
// CDI and PCDH from its image file, and prints each byte of ODI, AODI or POI that changes. It
// answers each COMM with a STAT over 64 KiB of program memory, which it writes to the firmware file
// on CMD_PAR_JMP_PROG.
// Start: mono ASiMaster.exe LINE IMAGEFILE FIRMWAREFILE
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using ASiConnect;

class ASiMaster
{
    static SerialPort Leitung;
    static byte[][] ucBild = new byte[HOSTconst.ANZ_KENNER][];
    static byte[] ucProgramm = new byte[65536];
    static int iProgrammEnde;
    static string sFirmwareDatei;
    static int iLetzteAntwort = Environment.TickCount - 1000;

    static void Main(string[] args)
    {
        string[] sWorte;
        byte ucKenner;
        for (byte k = 0; k < HOSTconst.ANZ_KENNER; k++)
            ucBild[k] = new byte[Globals.GetLaenge(k)];
        foreach (string sZeile in File.ReadAllLines(args[1]))
        {
            sWorte = sZeile.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (sWorte.Length < 3 || sWorte[0].StartsWith("#"))
                continue;
            ucKenner = (byte)typeof(HOSTconst).GetField("KENNER_" + sWorte[0]).GetValue(null);
            for (int i = 2; i < sWorte.Length; i++)
                ucBild[ucKenner][int.Parse(sWorte[1]) + i - 2] = Convert.ToByte(sWorte[i], 16);
        }
        sFirmwareDatei = args[2];
        Leitung = new SerialPort(args[0], 38400);
        Leitung.Open();
        new Thread(Empfangen) { IsBackground = true }.Start();
        while (true)
        {
            Fragen(HOSTconst.KENNER_ODI);
            Fragen(HOSTconst.KENNER_AODI);
            Fragen(HOSTconst.KENNER_POI);
            // the blocks only while the host answers, so that they don't pile up on a line nobody reads
            if (Environment.TickCount - iLetzteAntwort < 1000)
                foreach (byte k in new byte[] { HOSTconst.KENNER_IDI, HOSTconst.KENNER_AIDI, HOSTconst.KENNER_SST,
                                            HOSTconst.KENNER_CAXD, HOSTconst.KENNER_CDI, HOSTconst.KENNER_PCDH })
                    Senden(k);
            Thread.Sleep(50);
        }
    }  //  Main

    static void Fragen(byte ucKenner)
    {
        lock (ucBild)
            Leitung.Write(new byte[] { ucKenner, HOSTconst.KENNER_LESEN }, 0, 2);
    }  //  Fragen

    static void Senden(byte ucKenner)
    {
        lock (ucBild)
        {
            Leitung.Write(new byte[] { ucKenner, HOSTconst.KENNER_SCHREIBEN }, 0, 2);
            Leitung.Write(ucBild[ucKenner], 0, ucBild[ucKenner].Length);
        }
    }  //  Senden

    static void Empfangen()
    {
        List<byte> Puffer = new List<byte>();
        byte[] ucLese = new byte[4096];
        int iLaenge;
        while (true)
        {
            iLaenge = Leitung.Read(ucLese, 0, ucLese.Length);
            for (int i = 0; i < iLaenge; i++)
                Puffer.Add(ucLese[i]);
            while (Puffer.Count >= 2)
            {
                iLaenge = Globals.GetLaenge(Puffer[0]);
                if (iLaenge == 0 || Puffer[1] > HOSTconst.KENNER_SCHREIBEN)
                    Puffer.Clear();
                else if (Puffer[1] == HOSTconst.KENNER_LESEN)
                {
                    Senden(Puffer[0]);
                    Puffer.RemoveRange(0, 2);
                }
                else if (Puffer.Count < 2 + iLaenge)
                    break;
                else
                {
                    iLetzteAntwort = Environment.TickCount;
                    Uebernehmen(Puffer[0], Puffer.GetRange(2, iLaenge).ToArray());
                    Puffer.RemoveRange(0, 2 + iLaenge);
                }
            }
        }
    }  //  Empfangen

    static void Uebernehmen(byte ucKenner, byte[] ucBlock)
    {
        if (ucKenner == HOSTconst.KENNER_COMM)
            Kommando(ucBlock);
        if (ucKenner != HOSTconst.KENNER_ODI && ucKenner != HOSTconst.KENNER_AODI && ucKenner != HOSTconst.KENNER_POI)
            return;
        string sName = ucKenner == HOSTconst.KENNER_ODI ? "ODI" : ucKenner == HOSTconst.KENNER_AODI ? "AODI" : "POI";
        lock (ucBild)
        {
            for (int i = 0; i < ucBlock.Length; i++)
                if (ucBild[ucKenner][i] != ucBlock[i])
                    Console.WriteLine("{0}[{1}] = 0x{2:X2}", sName, i, ucBlock[i]);
            ucBild[ucKenner] = ucBlock;
            if (ucKenner == HOSTconst.KENNER_ODI)
                ucBild[HOSTconst.KENNER_IDI] = ucBlock;
            if (ucKenner == HOSTconst.KENNER_AODI)
                ucBild[HOSTconst.KENNER_AIDI] = ucBlock;
        }
    }  //  Uebernehmen

    static void Kommando(byte[] ucComm)
    {
        byte ucKommando = ucComm[HOSTconst.POS_COM_COMMAND];
        byte ucParameter = ucComm[HOSTconst.POS_COM_D0];
        int iAdresse = ucComm[HOSTconst.POS_COM_D1] | (ucComm[HOSTconst.POS_COM_D2] << 8) | (ucComm[HOSTconst.POS_COM_D3] << 16);
        byte ucStatus = HOSTconst.HOST_STA_OK;
        if (ucKommando == HOSTconst.HOST_CMD_FIRM_UPDATE && ucParameter == HOSTconst.CMD_PAR_FORMAT)
        {
            Array.Clear(ucProgramm, 0, ucProgramm.Length);
            iProgrammEnde = 0;
        }
        else if (ucKommando == HOSTconst.HOST_CMD_FIRM_UPDATE && ucParameter == HOSTconst.CMD_PAR_JMP_PROG)
        {
            using (FileStream Datei = File.Create(sFirmwareDatei))
                Datei.Write(ucProgramm, 0, iProgrammEnde);
            Console.WriteLine("Firmware: {0} Bytes in {1}, gestartet", iProgrammEnde, sFirmwareDatei);
        }
        else if (ucKommando == HOSTconst.HOST_CMD_FLASH_WRITE)
        {
            if (ucParameter < 1 || ucParameter > HOSTconst.SIZE_COMM - 10 || iAdresse + ucParameter > ucProgramm.Length)
                ucStatus = HOSTconst.HOST_STA_NOK;
            else
            {
                Array.Copy(ucComm, 10, ucProgramm, iAdresse, ucParameter);
                iProgrammEnde = Math.Max(iProgrammEnde, iAdresse + ucParameter);
            }
        }
        else
            ucStatus = HOSTconst.HOST_STA_ERR_CMD;
        lock (ucBild)
        {
            Array.Clear(ucBild[HOSTconst.KENNER_STAT], 0, HOSTconst.SIZE_STAT);
            ucBild[HOSTconst.KENNER_STAT][HOSTconst.POS_COM_COMMAND] = ucKommando;
            ucBild[HOSTconst.KENNER_STAT][HOSTconst.POS_STA_STATUS] = ucStatus;
        }
        Senden(HOSTconst.KENNER_STAT);
    }  //  Kommando
}  //  class ASiMaster
