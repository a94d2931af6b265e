/*
 * Holds the numeric vocabulary of the host protocol as public static fields: port and update
 * result codes, telegram identifiers and sizes, command and parameter codes, byte positions, and
 * bit flags for master, slave and firmware state. None of the fields is const or readonly, so any
 * code holding the class can reassign a value at runtime, and every reader then sees the changed
 * value. Values repeat across groups (0, 1 and 2 each appear many times), so a number means
 * something only once the group it belongs to is known.
 */
namespace ASiConnect
{
    public class HOSTconst
    {
        /// <summary>
        /// The four port states are the consecutive codes 0 to 3.
        /// </summary>
        public static int COM_PORT_KEINE = 0;
        public static int COM_PORT_ERROR = 1; // com fehler
        public static int COM_PORT_CONNECT = 2; // com ok
        public static int COM_PORT_ACTIVE = 3;  // com aktiv
        // data_modes
        public static int DATA_MODE_NORMAL = 0; // Null_Modem 
        /// <summary>
        /// The two data modes, 0 and 1, are separate from the port state codes even though the
        /// numbers overlap.
        /// </summary>
        public static int DATA_MODE_DEBUG = 1; // debug_log
        // firm_update 
        public static int FIRM_UPDATE_OK = 0;
        /// <summary>
        /// FIRM_UPDATE_OK is 0 and each failure cause has its own nonzero code, so a result can be
        /// tested for success by comparing it with zero.
        /// </summary>
        public static int FIRM_UPDATE_ERROR_COM = 1; // COM
        public static int FIRM_UPDATE_ERROR_PFAD = 2; // Datei-Pfad
        public static int FIRM_UPDATE_ERROR_DATEN = 3; // Daten
        // telegramm kenner (analog api.cpp)
        public static byte ANZ_KENNER = 42;
        // bit 7 ..0
        public static byte KENNER_LESEN = 0x00;
        /// <summary>
        /// KENNER_LESEN and KENNER_SCHREIBEN differ only in bit 0 (0x00 versus 0x01), matching the
        /// bit 7..0 note above.
        /// </summary>
        public static byte KENNER_SCHREIBEN = 0x01;
        /// <summary>
        /// Telegram identifiers run from 0 to 41 with gaps, so KENNER_VERS is the highest value
        /// below ANZ_KENNER, which is 42; a table indexed by identifier with ANZ_KENNER entries
        /// holds every one of them.
        /// </summary>
        public static byte KENNER_QUIT = 0;
        public static byte KENNER_STAT = 1;
        public static byte KENNER_COMM = 2;
        public static byte KENNER_IDI = 3;
        public static byte KENNER_ODI = 4;
        public static byte KENNER_SST = 9;
        public static byte KENNER_AIDI = 11;
        public static byte KENNER_AODI = 12;
        public static byte KENNER_CAXD = 13;
        public static byte KENNER_PII = 15;
        public static byte KENNER_POI = 16;
        public static byte KENNER_PPIH = 17;
        public static byte KENNER_PPIM = 18;
        public static byte KENNER_CDI = 19;
        public static byte KENNER_PCDH = 21;
        public static byte KENNER_PCDM = 22;
        public static byte KENNER_SERH = 23;
        public static byte KENNER_SERM = 24;
        public static byte KENNER_TERR = 25;
        public static byte KENNER_AxxxP = 30;
        public static byte KENNER_ASCCP = 31;
        public static byte KENNER_AAODI = 32;
        public static byte KENNER_AAIDI = 33;
        public static byte KENNER_VERS = 41;
        // size telegramm
        public static int SIZE_QUIT = 10; // telegramm
        /// <summary>
        /// The trailing notes mark whether a size counts the whole telegram or only its data part;
        /// SIZE_QUIT, SIZE_STAT and SIZE_SST count whole telegrams.
        /// </summary>
        public static int SIZE_STAT = 10; // telegramm
        public static int SIZE_COMM = 220; // daten
        public static int SIZE_IDI = 32; // daten
        public static int SIZE_ODI = 32; // daten
        public static int SIZE_SST = 64; // telegramm
        public static int SIZE_AIDI = 256; // daten
        public static int SIZE_AODI = 256; // daten
        public static int SIZE_CAXD = 64;  // daten
        public static int SIZE_POI = 32; // daten
        public static int SIZE_PII = 32; // daten
        public static int SIZE_PPI = 32; // daten
        public static int SIZE_CDI = 128; // daten
        public static int SIZE_PCD = 128; // daten
        // host_command bits
        public static byte B_SLAVE = 0x20;
        /// <summary>
        /// B_SLAVE (0x20) is bit 5 and SLAVE_ADR_MASKE (0x1F) covers bits 0 to 4, so for the byte
        /// 0x25 the mask gives 5 and the B_SLAVE test is nonzero. SLAVE_INDEX_MASKE (0x3E) covers
        /// bits 1 to 5, leaving bit 0 free for B_INDEX.
        /// </summary>
        public static byte SLAVE_ADR_MASKE = 0x1F;
        public static byte B_INDEX = 1 << 0;
        public static byte SLAVE_INDEX_MASKE = 0x3E;
        public static byte KANAL_1 = 0;
        public static byte KANAL_2 = 1;
        public static byte KANAL_3 = 2;
        public static byte KANAL_4 = 3;
        // host_status (positionen im host_command bzw host_status)
        public static byte POS_STA_MODE = 0;

        /// <summary>
        /// The positions are byte offsets: mode at 0, command at 2, status at 4, and the four data
        /// bytes D0 to D3 at the consecutive offsets 6 to 9.
        /// </summary>
        public static byte POS_COM_COMMAND = 2;
        public static byte POS_STA_STATUS = 4;
        public static byte POS_COM_D0 = 6;
        public static byte POS_COM_D1 = 7;
        public static byte POS_COM_D2 = 8;
        public static byte POS_COM_D3 = 9;
        // master-mode (Byte6,7)
        public static uint MASTER_MODE_PROTECT = 0x0001;
        /// <summary>
        /// Flags up to 0x0020 lie in the low byte and the two SET flags lie in the high byte, so
        /// they are combined in a uint; PROTECT together with ONLINE gives 0x0003.
        /// </summary>
        public static uint MASTER_MODE_ONLINE = 0x0002;
        public static uint MASTER_MODE_DATA = 0x0004;
        public static uint MASTER_MODE_ADRESS = 0x0008;
        public static uint MASTER_MODE_SLAVE = 0x0010;
        public static uint MASTER_MODE_MASTER = 0x0020;
        public static uint MASTER_SET_OFFLINE = 0x0100;
        public static uint MASTER_SET_PROTECT = 0x0200;
        // host_command; 
        public static byte HOST_CMD_KEIN = 0;
        /// <summary>
        /// Command codes fall into a low range (1 to 16) and a high range (240 to 0xfa, which is
        /// 250).
        /// </summary>
        public static byte HOST_CMD_MASTER_MODE = 1; // mit master_mode
        public static byte HOST_CMD_CHANGE_ADR = 2; // chg_addr
        public static byte HOST_CMD_SLAVE_PROJECT = 3; // slave_projekt
        public static byte HOST_CMD_COM_CONFIG = 16; // rs232
        public static byte HOST_CMD_FIRM_UPDATE = 240;
        public static byte HOST_CMD_VERSION_READ = 241;
        public static byte HOST_CMD_FLASH_WRITE = 242;
        public static byte HOST_CMD_HARDW_INIT = 248;
        public static byte HOST_CMD_MASTER_DIREKT = 0xfa;
        // host_parameter
        public static byte CMD_PAR_LINE = 1;
        /// <summary>
        /// The parameter codes 1 to 3 share values with CMD_PAR_PROJ_* and CMD_PAR_STEU and the
        /// codes after it, so a parameter byte can be read only together with its command.
        /// </summary>
        public static byte CMD_PAR_MASTER = 2;
        public static byte CMD_PAR_PROJEKT = 3;
        // bei slave_projekt_par
        public static byte CMD_PAR_PROJ_NICHT = 0;
        /// <summary>
        /// CMD_PAR_PROJ_NICHT, CMD_PAR_PROJ_AKT and CMD_PAR_PROJ_DATEN are the consecutive values 0
        /// to 2.
        /// </summary>
        public static byte CMD_PAR_PROJ_AKT = 1;
        public static byte CMD_PAR_PROJ_DATEN = 2;
        // host_command_firm
        public static byte CMD_PAR_STEU = 1;
        /// <summary>
        /// The values are not contiguous: 1 to 5, then CMD_PAR_JMP_PROG at 51 and CMD_PAR_FORMAT at
        /// 250.
        /// </summary>
        public static byte CMD_PAR_RESET = 2;
        public static byte CMD_PAR_PROG_TINY = 3;
        public static byte CMD_PAR_PROG_ASI4U = 4;
        public static byte CMD_PAR_PROG_EEPROM = 5;
        public static byte CMD_PAR_FORMAT = 250;
        public static byte CMD_PAR_JMP_PROG = 51;
        // host_status
        public static byte HOST_STA_IDLE = 0;
        /// <summary>
        /// Status codes 0 to 4 are general results, and codes 5 to 12 continue the same numbering
        /// for firmware transfer states.
        /// </summary>
        public static byte HOST_STA_BUSY = 1;
        public static byte HOST_STA_OK = 2;
        public static byte HOST_STA_ERR_CMD = 3;
        public static byte HOST_STA_NOK = 4;
        // status der Firmware 
        public static byte HOST_STA_SND = 5; // senden VZ VZ 
        public static byte HOST_STA_SD0 = 6;
        public static byte HOST_STA_SD2 = 7;
        public static byte HOST_STA_DE = 8; // daten empfangen
        public static byte HOST_STA_RE = 9;
        public static byte HOST_STA_SE = 10;
        public static byte HOST_STA_AT = 11;
        public static byte HOST_STA_ET = 12; // empfangstimeout
        // slave_status
        public static byte SLAVE_STATUS_ADRESS = 1; // slave ist nicht adressiert
        /// <summary>
        /// Each slave status is a single bit from 1 to 128, together covering all eight bits of a
        /// byte; a status of 0x21 has both SLAVE_STATUS_ADRESS and SLAVE_STATUS_ACTIVATED set.
        /// </summary>
        public static byte SLAVE_STATUS_PERI = 2; // slave ist nich peripheriefehler
        public static byte SLAVE_STATUS_OPT = 4; // slace ist nicht geoptimiert
        public static byte SLAVE_STATUS_EEPROM = 8; // slace ist nicht Eeprom_ok
        public static byte SLAVE_STATUS_DETECTED = 16; // slace ist nicht detektiert
        public static byte SLAVE_STATUS_ACTIVATED = 32;   // slace ist nicht aktiviert=projektiert
        public static byte SLAVE_STATUS_PROJECTED = 64;   // slace ist nicht projektiert
        public static byte SLAVE_STATUS_PROTERR = 128;  // Protokollfehler

        // master_flag
        public static byte MASTER_FLAG_CONFIG_OK = 1; // bit0  Projekt ok
        /// <summary>
        /// The master flags use bits 0, 1, 2, 4 and 7 only, so bits 3, 5 and 6 have no flag here.
        /// </summary>
        public static byte MASTER_FLAG_SLAVE_0 = 2; // bit1  Slaveadressierung ok
        public static byte MASTER_FLAG_DATA_EXCH = 4; // bit2  Datenaustausch
        public static byte MASTER_FLAG_POWER_OK = 16; // bit4  power_ok
        public static byte MASTER_FLAG_PROTERROR = 128; // bit7  protokollfehler
        // slave_daten_status
        public static byte SLAVE_DATEN_OK = 0;
        /// <summary>
        /// SLAVE_DATEN_OK is 0 and each failure has a distinct nonzero code, so any nonzero value
        /// marks a failure.
        /// </summary>
        public static byte SLAVE_DATEN_FEHL_KENNUNG = 1;
        public static byte SLAVE_DATEN_FEHL_KANAL = 2;
        public static byte SLAVE_DATEN_FEHL_CTTX = 3;
        // Telegrammempfang
        public static byte TELE_EMPFANGEN = 1;
    }
}
