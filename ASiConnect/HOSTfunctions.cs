/*
 * Connects the host to a device over USB or a COM serial port, stores the port settings and
 * connection status, and keeps two byte ring buffers: one for outgoing bytes and one for incoming
 * telegram bytes. It also maps slave addresses and data types onto the shared data tables in
 * Globals. A 100 ms timer only raises a flag. DataExchange, called repeatedly with a data mode,
 * uses that flag to call UsbInit or SerialComInit at most once per tick while not connected; once
 * connected, it exchanges bytes and, in normal mode, calls ReadTele. GetSlaveData leaves its
 * outcome in Globals.SlaveDataStatus for a later GetSlaveDataStatus call, and the single firmware
 * dialog built in the constructor is shown modally by UpdateFirmware and advanced by DataExchange
 * while visible.
 */
using System.Timers;
using System.IO.Ports;
using System.Windows.Forms;
using System.Data;

namespace ASiConnect
{
    public partial class HOSTfunctions
    {
        /// <summary>
        /// Ring size for outgoing bytes; the indices wrap at this value, so the extra array slot
        /// from the +1 allocation is never written by the put methods.
        /// </summary>
        static int TELE_SEND_FIFO_MAX = 1024;
        /// <summary>
        /// Static initializers run in textual order, so this copies 1024 only because
        /// TELE_SEND_FIFO_MAX is declared above it; swapping the two lines would make the receive
        /// size 0.
        /// </summary>
        static int TELE_EMPF_FIFO_MAX = TELE_SEND_FIFO_MAX;
        private string sComPortName;
        private int iComPortBaudrate;
        private string sComPortIP;
        /// <summary>
        /// DataExchange compares this with COM_PORT_CONNECT using "&lt;", so any status below
        /// CONNECT makes it retry initialization on the next timer tick.
        /// </summary>
        private int iComPortStatus;
        private byte[] ucComPortSendPuf;
        /// <summary>
        /// Write index of the send ring, kept in 0..TELE_SEND_FIFO_MAX; it may sit at the maximum
        /// until the next put wraps it to 0.
        /// </summary>
        private uint uiComPortSendInZeig;
        /// <summary>
        /// Read index of the send ring; the byte count is the distance from here to the write
        /// index, taken around the ring.
        /// </summary>
        private uint uiComPortSendOutZeig;
        private byte[] ucComPortEmpfPuf;
        /// <summary>
        /// Write and read indices of the receive ring, kept by the same lazy-wrap rule as the send
        /// indices.
        /// </summary>
        private uint uiComPortEmpfInZeig;
        private uint uiComPortEmpfOutZeig;

        private SerialPort SerialComPort;
        private System.Timers.Timer Timer100ms;
        /// <summary>
        /// Set by the thread-pool timer every 100 ms and cleared by DataExchange after an init
        /// attempt, which limits reconnect attempts to one per tick.
        /// </summary>
        private bool TimerSerialTick;
        /// <summary>
        /// Last mode passed to DataExchange; GetDataMode reports it and it decides whether ReadTele
        /// runs.
        /// </summary>
        private uint DataModeAktuell;
        /// <summary>
        /// Lock object taken with TryEnter by DataExchange only.
        /// </summary>
        private object DataExchangeSperre = new object();

        /// <summary>
        /// One dialog instance for the object's lifetime; both UpdateFirmware overloads reconfigure
        /// and reshow it.
        /// </summary>
        private FirmwareUpdate FirmwareUpdateMenue;
        private string FirmwareDateiName;

        public HOSTfunctions()
        {
            
            sComPortName = "KEINE";
            iComPortStatus = HOSTconst.COM_PORT_KEINE;
            Globals.ConnectStatus = HOSTconst.COM_PORT_KEINE;
            // Both rings start empty, because equal read and write indices count as zero bytes.
            ucComPortSendPuf = new byte[TELE_SEND_FIFO_MAX + 1];
            uiComPortSendInZeig = 0;
            uiComPortSendOutZeig = 0;
            ucComPortEmpfPuf = new byte[TELE_EMPF_FIFO_MAX + 1];
            uiComPortEmpfOutZeig = 0;
            uiComPortEmpfInZeig = 0;
            SerialComPort = new SerialPort();
            // The later assignment replaces "KEINE", so a new object starts on the USB transport
            // at 38400 baud.
            sComPortName = "USB";
            iComPortBaudrate = 38400;
            sComPortIP = "192.168.0.1";
            // The timer starts at once and repeats; Elapsed runs on a thread-pool thread and only
            // sets TimerSerialTick, so the port work stays inside DataExchange.
            Timer100ms = new System.Timers.Timer(100);
            Timer100ms.Enabled = true;
            Timer100ms.AutoReset = true;
            Timer100ms.Elapsed += new ElapsedEventHandler(Timer100msTick);
            // The dialog receives this object so it can reach the host functions while an update
            // runs.
            FirmwareUpdateMenue = new FirmwareUpdate(this);
        }  //  HostFunctions

        public void SetComPort(string sSchnittstelle)
        {
            // An open link is marked disconnected before the name changes, so DataExchange sets up
            // the new port instead of exchanging data with the old one.
            if (iComPortStatus == HOSTconst.COM_PORT_CONNECT)
                Disconnect();
            sComPortName = sSchnittstelle;
        }  //  SetComPort

        public void SetComPortBaudrate(int iBaudrate)
        {
            iComPortBaudrate = iBaudrate;
        }  //  SetComPortBaudrate

        public void SetComPortIP(string sIPadresse)
        {
            sComPortIP = sIPadresse;
        }  //  SetComPortIP

        public string GetActiveComPort()
        {
            string result;
            result = sComPortName;
            return result;
        }  //  GetActiveComPort

        public int GetComPortBaudrate()
        {
            int result;
            result = iComPortBaudrate;
            return result;
        }  //  GetComPortBaudrate

        public int GetComPortStatus()
        {
            int result;
            result = iComPortStatus;
            return result;
        }  //  GetComPortStatus

        /// <summary>
        /// Changes only the status value; the next DataExchange call then takes the init branch for
        /// the current port name.
        /// </summary>
        public void Disconnect()
        {   
            // Verbindung wurde unterbrochen
            iComPortStatus = HOSTconst.COM_PORT_KEINE;
        }  //  Disconnect

        public int GetDataStatus()
        {
            int result = 0;
            return result;
        }  //  GetDataStatus

        /// <summary>
        /// Meant to be called periodically by the caller. The port name picks the transport: "USB"
        /// uses the USB routines, a name beginning with "COM" uses the serial routines. While not
        /// connected, an init runs only when a timer tick is pending. While connected, data is
        /// exchanged, and telegrams are parsed only in DATA_MODE_NORMAL.
        /// </summary>
        public void DataExchange(uint DataMode)
        {
            // A timer calls again while the last call still runs; that call is skipped, so
            // that no two threads work on the FIFOs at once.
            if (!System.Threading.Monitor.TryEnter(DataExchangeSperre))
                return;
            try
            {
                // Stored before any branch, so GetDataMode reports the requested mode even when
                // the port is not connected.
                DataModeAktuell = DataMode;
                // While the firmware dialog is open, its progress is driven from here, so the
                // update only advances as long as DataExchange keeps being called.
                if (FirmwareUpdateMenue.Visible == true)
                    FirmwareUpdateMenue.UpdateTimerTick();
                if (sComPortName == "USB")
                {
                    if (iComPortStatus < HOSTconst.COM_PORT_CONNECT)
                    {
                        // Without a pending tick the call does nothing, so a device that fails to
                        // connect is retried at most every 100 ms and not on every call.
                        if (TimerSerialTick == true)
                        {
                            UsbInit();
                            // The flag is cleared whether or not the init succeeded; the next
                            // attempt waits for the next timer tick.
                            TimerSerialTick = false;
                        }
                    }
                    else
                    {
                        // The exchange runs in every mode; only the parsing of received telegrams
                        // depends on the mode.
                        UsbDataExchange();
                        if (DataModeAktuell == HOSTconst.DATA_MODE_NORMAL)
                            ReadTele();
                    }
                }
                else
                {   // serielle Schnittstelle aktiv
                    // Any name that is neither "USB" nor starts with "COM" drops the status to
                    // none and opens nothing.
                    if (sComPortName.Substring(0, 3) == "COM")
                    {
                        if (iComPortStatus < HOSTconst.COM_PORT_CONNECT)
                        {
                            if (TimerSerialTick == true)
                            {
                                SerialComInit();
                                TimerSerialTick = false;
                            }
                        }
                        else
                        {
                            SerialDataExchange();
                            if (DataModeAktuell == HOSTconst.DATA_MODE_NORMAL)
                                ReadTele();
                        }
                    }
                    else
                        iComPortStatus = HOSTconst.COM_PORT_KEINE;
                }
            }
            finally
            {
                // Releasing in finally means an exception in an init or exchange routine still
                // frees the lock; otherwise every later call would fail TryEnter and return at
                // once.
                System.Threading.Monitor.Exit(DataExchangeSperre);
            }
        }  //  DataExchange

        public int GetDataMode()
        {
            int result;
            result = (int)DataModeAktuell;
            return result;
        }  //  GetDataMode

        /// <summary>
        /// Bit 0x20 marks a B slave. The low five bits are doubled and B slaves get +1, so A and B
        /// slaves with the same number sit next to each other. For example, address 0x25 gives
        /// 5*2+1 = 11 and address 5 gives 10.
        /// </summary>
        public uint GetSlaveIndex(uint ucSlaveAdresse)
        {   // Eingangsdaten nach Ausgangsdaten
            uint result;
	        if ((ucSlaveAdresse & 0x20) != 0)
                result = ((ucSlaveAdresse & 0x1F) * 2) + 1;
	        else
		        result = ((ucSlaveAdresse & 0x1F) * 2) + 0;
	        return result;
        }  //  GetSlaveIndex

        public byte GetSlaveIndex(byte ucSlaveAdresse)
        {   // Eingangsdaten nach Ausgangsdaten
            byte result;
	        if ((ucSlaveAdresse & 0x20) != 0)
                result = (byte)(((ucSlaveAdresse & 0x1F) * 2) + 1);
            else
                result = (byte)(((ucSlaveAdresse & 0x1F) * 2) + 0);
            return result;
        }  //  GetSlaveIndex

        /// <summary>
        /// Reverses GetSlaveIndex. Bit 0 selects B (+32), and mask 0x3E keeps the pair number, so
        /// index 11 gives (10&gt;&gt;1)+32 = 37 and index 10 gives 5. Indices above 63 fold back
        /// into 0..63.
        /// </summary>
        public uint GetSlaveAdresse(uint ucSlaveIndex)
        {   // Eingangsdaten in Ausgangsdaten / 2 (Division durch 2 ist immer ohne Rest)
	        uint result;
            if ((ucSlaveIndex & 0x01) != 0)
                result = ((ucSlaveIndex & 0x3E) >> 1) + 32;
	        else
		        result = ((ucSlaveIndex & 0x3E) >> 1);
            return result;
        }  //  GetSlaveAdresse

        /// <summary>
        /// Byte form of the same mapping; results stay within 0..63, so the byte cast cannot
        /// overflow.
        /// </summary>
        public byte GetSlaveAdresse(byte ucSlaveIndex)
        {   // Eingangsdaten in Ausgangsdaten / 2 (Division durch 2 ist immer ohne Rest)
            byte result;
            if ((ucSlaveIndex & 0x01) != 0)
                result = (byte)(((ucSlaveIndex & 0x3E) >> 1) + 32);
	        else
                result = (byte)(((ucSlaveIndex & 0x3E) >> 1));
            return result;
        }  //  GetSlaveAdresse

        public uint GetSlaveDataStatus()
        {
            uint result;
            result = Globals.SlaveDataStatus;
            return result;
        }  //  GetSlaveDataStatus

        /// <summary>
        /// Selects a table and index from the data type and slave address. It returns the value and
        /// writes the status into Globals.SlaveDataStatus, so a caller must read GetSlaveDataStatus
        /// right after this call and before the next one. Unknown types and channels return 0 with
        /// an error status.
        /// </summary>
        public ulong GetSlaveData(byte ucDatenArt, byte ucSlaveAdresse, byte ucKanalNr)
        {   // Slave-I/O-Modus = DatenArt
            ulong result;
            uint uiIndex = 0;
            uint uiStatus = HOSTconst.SLAVE_DATEN_OK;
            uint uiAnalogInfo1;
            switch (ucDatenArt)
            {
                // One IDI byte holds the four input bits of both slaves with the same number: the
                // A slave in the low nibble and the B slave in the high nibble. So 0x23 returns
                // the upper nibble of byte 3.
                case 3:
                    // Master-Eingangsdatenbits
                    if ((ucSlaveAdresse & 0x20) != 0)
                        result = (ulong)(GetData(HOSTconst.KENNER_IDI, (byte)(ucSlaveAdresse & 0x1F)) >> 4);
                    else
                        result = (ulong)(GetData(HOSTconst.KENNER_IDI, (byte)(ucSlaveAdresse & 0x1F)) & 0x0F);
                    break;
                // Same nibble split as type 3, taken from the ODI table.
                case 4:
                    // Master-Ausgangsdatenbits
                    if ((ucSlaveAdresse & 0x20) != 0)
                        result = (ulong)(GetData(HOSTconst.KENNER_ODI, (byte)(ucSlaveAdresse & 0x1F)) >> 4);
                    else
                        result = (ulong)(GetData(HOSTconst.KENNER_ODI, (byte)(ucSlaveAdresse & 0x1F)) & 0x0F);
                    break;
                // Uses the GetSlaveIndex layout, one SST entry per slave, so A and B slaves
                // alternate.
                case 9:
                    // Slavedatenbits
                    if ((ucSlaveAdresse & 0x20) != 0)
                        uiIndex = (((uint)ucSlaveAdresse & 0x1F) * 2) + 1;
                    else
                        uiIndex = (((uint)ucSlaveAdresse & 0x1F) * 2) + 0;
                    result = GetData(HOSTconst.KENNER_SST, (byte)uiIndex);
                    break;
                case 11:
                    // Analogwert des Slaves
                    // Channel 0 is addressed with a Slave2Analog factor of 8, channels 1 to 4 are
                    // the four bytes from a factor of 4. Channel numbers above 4 return 0 with status 2.
                    switch (ucKanalNr)
                    {
                        // Eingangsslaves
                        case 0:
                            result = GetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveAdresse, 8));
                            break;
                        case 1:
                            result = GetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveAdresse, 4));
                            break;
                        case 2:
                            result = GetData(HOSTconst.KENNER_AIDI, (byte)(Globals.Slave2Analog(ucSlaveAdresse, 4) + 1));
                            break;
                        case 3:
                            result = GetData(HOSTconst.KENNER_AIDI, (byte)(Globals.Slave2Analog(ucSlaveAdresse, 4) + 2));
                            break;
                        case 4:
                            result = GetData(HOSTconst.KENNER_AIDI, (byte)(Globals.Slave2Analog(ucSlaveAdresse, 4) + 3));
                            break;
                        default:
                            result = 0;
                            uiStatus = HOSTconst.SLAVE_DATEN_FEHL_KANAL;
                            break;
                    }
                    // The value is still returned when the check fails; only the status shows that
                    // bits 0x700 of the info word were zero.
                    if (uiStatus == HOSTconst.SLAVE_DATEN_OK)
                    {   // überprüfe ob Analogwert gültig ist
                        uiAnalogInfo1 = ((uint)Globals.GetData(HOSTconst.KENNER_CAXD, (byte)Globals.Slave2Analog(ucSlaveAdresse, 2), 2) & 0xFFFF);
                        if ((uiAnalogInfo1 & 0x700) == 0)
                            uiStatus = HOSTconst.SLAVE_DATEN_FEHL_CTTX;   // Analogwert ungültig
                    }
                    break;
                // Channel selection as in type 11, but on AODI and without the analog info check,
                // so the status stays OK for channels 0 to 4.
                case 12:
                    // Analogausgang des Slaves
                    switch (ucKanalNr)
                    {
                        case 0:
                            result = GetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveAdresse, 8));
                            break;
                        case 1:
                            result = GetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveAdresse, 4));
                            break;
                        case 2:
                            result = GetData(HOSTconst.KENNER_AODI, (byte)(Globals.Slave2Analog(ucSlaveAdresse, 4) + 1));
                            break;
                        case 3:
                            result = GetData(HOSTconst.KENNER_AODI, (byte)(Globals.Slave2Analog(ucSlaveAdresse, 4) + 2));
                            break;
                        case 4:
                            result = GetData(HOSTconst.KENNER_AODI, (byte)(Globals.Slave2Analog(ucSlaveAdresse, 4) + 3));
                            break;
                        default:
                            result = 0;
                            uiStatus = HOSTconst.SLAVE_DATEN_FEHL_KANAL;
                            break;
                    }
                    break;
                // Returns the raw two-byte info word that types 11 and 12 and SetSlaveData test
                // for width.
                case 13:
                    // AnalogInfo des Slaves
                    result = Globals.GetData(HOSTconst.KENNER_CAXD, (byte)Globals.Slave2Analog(ucSlaveAdresse, 2), 2);
                    break;
                // CDI holds two bytes per slave and four per slave number. A slaves start at
                // number*4 and B slaves at number*4+2. For example, 0x21 reads bytes 6 and 7.
                case 19:
                    // Slavestatus
                    if ((ucSlaveAdresse & 0x20) != 0)
                        uiIndex = (((uint)ucSlaveAdresse & 0x1F) * 4) + 2;
                    else
                        uiIndex = (((uint)ucSlaveAdresse & 0x1F) * 4) + 0;
                    // Little-endian combine: the first byte is the low byte and the second is
                    // shifted up by 8.
                    result = (ulong)(GetData(HOSTconst.KENNER_CDI, (byte)uiIndex) + (GetData(HOSTconst.KENNER_CDI, (byte)(uiIndex + 1)) << 8));
                    break;
                // Two-byte PCDH word, located by the same Slave2Analog(…, 2) index as the analog
                // info word.
                case 21:
                    result = Globals.GetData(HOSTconst.KENNER_PCDH, (byte)Globals.Slave2Analog(ucSlaveAdresse, 2), 2);
                    break;
                default:
                    // ungültiger Datentyp
                    result = 0;
                    uiStatus = HOSTconst.SLAVE_DATEN_FEHL_KENNUNG;
                    break;
            }
            // Written once for every data type, so each call replaces the status of the previous
            // one.
            Globals.SlaveDataStatus = uiStatus;
            return result;
        }  //  GetSlaveData

        /// <summary>
        /// Channel 0 is passed, which matters only for types 11 and 12.
        /// </summary>
        public ulong GetSlaveData(byte ucDatenArt, byte ucSlaveAdresse)
        {   // Slave-I/O-Modus = Datenart
            ulong result;
            result = GetSlaveData(ucDatenArt, ucSlaveAdresse, 0);
            return result;
        }  //  GetSlaveData

        /// <summary>
        /// Returns 0 for a valid write, 1 for an unknown data type and 3 for types 11 and 12 when
        /// the analog info word is zero.
        /// </summary>
        public int SetSlaveData(byte ucDatenArt, byte ucSlaveNr, ulong ulSlaveDatum)
        {
            uint uiIndex;
            uint uiAnalogInfo;
            uint uiTemp1;
            int result = HOSTconst.SLAVE_DATEN_OK;
            switch (ucDatenArt)
            {
                // Read-modify-write of the shared ODI byte, so the partner slave's nibble is kept.
                // For example, for slave 0x22 with datum 9 and a stored byte 0x35, the low nibble
                // 5 is kept and 0x95 is written to byte 2. Only the low four bits of the datum are
                // used.
                case 4:
                    // Master-Ausgangsdatenbits
                    uiIndex = (uint)(ucSlaveNr & 0x1F);
                    if ((ucSlaveNr & 0x20) != 0)
                    {
                        uiTemp1 = (GetData(HOSTconst.KENNER_ODI, (byte)uiIndex) & 0xFu);
                        uiTemp1 = (uint)(uiTemp1 | ((ulSlaveDatum & 0xF) << 4));
                    }
                    else
                    {
                        uiTemp1 = (GetData(HOSTconst.KENNER_ODI, (byte)uiIndex) & 0xF0u);
                        uiTemp1 = (uint)(uiTemp1 | (ulSlaveDatum & 0xF));
                    }
                    SetData(HOSTconst.KENNER_ODI, (byte)uiIndex, (byte)(uiTemp1 & 0xFF));
                    break;
                // Bits 0x700 of the analog info word give the input value width. 0x100 writes one
                // byte, and 0x200 to 0x500 write 2, 4, 6 or 8 bytes through Globals.SetData.
                case 11:
                    uiAnalogInfo = ((uint)Globals.GetData(HOSTconst.KENNER_CAXD, (byte)Globals.Slave2Analog(ucSlaveNr, 2), 2) & 0xFFFF);
                    if (uiAnalogInfo != 0)
                    {
                        uiTemp1 = uiAnalogInfo & 0x700;
                        switch (uiTemp1)
                        {
                            // 1-Bytewert
                            case 0x100:
                                SetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), (byte)(ulSlaveDatum & 0xFF));
                                break;
                            // 1-Wortwert
                            case 0x200:
                                Globals.SetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 2, ulSlaveDatum);
                                break;
                            // 2-Wortwert
                            case 0x300:
                                Globals.SetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 4, ulSlaveDatum);
                                break;
                            // 3-Wortwert
                            case 0x400:
                                Globals.SetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 6, ulSlaveDatum);
                                break;
                            // 4-Wortwert
                            case 0x500:
                                Globals.SetData(HOSTconst.KENNER_AIDI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 8, ulSlaveDatum);
                                break;
                            // Any other width writes nothing, yet the result remains OK because
                            // only a zero info word returns an error.
                            default:
                                // keine bekannten Daten (DummyModul)
                                break;
                        }
                    }
                    else
                    {
                        // A zero info word ends the call at once, and nothing is written.
                        result = HOSTconst.SLAVE_DATEN_FEHL_CTTX;
                        return result;
                    }
                    break;
                // Same scheme as type 11, but the output width sits in bits 0x7000 and the target
                // table is AODI.
                case 12:
                    uiAnalogInfo = ((uint)Globals.GetData(HOSTconst.KENNER_CAXD, (byte)Globals.Slave2Analog(ucSlaveNr, 2), 2) & 0xFFFF);
                    if (uiAnalogInfo != 0)
                    {
                        uiTemp1 = uiAnalogInfo & 0x7000;
                        switch (uiTemp1)
                        {
                            // 1-Bytewert
                            case 0x1000:
                                SetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), (byte)(ulSlaveDatum & 0xFF));
                                break;
                            // 1-Wortwert
                            case 0x2000:
                                Globals.SetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 2, ulSlaveDatum);
                                break;
                            // 2-Wortwert
                            case 0x3000:
                                Globals.SetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 4, ulSlaveDatum);
                                break;
                            // 3-Wortwert
                            case 0x4000:
                                Globals.SetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 6, ulSlaveDatum);
                                break;
                            // 4-Wortwert
                            case 0x5000:
                                Globals.SetData(HOSTconst.KENNER_AODI, (byte)Globals.Slave2Analog(ucSlaveNr, 4), 8, ulSlaveDatum);
                                break;
                            default:
                                // keine bekannten Daten (DummyModul)
                                break;
                        }
                    }
                    else
                    {
                        result = HOSTconst.SLAVE_DATEN_FEHL_CTTX;
                        return result;
                    }
                    break;
                // Same nibble read-modify-write as type 4, applied to the POI table.
                case 16:
                    // Slave-Ausgang
                    uiIndex = (uint)(ucSlaveNr & 0x1F);
                    if ((ucSlaveNr & 0x20) != 0)
                    {
                        uiTemp1 = (GetData(HOSTconst.KENNER_POI, (byte)uiIndex) & 0xFu);
                        uiTemp1 = (uint)(uiTemp1 | ((ulSlaveDatum & 0xF) << 4));
                    }
                    else
                    {
                        uiTemp1 = (GetData(HOSTconst.KENNER_POI, (byte)uiIndex) & 0xF0u);
                        uiTemp1 = (uint)(uiTemp1 | (ulSlaveDatum & 0xF));
                    }
                    SetData(HOSTconst.KENNER_POI, (byte)uiIndex, (byte)(uiTemp1 & 0xFF));
                    break;
                default:
                    // The index is unused here; only the error result matters.
                    uiIndex = 0;
                    result = HOSTconst.SLAVE_DATEN_FEHL_KENNUNG;
                    break;
            }
            return result;
        }  //  SetSlaveData

        /// <summary>
        /// All or nothing. If the send FIFO lacks room for the whole block, nothing is queued and
        /// the result is false, so a telegram is never split. One byte stays free, as a full ring
        /// would read as empty.
        /// </summary>
        public bool SendRawData(byte[] ucSendDaten, uint uiDatenLaenge)
        {
            uint index;
	        bool bErg;
	        // The comparison is ">=", so a block equal to the free space is refused too. With 10
	        // bytes free, at most 9 are accepted.
	        if (uiDatenLaenge >= GetSendFiFoFree())
                bErg = false;
	        else
	        {
		        // Room for the whole block was checked above, so the single-byte put can skip its
		        // own capacity check.
		        for (index = 0; index < uiDatenLaenge;index++)
                    PutSendFiFo(ucSendDaten[index]);
		        bErg = true;
	        }
	        return bErg;
        }  //  SendRawData

        /// <summary>
        /// Takes one byte from the receive ring into the caller's pointer. The result is false and
        /// the pointer is left untouched when the ring is empty.
        /// </summary>
        public unsafe bool ReadRawData(byte* ucDatum)
        {
            bool bErg;
	        // Checking first is required, because GetEmpfFiFo does not test for an empty ring.
	        if (GetEmpfFiFoIn() > 0)
	        {
                GetEmpfFiFo(ucDatum);
                bErg = true;
	        }
	        else
		        bErg = false;
            return bErg;

        }  //  ReadRawData

        /// <summary>
        /// Resetting both indices to 0 counts the ring as empty and drops every unread byte.
        /// </summary>
        public void FlushEmpfFiFo()
        {   //  FlushEmpfFiFo von HOSTfunctions
            uiComPortEmpfOutZeig = 0;
            uiComPortEmpfInZeig = 0;
        }  //  FlushEmpfFiFo

        public void InfoMenue()
        {
            MessageBox.Show("  ASi-Commander \n\r   (c) Northwind Controls", "ASi-Commander", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }  //  InfoMenue

        /// <summary>
        /// Mode 1 passes the given file name. ShowDialog is modal, so the call blocks until the
        /// dialog closes, and the return code is read only after that.
        /// </summary>
        public int UpdateFirmware(int Sprache, string sDateiname)
        {
            int result;
            //  UpdateFirmWare
            FirmwareUpdateMenue.SetFirmwareSprache(Sprache);
            FirmwareUpdateMenue.SetFirmwareDateiName(sDateiname);
            FirmwareUpdateMenue.SetFirmwareMenueMode(1);
            FirmwareUpdateMenue.ShowDialog();
            result = FirmwareUpdateMenue.GetFirmwareReturnCode();
            return result;
        }  // UpdateFirmWare

        /// <summary>
        /// Mode 0 with an empty file name opens the dialog in menu mode.
        /// </summary>
        public int UpdateFirmware(int Sprache)
        {
            int result;
            //  UpdateFirmWareMenuemodus
            FirmwareUpdateMenue.SetFirmwareSprache(Sprache);
            FirmwareUpdateMenue.SetFirmwareDateiName("");
            FirmwareUpdateMenue.SetFirmwareMenueMode(0);
            FirmwareUpdateMenue.ShowDialog();
            result = FirmwareUpdateMenue.GetFirmwareReturnCode();
            return result;
        }  //  UpdateFirmwareMenuemodus

        /// <summary>
        /// True while the dialog is open; this is the same test DataExchange uses to drive the
        /// dialog's timer step.
        /// </summary>
        public bool UpdateFirmwareActive()
        {
            bool result;
            //  UpdateFirmWareActive
            result = FirmwareUpdateMenue.Visible;
            return result;
        }  //  UpdateFirmWareActive

        /// <summary>
        /// Resets both send indices, which drops every queued byte.
        /// </summary>
        private void FlushSendFiFo()
        {   //  FlushSendFiFo von HOSTfunctions
            uiComPortSendOutZeig = 0;
            uiComPortSendInZeig = 0;
        }  //  FlushSendFiFo

        /// <summary>
        /// Bytes waiting in the send ring. When the write index has wrapped below the read index,
        /// the count goes around the end: with read at 1000 and write at 10, 1024 - 990 = 34, that
        /// is 24 bytes up to the end plus 10 from the start.
        /// </summary>
        public uint GetSendFiFoIn()
        {   //  GetSendFiFoIn von HOSTfunctions
            uint result;
            if (uiComPortSendOutZeig <= uiComPortSendInZeig)
                result = uiComPortSendInZeig - uiComPortSendOutZeig;
            else
                result = (uint)TELE_SEND_FIFO_MAX - (uiComPortSendOutZeig - uiComPortSendInZeig);
            return result;
        }  //  GetSendFiFoIn

        /// <summary>
        /// Complement of GetSendFiFoIn: free = TELE_SEND_FIFO_MAX minus the bytes waiting. With
        /// read at 1000 and write at 10, 990 bytes are free.
        /// </summary>
        private uint GetSendFiFoFree()
        {   //  GetSendFiFoFree von HOSTfunctions
            uint result;
            if (uiComPortSendOutZeig <= uiComPortSendInZeig)
                result = (uint)TELE_SEND_FIFO_MAX - (uiComPortSendInZeig - uiComPortSendOutZeig);
            else
                result = uiComPortSendOutZeig - uiComPortSendInZeig;
            return result;
        }  //  GetSendFiFoFree

        /// <summary>
        /// Wraps before writing, so an index left at the maximum by the previous put is reset to 0.
        /// The ring is not checked for room here.
        /// </summary>
        private void PutSendFiFo(byte Datum)
        {   //  PutSendFiFo(char Datum) von HOSTfunctions
            if (uiComPortSendInZeig >= TELE_SEND_FIFO_MAX)
                uiComPortSendInZeig = 0;
            ucComPortSendPuf[uiComPortSendInZeig] = Datum;
            uiComPortSendInZeig++;
        }  //  PutSendFiFo

        /// <summary>
        /// Block form of the single-byte put, with the same wrap rule; the caller must have checked
        /// GetSendFiFoFree.
        /// </summary>
        private void PutSendFiFo(byte[] ucSendDaten, uint uiSendLaenge)
        {   //  PutSendFiFo(char * ucSendDaten, unsigned int uiSendLaenge) von HOSTfunctions
            uint index = 0;
            while (uiSendLaenge-- != 0)
            {
                if (uiComPortSendInZeig >= TELE_SEND_FIFO_MAX)
                    uiComPortSendInZeig = 0;
                ucComPortSendPuf[uiComPortSendInZeig] = ucSendDaten[index];
                uiComPortSendInZeig++;
                index++;
            }
        }  //  PutSendFiFo

        /// <summary>
        /// Copies uiSendLaenge bytes out and advances the read index. The caller must not ask for
        /// more than GetSendFiFoIn reports, and the pointer must cover uiSendLaenge bytes.
        /// </summary>
        private unsafe void GetSendFiFo(byte* ucSendDaten, uint uiSendLaenge)
        {   //  GetSendFiFo von HOSTfunctions
            uint index = 0;
            while (uiSendLaenge-- != 0)
            {
                if (uiComPortSendOutZeig >= TELE_SEND_FIFO_MAX)
                    uiComPortSendOutZeig = 0;
                ucSendDaten[index] = ucComPortSendPuf[uiComPortSendOutZeig];
                index++;
                uiComPortSendOutZeig++;
            }
        }  //  GetSendFiFo

        /// <summary>
        /// Array form of the same removal; the array must hold at least uiSendLaenge bytes.
        /// </summary>
        private void GetSendFiFo(byte[] ucSendDaten, uint uiSendLaenge)
        {   //  GetSendFiFo von HOSTfunctions
            uint index = 0;
            while (uiSendLaenge-- != 0)
            {
                if (uiComPortSendOutZeig >= TELE_SEND_FIFO_MAX)
                    uiComPortSendOutZeig = 0;
                ucSendDaten[index] = ucComPortSendPuf[uiComPortSendOutZeig];
                index++;
                uiComPortSendOutZeig++;
            }
        }  //  GetSendFiFo

        /// <summary>
        /// Bytes waiting in the receive ring, counted around the end the same way as in
        /// GetSendFiFoIn.
        /// </summary>
        private uint GetEmpfFiFoIn()
        {   //  GetEmpfFiFoIn von HOSTfunctions
            uint result;
            if (uiComPortEmpfOutZeig <= uiComPortEmpfInZeig)
                result = uiComPortEmpfInZeig - uiComPortEmpfOutZeig;
            else
                result = (uint)TELE_EMPF_FIFO_MAX - (uiComPortEmpfOutZeig - uiComPortEmpfInZeig);
            return result;
        }  //  GetEmpfFiFoIn

        /// <summary>
        /// Room left in the receive ring, which is TELE_EMPF_FIFO_MAX minus GetEmpfFiFoIn.
        /// </summary>
        private uint GetEmpfFiFoFree()
        {   //  GetEmpfFiFoFree von HOSTfunctions
            uint result;
            if (uiComPortEmpfOutZeig <= uiComPortEmpfInZeig)
                result = (uint)TELE_EMPF_FIFO_MAX - (uiComPortEmpfInZeig - uiComPortEmpfOutZeig);
            else
                result = uiComPortEmpfOutZeig - uiComPortEmpfInZeig;
            return result;
        }  //  GetEmpfFiFoFree

        /// <summary>
        /// Appends received bytes with the lazy wrap. The ring is not checked for room, so the
        /// caller must limit the length to GetEmpfFiFoFree.
        /// </summary>
        private unsafe void PutEmpfFiFo(byte* ucEmpfDaten, uint uiEmpfLaenge)
        {   //  PutEmpfFiFo(char * ucEmpfDaten, unsigned int uiSendLaenge) von HOSTfunctions
            uint index = 0;
            while (uiEmpfLaenge-- != 0)
            {
                if (uiComPortEmpfInZeig >= TELE_EMPF_FIFO_MAX)
                    uiComPortEmpfInZeig = 0;
                ucComPortEmpfPuf[uiComPortEmpfInZeig] = ucEmpfDaten[index];
                uiComPortEmpfInZeig++;
                index++;
            }
        }  //  PutEmpfFiFo

        /// <summary>
        /// Array form of the same append.
        /// </summary>
        private void PutEmpfFiFo(byte[] ucEmpfDaten, uint uiEmpfLaenge)
        {   //  PutEmpfFiFo(char * ucEmpfDaten, unsigned int uiSendLaenge) von HOSTfunctions
            uint index = 0;
            while (uiEmpfLaenge-- != 0)
            {
                if (uiComPortEmpfInZeig >= TELE_EMPF_FIFO_MAX)
                    uiComPortEmpfInZeig = 0;
                ucComPortEmpfPuf[uiComPortEmpfInZeig] = ucEmpfDaten[index];
                uiComPortEmpfInZeig++;
                index++;
            }
        }  //  PutEmpfFiFo

        /// <summary>
        /// Removes exactly one byte. The ring is not checked for content, which is why ReadRawData
        /// tests GetEmpfFiFoIn first.
        /// </summary>
        private unsafe void GetEmpfFiFo(byte* ucEmpfDaten)
        {   //  GetEmpfFiFo(unsigned char * ucEmpfDaten) von HOSTfunctions
            if (uiComPortEmpfOutZeig >= TELE_EMPF_FIFO_MAX)
                uiComPortEmpfOutZeig = 0;
            *ucEmpfDaten = ucComPortEmpfPuf[uiComPortEmpfOutZeig];
            uiComPortEmpfOutZeig++;
        }  //  GetEmpfFiFo

        /// <summary>
        /// Removes uiEmpfLaenge bytes in order; the length must not exceed GetEmpfFiFoIn.
        /// </summary>
        private void GetEmpfFiFo(byte[] ucEmpfDaten, uint uiEmpfLaenge)
        {   //  GetEmpfFiFo(unsigned char * ucEmpfDaten) von HOSTfunctions
            uint index = 0;
            while (uiEmpfLaenge-- != 0)
            {
                if (uiComPortEmpfOutZeig >= TELE_EMPF_FIFO_MAX)
                    uiComPortEmpfOutZeig = 0;
                ucEmpfDaten[index] = ucComPortEmpfPuf[uiComPortEmpfOutZeig];
                index++;
                uiComPortEmpfOutZeig++;
            }
        }  //  GetEmpfFiFo()

        private void SerialDisconnect()
        {
            // Only an open port is touched; pending output is discarded before Close so that
            // unsent bytes are dropped and not written out.
            if (SerialComPort.IsOpen)
            {
                SerialComPort.DiscardOutBuffer();
                SerialComPort.Close();
            }
        }  //  SerialDisconnect

        private unsafe void UsbDisconnect()
        {
            // The WinUSB interface handle is freed before the device handle it was opened on is
            // closed; both globals are then zeroed so no stale handle values remain.
            Globals.WinUsb_Free(Globals.dwUSBHandle);
            Globals.CloseHandle(Globals.hDeviceHandle);
            Globals.dwUSBHandle = System.IntPtr.Zero;
            Globals.hDeviceHandle = System.IntPtr.Zero;
        }  //  UsbDisconnect

        /// <summary>
        /// Runs on a thread-pool thread every 100 ms and only sets the flag that lets DataExchange
        /// try another init.
        /// </summary>
        private void Timer100msTick(object sender, ElapsedEventArgs e)
        {   //  Timer100msTick von HOSTfunctions
            TimerSerialTick = true;
        }  //  Timer100msTick

    }  //  class HOSTfunctions
}  // namespace ASiConnect
