using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EPT_configurator
{
	/// <summary>
	/// The reader members of Form1, over PC/SC (winscard.dll; App.config maps it to pcsclite under
	/// Mono). Each call opens a context, connects shared, transmits, disconnects and releases, and
	/// none throws for a reader without a card. Handles and DWORD-sized values are IntPtr, which
	/// fits pcsclite's 8-byte words on 64-bit Linux.
	/// </summary>
	public partial class Form1
	{
		private const int SCARD_S_SUCCESS=0;
		private const int SCARD_SCOPE_USER=0;
		private const int SCARD_SHARE_SHARED=2;
		private const int SCARD_PROTOCOL_T0_OR_T1=3;
		private const int SCARD_LEAVE_CARD=0;

		[StructLayout(LayoutKind.Sequential)]
		private struct SCARD_IO_REQUEST
		{
			public IntPtr dwProtocol;
			public IntPtr cbPciLength;
		}

		[DllImport("winscard.dll")]
		private static extern int SCardEstablishContext(IntPtr dwScope, IntPtr pvReserved1, IntPtr pvReserved2, ref IntPtr phContext);

		[DllImport("winscard.dll")]
		private static extern int SCardReleaseContext(IntPtr hContext);

		[DllImport("winscard.dll", CharSet=CharSet.Ansi)]
		private static extern int SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref IntPtr pcchReaders);

		[DllImport("winscard.dll", CharSet=CharSet.Ansi)]
		private static extern int SCardConnect(IntPtr hContext, string szReader, IntPtr dwShareMode, IntPtr dwPreferredProtocols, ref IntPtr phCard, ref IntPtr pdwActiveProtocol);

		[DllImport("winscard.dll")]
		private static extern int SCardDisconnect(IntPtr hCard, IntPtr dwDisposition);

		[DllImport("winscard.dll")]
		private static extern int SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, IntPtr cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref IntPtr pcbRecvLength);

		/// <summary>
		/// Names of all PC/SC readers joined with '|', no trailing separator; "" when there are none.
		/// </summary>
		private string ListReadersNames()
		{
			IntPtr context=IntPtr.Zero;
			if (SCardEstablishContext((IntPtr)SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, ref context)!=SCARD_S_SUCCESS)
			{
				return "";
			}
			try
			{
				IntPtr length=IntPtr.Zero;
				if (SCardListReaders(context, null, null, ref length)!=SCARD_S_SUCCESS)
				{
					return "";
				}
				byte[] names=new byte[length.ToInt32()];
				if (SCardListReaders(context, null, names, ref length)!=SCARD_S_SUCCESS)
				{
					return "";
				}
				// A multi-string: every name ends with NUL, and one more NUL ends the list.
				return Encoding.ASCII.GetString(names).TrimEnd('\0').Replace('\0', '|');
			}
			finally
			{
				SCardReleaseContext(context);
			}
		}

		/// <summary>
		/// Sends one APDU through the named reader and returns the reply data without its status
		/// word, or null when there is no card, the call fails or the status is not 90 00. A null
		/// APDU only connects, and returns no data when that succeeds.
		/// </summary>
		private byte[] TransmitApdu(string name, params byte[] apdu)
		{
			IntPtr context=IntPtr.Zero;
			if (SCardEstablishContext((IntPtr)SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, ref context)!=SCARD_S_SUCCESS)
			{
				return null;
			}
			try
			{
				IntPtr card=IntPtr.Zero;
				IntPtr protocol=IntPtr.Zero;
				if (SCardConnect(context, name, (IntPtr)SCARD_SHARE_SHARED, (IntPtr)SCARD_PROTOCOL_T0_OR_T1, ref card, ref protocol)!=SCARD_S_SUCCESS)
				{
					return null;
				}
				try
				{
					if (apdu==null)
					{
						return new byte[0];
					}
					SCARD_IO_REQUEST pci=new SCARD_IO_REQUEST();
					pci.dwProtocol=protocol;
					pci.cbPciLength=(IntPtr)Marshal.SizeOf(typeof(SCARD_IO_REQUEST));
					byte[] reply=new byte[258];
					IntPtr length=(IntPtr)reply.Length;
					if (SCardTransmit(card, ref pci, apdu, (IntPtr)apdu.Length, IntPtr.Zero, reply, ref length)!=SCARD_S_SUCCESS)
					{
						return null;
					}
					int n=length.ToInt32();
					if (n<2 || reply[n-2]!=0x90 || reply[n-1]!=0x00)
					{
						return null;
					}
					byte[] data=new byte[n-2];
					Array.Copy(reply, data, n-2);
					return data;
				}
				finally
				{
					SCardDisconnect(card, (IntPtr)SCARD_LEAVE_CARD);
				}
			}
			finally
			{
				SCardReleaseContext(context);
			}
		}

		/// <summary>
		/// True when a card is in the named reader.
		/// </summary>
		private bool GetReaderState(string name)
		{
			return this.TransmitApdu(name, null)!=null;
		}

		/// <summary>
		/// GET DATA CPLC. The reply is tag 9F7F, a length byte and the CPLC value, whose IC serial
		/// number is the 4 bytes at offset 12, big-endian. 0 when it can't be read.
		/// </summary>
		private uint ReadSamSnr(string name)
		{
			byte[] data=this.TransmitApdu(name, 0x80, 0xCA, 0x9F, 0x7F, 0x00);
			if (data==null || data.Length<3+16)
			{
				return 0;
			}
			return (uint)(data[15]<<24 | data[16]<<16 | data[17]<<8 | data[18]);
		}

		/// <summary>
		/// GET DATA application label, as ASCII; "" when it can't be read.
		/// </summary>
		private string ReadAppletName(string name)
		{
			return this.AsciiReply(this.TransmitApdu(name, 0x00, 0xCA, 0x00, 0x50, 0x00));
		}

		// The reader's own commands go as pseudo-APDUs of class FF through SCardTransmit.

		private string GetVersionFW(string name)
		{
			return this.AsciiReply(this.TransmitApdu(name, 0xFF, 0x00, 0x48, 0x00, 0x00));
		}

		private int GetGuardTime(string name)
		{
			return this.ByteReply(this.TransmitApdu(name, 0xFF, 0x00, 0x4A, 0x00, 0x01));
		}

		private int SetGuardTime(string name, int gt)
		{
			return this.TransmitApdu(name, 0xFF, 0x00, 0x4B, (byte)gt, 0x00)==null ? 1 : 0;
		}

		private int GetBuzzer(string name)
		{
			return this.ByteReply(this.TransmitApdu(name, 0xFF, 0x00, 0x4C, 0x00, 0x01));
		}

		private int SetBuzzer(string name, int buzzer)
		{
			return this.TransmitApdu(name, 0xFF, 0x00, 0x4D, (byte)buzzer, 0x00)==null ? 1 : 0;
		}

		/// <summary>
		/// The reply's first byte, or -1 when there is none.
		/// </summary>
		private int ByteReply(byte[] data)
		{
			return data==null || data.Length==0 ? -1 : data[0];
		}

		private string AsciiReply(byte[] data)
		{
			return data==null ? "" : Encoding.ASCII.GetString(data);
		}
	}
}
