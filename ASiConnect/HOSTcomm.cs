using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace ASiConnect
{
    /// <summary>
    /// Second part of HOSTfunctions: the process image by byte, the link on a COM port or on USB,
    /// and the telegrams (Kenner, KENNER_LESEN or KENNER_SCHREIBEN, then the Kenner's block).
    /// </summary>
    public partial class HOSTfunctions
    {
        public byte GetData(byte ucKenner, byte ucIndex)
        {
            return Globals.ucDaten[ucKenner][ucIndex];
        }  //  GetData

        public void SetData(byte ucKenner, byte ucIndex, byte ucDatum)
        {
            Globals.ucDaten[ucKenner][ucIndex] = ucDatum;
        }  //  SetData

        private void SetStatus(int iStatus)
        {
            iComPortStatus = iStatus;
            Globals.ConnectStatus = iStatus;
        }  //  SetStatus

        private void SerialComInit()
        {
            SerialDisconnect();
            try
            {
                SerialComPort.PortName = sComPortName;
                SerialComPort.BaudRate = iComPortBaudrate;
                SerialComPort.DataBits = 8;
                SerialComPort.Parity = Parity.None;
                SerialComPort.StopBits = StopBits.One;
                SerialComPort.Open();
                FlushSendFiFo();
                FlushEmpfFiFo();
                SetStatus(HOSTconst.COM_PORT_CONNECT);
            }
            catch (Exception)
            {   // Port nicht vorhanden oder belegt, DataExchange versucht es spaeter erneut
                SetStatus(HOSTconst.COM_PORT_ERROR);
            }
        }  //  SerialComInit

        private void SerialDataExchange()
        {
            byte[] ucPuffer;
            uint uiLaenge;
            try
            {
                uiLaenge = GetSendFiFoIn();
                if (uiLaenge > 0)
                {
                    ucPuffer = new byte[uiLaenge];
                    GetSendFiFo(ucPuffer, uiLaenge);
                    SerialComPort.Write(ucPuffer, 0, (int)uiLaenge);
                }
                // ein Byte bleibt frei, sonst ist ein voller Ring von einem leeren nicht zu unterscheiden
                uiLaenge = Math.Min((uint)SerialComPort.BytesToRead, GetEmpfFiFoFree() - 1);
                if (uiLaenge > 0)
                {
                    ucPuffer = new byte[uiLaenge];
                    uiLaenge = (uint)SerialComPort.Read(ucPuffer, 0, (int)uiLaenge);
                    PutEmpfFiFo(ucPuffer, uiLaenge);
                }
            }
            catch (Exception)
            {   // Schnittstellenfehler: DataExchange oeffnet den Port erneut
                SetStatus(HOSTconst.COM_PORT_ERROR);
                SerialDisconnect();
            }
        }  //  SerialDataExchange

        private unsafe void UsbInit()
        {
            Globals.SP_DEVICE_INTERFACE_DATA Schnittstelle = new Globals.SP_DEVICE_INTERFACE_DATA();
            IntPtr hGeraete, pDetail;
            uint uiGroesse = 0;
            uint uiTimeout = 20;    // ms, kurz genug fuer den DataExchange-Takt
            bool bOk = false;
            hGeraete = Globals.SetupDiGetClassDevs(ref Globals.ASI_MASTER_GUID, IntPtr.Zero, IntPtr.Zero, Globals.DIGCF_PRESENT | Globals.DIGCF_DEVICEINTERFACE);
            Schnittstelle.cbSize = Marshal.SizeOf(Schnittstelle);
            if (hGeraete != Globals.INVALID_HANDLE_VALUE
                && Globals.SetupDiEnumDeviceInterfaces(hGeraete, IntPtr.Zero, ref Globals.ASI_MASTER_GUID, 0, ref Schnittstelle))
            {
                Globals.SetupDiGetDeviceInterfaceDetail(hGeraete, ref Schnittstelle, IntPtr.Zero, 0, ref uiGroesse, IntPtr.Zero);
                pDetail = Marshal.AllocHGlobal((int)uiGroesse);
                // cbSize von SP_DEVICE_INTERFACE_DETAIL_DATA, der Pfad folgt ab Byte 4
                Marshal.WriteInt32(pDetail, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                if (Globals.SetupDiGetDeviceInterfaceDetail(hGeraete, ref Schnittstelle, pDetail, uiGroesse, ref uiGroesse, IntPtr.Zero))
                {
                    Globals.hDeviceHandle = Globals.CreateFile(Marshal.PtrToStringAuto(pDetail + 4), Globals.GENERIC_READ | Globals.GENERIC_WRITE,
                        Globals.FILE_SHARE_READ_WRITE, IntPtr.Zero, Globals.OPEN_EXISTING, Globals.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                    bOk = Globals.hDeviceHandle != Globals.INVALID_HANDLE_VALUE
                        && Globals.WinUsb_Initialize(Globals.hDeviceHandle, ref Globals.dwUSBHandle)
                        && Globals.WinUsb_SetPipePolicy(Globals.dwUSBHandle, Globals.USB_PIPE_IN, Globals.PIPE_TRANSFER_TIMEOUT, 4, ref uiTimeout);
                }
                Marshal.FreeHGlobal(pDetail);
            }
            Globals.SetupDiDestroyDeviceInfoList(hGeraete);
            if (bOk)
            {
                FlushSendFiFo();
                FlushEmpfFiFo();
                SetStatus(HOSTconst.COM_PORT_CONNECT);
            }
            else
            {
                UsbDisconnect();
                SetStatus(HOSTconst.COM_PORT_ERROR);
            }
        }  //  UsbInit

        private unsafe void UsbDataExchange()
        {
            byte* ucPuffer = stackalloc byte[TELE_SEND_FIFO_MAX];
            uint uiLaenge;
            uint uiUebertragen = 0;
            bool bOk = true;
            uiLaenge = GetSendFiFoIn();
            if (uiLaenge > 0)
            {
                GetSendFiFo(ucPuffer, uiLaenge);
                bOk = Globals.WinUsb_WritePipe(Globals.dwUSBHandle, Globals.USB_PIPE_OUT, ucPuffer, uiLaenge, ref uiUebertragen, IntPtr.Zero);
            }
            uiLaenge = GetEmpfFiFoFree() - 1;
            if (bOk && uiLaenge > 0)
            {
                if (Globals.WinUsb_ReadPipe(Globals.dwUSBHandle, Globals.USB_PIPE_IN, ucPuffer, uiLaenge, ref uiUebertragen, IntPtr.Zero))
                    PutEmpfFiFo(ucPuffer, uiUebertragen);
                else
                    bOk = Marshal.GetLastWin32Error() == Globals.ERROR_SEM_TIMEOUT;  // nichts empfangen
            }
            if (!bOk)
            {
                UsbDisconnect();
                SetStatus(HOSTconst.COM_PORT_ERROR);
            }
        }  //  UsbDataExchange

        /// <summary>
        /// Puts a KENNER_SCHREIBEN telegram with the host's block of this Kenner into the send FIFO.
        /// </summary>
        internal bool SendTele(byte ucKenner)
        {
            byte[] ucTele = new byte[2 + Globals.GetLaenge(ucKenner)];
            ucTele[0] = ucKenner;
            ucTele[1] = HOSTconst.KENNER_SCHREIBEN;
            Globals.ucDaten[ucKenner].CopyTo(ucTele, 2);
            return SendRawData(ucTele, (uint)ucTele.Length);
        }  //  SendTele

        /// <summary>
        /// Takes each whole telegram out of the receive FIFO. A telegram not yet whole stays for the
        /// next call; an unknown Kenner or direction byte empties the FIFO.
        /// </summary>
        private void ReadTele()
        {
            byte[] ucKopf = new byte[2];
            uint uiLaenge;
            uint uiOutZeig;
            while (GetEmpfFiFoIn() >= 2)
            {
                uiOutZeig = uiComPortEmpfOutZeig;
                GetEmpfFiFo(ucKopf, 2);
                uiLaenge = (uint)Globals.GetLaenge(ucKopf[0]);
                if (uiLaenge == 0 || ucKopf[1] > HOSTconst.KENNER_SCHREIBEN)
                {
                    FlushEmpfFiFo();
                    return;
                }
                if (ucKopf[1] == HOSTconst.KENNER_LESEN)
                    SendTele(ucKopf[0]);
                else if (GetEmpfFiFoIn() < uiLaenge)
                {   // Telegramm noch nicht vollstaendig
                    uiComPortEmpfOutZeig = uiOutZeig;
                    return;
                }
                else
                {
                    GetEmpfFiFo(Globals.ucDaten[ucKopf[0]], uiLaenge);
                    Globals.ucTeleEmpfangen[ucKopf[0]] = HOSTconst.TELE_EMPFANGEN;
                }
            }
        }  //  ReadTele

    }  //  class HOSTfunctions
}  // namespace ASiConnect
