using System;

public class ASiFirmwareUpdate
{
    // Private Methode ComPort prüft, ob ein Ausführungsparameter "-S=COM#" bzw. "-S=USB" vorhanden ist.
    // Falls dieser Parameter nicht vorhanden oder falsch gesetzt ist, wird "false" zurückgeliefert.

    private System.String sCommandLine;
    private System.Timers.Timer Timer50ms;
    private ASiConnect.HOSTfunctions HOST;
    private System.String sDateiName;
    private System.Int32 iSprache;

    private System.Boolean ComPort()
    {
        System.Int32 iStelle;
        System.String sComm = null;

        iStelle = sCommandLine.IndexOf("-S=USB");

        // IndexOf > 0 treats a match at position 0 as absent, so each option must follow some
        // leading text such as the program name. The same holds for -S=COM, -D= and -L=.
        if (iStelle > 0)
        {
            this.HOST.SetComPort("USB");
            return true;
        }
        else
        {
            iStelle = sCommandLine.IndexOf("-S=COM");

            if (iStelle > 0)
            {
                // Den Rest der Komandozeile um ein Leerzeichen erweitern, damit die
                // Prüfroutine für die letzte Ziffer eines langen Com-Ports korrekt abläuft.

                sComm = sCommandLine.Substring(iStelle + 3) + " ";

                // sComm begins with "COM", so index 3 is the first port digit. For example,
                // "-S=COM12 -D=X" gives "COM12 -D=X ", where [3]='1', [4]='2' and [5]=' ', and the
                // port is "COM12". The first digit is '1' to '9', a second digit '0' to '9'.
                if (sComm[3] >= '1' && sComm[3] <= '9')
                {
                    // Einstellige PortNr.
                    if (sComm[4] == ' ')
                    {
                        sComm = sComm.Substring(0, 4);
                        this.HOST.SetComPort(sComm);
                        return true;
                    }
                    else if (sComm[4] >= '0' && sComm[4] <= '9')
                    {
                        // Zweistellige PortNr.
                        if (sComm[5] == ' ')
                        {
                            sComm = sComm.Substring(0, 5);
                            this.HOST.SetComPort(sComm);
                            return true;
                        }
                        else if (sComm[5] >= '1' && sComm[5] <= '9')
                        {
                            // Angegebene Com-PortNr. ist zu lang => fehlerhafter Eingabeparameter!
                            return false;
                        }
                    }
                }
            }
        }
        // Weder USB noch gültiger COM-Port gefunden.
        return false;
    }
    // Private Methode DateiName sucht nach dem Ausführungsparameter -D=xx von der Kommandozeile.
    // Falls dieser nicht vorhanden ist, so wird false zürckgliefert.

    private System.Boolean DateiName()
    {
        System.Int32 iStelle;
        System.Int32 iLaenge;
        System.Int32 count;

        iStelle = sCommandLine.IndexOf("-D=");

        if (iStelle > 0)
        {
            // A "-D=" at the very end with nothing after it counts as no file.
            if (iStelle + 3 < (iLaenge = sCommandLine.Length))
                iStelle = iStelle + 3;
            else
                return false;

            count = iStelle;

            // The file name ends at the first space, so a path containing spaces is cut short.
            while (count < iLaenge && sCommandLine[count] != ' ')
            {
                count = count + 1;
            }
            this.sDateiName = sCommandLine.Substring(iStelle, count - iStelle);

            return true;
        }
        else
            return false;
    }
    // Private Methode TestSprache sucht nach den Ausführungsparametern -L=DE bzw. -L=EN von der Kommandozeile.
    // Falls dieser Parameter nicht vorhanden ist, so wird false zürckgliefert.

    private System.Boolean TestSprache()
    {
        // German is checked first, so it wins if both language options appear.
        if (sCommandLine.IndexOf("-L=DE") > 0)
        {
            this.iSprache = 0;
            return true;
        }
        else if (sCommandLine.IndexOf("-L=EN") > 0)
        {
            this.iSprache = 1;
            return true;
        }
        else
        {
            return false;
        }

    }
    // Private Methode Timer50msTick wird alle 50ms aufgerufen und führt dann die zyklische Methode DataExchange des 
    // Seriellen Dienstes aus.

    private void Timer50msTick(System.Object source, System.Timers.ElapsedEventArgs e)
    {
        this.HOST.DataExchange(0u);
    }
    // Programmstart: das Ergebnis von StartUpdate ist der Exitcode.

    [System.STAThread]
    public static System.Int32 Main()
    {
        return new ASiFirmwareUpdate().StartUpdate(System.Environment.CommandLine);
    }
    public ASiFirmwareUpdate()
    {
        this.HOST = new ASiConnect.HOSTfunctions();
    }
    // Hauptprogramm zum Update der ASi-Firmware

    public Int32 StartUpdate(System.String KommandoZeile)
    {

        // Uppercasing makes the options case-insensitive, but it also uppercases the file name
        // passed to UpdateFirmware.
        this.sCommandLine = KommandoZeile.ToUpper();

        if (!this.ComPort())
        {
            // Return code 1 means no usable -S option. Other codes come from UpdateFirmware.
            return ASiConnect.HOSTconst.FIRM_UPDATE_ERROR_COM;
        }

        if (!this.DateiName())
        {
            this.sDateiName = "";
        }

        if (!this.TestSprache())
        {
            this.iSprache = 0;	// Initialisierung mit Deutsch.
        }

        // The timer runs every 50 ms on thread-pool threads during the
        // blocking UpdateFirmware call, so DataExchange can run concurrently with it. The timer is
        // disposed once the dialog has closed.
        this.Timer50ms = new System.Timers.Timer(50);
        // The timer is enabled before the handler is attached, so any tick before that point calls
        // nothing.
        this.Timer50ms.Enabled = true;
        this.Timer50ms.AutoReset = true;
        this.Timer50ms.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer50msTick);

        // An empty name selects the overload without a file.
        Int32 iErgebnis;
        if (this.sDateiName != "")
        {
            iErgebnis = this.HOST.UpdateFirmware(this.iSprache, this.sDateiName);
        }
        else
        {
            iErgebnis = this.HOST.UpdateFirmware(this.iSprache);
        }
        this.Timer50ms.Dispose();
        return iErgebnis;
    }
}
