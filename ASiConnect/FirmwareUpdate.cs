using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ASiConnect
{
    /// <summary>
    /// Dialog of the firmware update. UpdateTimerTick is called by DataExchange on the caller's
    /// thread while the dialog is visible: it clears the master's program memory, writes the file
    /// block by block and starts the new firmware, each step waiting for the master's STAT.
    /// Controls are changed and the dialog is closed through BeginInvoke.
    /// </summary>
    public class FirmwareUpdate : Form
    {
        // Spalte 0 Deutsch, Spalte 1 Englisch; ab Zeile 4 die Texte zu FIRM_UPDATE_OK .. _DATEN
        private static string[,] sTexte = {
            { "Firmware-Update", "Firmware update" },
            { "Datei ...", "File ..." },
            { "Start", "Start" },
            { "Schließen", "Close" },
            { "Firmware-Update erfolgreich.", "Firmware update successful." },
            { "Keine Verbindung zum ASi-Master.", "No connection to the ASi master." },
            { "Firmware-Datei nicht lesbar.", "The firmware file can't be read." },
            { "Der ASi-Master hat die Daten abgelehnt.", "The ASi master refused the data." },
            { "Update läuft: ", "Updating: " } };
        private static int TIMEOUT_MS = 5000;
        private static int BLOCK_MAX = 210;

        private HOSTfunctions HOST;
        private Label lblText = new Label();
        private ProgressBar pbFortschritt = new ProgressBar();
        private Button btnDatei = new Button();
        private Button btnStart = new Button();
        private Button btnSchliessen = new Button();
        private string sDateiName = "";
        private int iMenueMode;
        private int iSprache;
        private int iReturnCode;
        private byte[] ucFirmware;
        private volatile int iSchritt;  // 0 ruht, 1 wartet auf die Verbindung, 2 wartet auf STAT
        private int iPosition;          // bestätigte Bytes der Datei
        private byte ucKommando;
        private byte ucParameter;
        private int iTimeout;

        public FirmwareUpdate(HOSTfunctions HOSTfunktionen)
        {
            HOST = HOSTfunktionen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 130);
            lblText.SetBounds(12, 12, 396, 40);
            pbFortschritt.SetBounds(12, 58, 396, 20);
            btnDatei.SetBounds(12, 92, 120, 26);
            btnStart.SetBounds(150, 92, 120, 26);
            btnSchliessen.SetBounds(288, 92, 120, 26);
            btnDatei.Click += new EventHandler(DateiWaehlen);
            btnStart.Click += delegate { Starten(); };
            btnSchliessen.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { lblText, pbFortschritt, btnDatei, btnStart, btnSchliessen });
        }  //  FirmwareUpdate

        public void SetFirmwareDateiName(string sDatei)
        {
            sDateiName = sDatei;
        }  //  SetFirmwareDateiName

        public void SetFirmwareMenueMode(int iMode)
        {
            iMenueMode = iMode;
        }  //  SetFirmwareMenueMode

        public void SetFirmwareSprache(int iSpr)
        {
            iSprache = iSpr;
        }  //  SetFirmwareSprache

        public int GetFirmwareReturnCode()
        {
            return iReturnCode;
        }  //  GetFirmwareReturnCode

        /// <summary>
        /// Each time the dialog is shown: texts in the chosen language, no result yet, and in mode 1
        /// the update starts at once.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            iSchritt = 0;
            if (!Visible)
                return;
            iReturnCode = HOSTconst.FIRM_UPDATE_ERROR_PFAD;
            Text = sTexte[0, iSprache];
            btnDatei.Text = sTexte[1, iSprache];
            btnStart.Text = sTexte[2, iSprache];
            btnSchliessen.Text = sTexte[3, iSprache];
            btnDatei.Visible = btnStart.Visible = btnSchliessen.Visible = (iMenueMode == 0);
            lblText.Text = sDateiName;
            pbFortschritt.Value = 0;
            if (iMenueMode == 1)
                Starten();
        }  //  OnVisibleChanged

        private void DateiWaehlen(object sender, EventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog();
            if (Dialog.ShowDialog(this) == DialogResult.OK)
                lblText.Text = sDateiName = Dialog.FileName;
        }  //  DateiWaehlen

        private void Starten()
        {
            try
            {
                ucFirmware = File.ReadAllBytes(sDateiName);
            }
            catch (Exception)
            {
                Ende(HOSTconst.FIRM_UPDATE_ERROR_PFAD);
                return;
            }
            btnDatei.Enabled = btnStart.Enabled = false;
            lblText.Text = sTexte[8, iSprache] + sDateiName;
            pbFortschritt.Value = 0;
            iPosition = 0;
            iTimeout = Environment.TickCount + TIMEOUT_MS;
            iSchritt = 1;
        }  //  Starten

        public void UpdateTimerTick()
        {
            int iBlock;
            if (iSchritt == 0 || !IsHandleCreated)
                return;
            if (iSchritt == 1)
            {   // Warten auf die Verbindung, dann Programmspeicher löschen
                if (HOST.GetComPortStatus() == HOSTconst.COM_PORT_CONNECT)
                    Senden(HOSTconst.HOST_CMD_FIRM_UPDATE, HOSTconst.CMD_PAR_FORMAT);
            }
            else if (Globals.ucTeleEmpfangen[HOSTconst.KENNER_STAT] == HOSTconst.TELE_EMPFANGEN)
            {
                if (Globals.ucDaten[HOSTconst.KENNER_STAT][HOSTconst.POS_STA_STATUS] != HOSTconst.HOST_STA_OK)
                    Ende(HOSTconst.FIRM_UPDATE_ERROR_DATEN);
                else if (ucKommando == HOSTconst.HOST_CMD_FIRM_UPDATE && ucParameter == HOSTconst.CMD_PAR_JMP_PROG)
                    Ende(HOSTconst.FIRM_UPDATE_OK);
                else
                {
                    if (ucKommando == HOSTconst.HOST_CMD_FLASH_WRITE)
                        iPosition += ucParameter;
                    iBlock = Math.Min(BLOCK_MAX, ucFirmware.Length - iPosition);
                    if (iBlock > 0)
                        Senden(HOSTconst.HOST_CMD_FLASH_WRITE, (byte)iBlock);
                    else
                        Senden(HOSTconst.HOST_CMD_FIRM_UPDATE, HOSTconst.CMD_PAR_JMP_PROG);
                    BeginInvoke((MethodInvoker)delegate { pbFortschritt.Value = iPosition * 100 / Math.Max(1, ucFirmware.Length); });
                }
            }
            if (iSchritt != 0 && Environment.TickCount - iTimeout > 0)
                Ende(HOSTconst.FIRM_UPDATE_ERROR_COM);
        }  //  UpdateTimerTick

        /// <summary>
        /// Sends one COMM block: the command, D0, the file offset in D1 .. D3 (low byte first) and
        /// for HOST_CMD_FLASH_WRITE D0 bytes of the file from byte 10 on.
        /// </summary>
        private void Senden(byte ucKomm, byte ucD0)
        {
            byte[] ucComm = Globals.ucDaten[HOSTconst.KENNER_COMM];
            ucKommando = ucKomm;
            ucParameter = ucD0;
            ucComm[HOSTconst.POS_COM_COMMAND] = ucKomm;
            ucComm[HOSTconst.POS_COM_D0] = ucD0;
            Globals.SetData(HOSTconst.KENNER_COMM, HOSTconst.POS_COM_D1, 3, (ulong)iPosition);
            if (ucKomm == HOSTconst.HOST_CMD_FLASH_WRITE)
                Array.Copy(ucFirmware, iPosition, ucComm, HOSTconst.POS_COM_D3 + 1, ucD0);
            Globals.ucTeleEmpfangen[HOSTconst.KENNER_STAT] = 0;
            HOST.SendTele(HOSTconst.KENNER_COMM);
            iTimeout = Environment.TickCount + TIMEOUT_MS;
            iSchritt = 2;
        }  //  Senden

        private void Ende(int iErgebnis)
        {
            iSchritt = 0;
            iReturnCode = iErgebnis;
            BeginInvoke((MethodInvoker)delegate
            {
                lblText.Text = sTexte[4 + iErgebnis, iSprache];
                btnDatei.Enabled = btnStart.Enabled = true;
                if (iMenueMode == 1)
                    Close();
            });
        }  //  Ende

    }  //  class FirmwareUpdate
}  // namespace ASiConnect
