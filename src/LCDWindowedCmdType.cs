/*
 * Packs an LCD window command into one byte array: byte 0 holds the command code, byte 1 the mode,
 * bytes 2 to 9 hold X, Y, width and height as big-endian 16-bit values, and bytes from 10 on are
 * payload. Constructors size the buffer and fill it through the setters, and the getters read the
 * same offsets back.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Evrinex
{
	/// <summary>
	/// Class used to interface to the LCD.
	/// </summary>
	internal class LCDWindowedCmdType
	{
		internal byte[] CmdBuffer;

		/// <summary>
		/// Builds a one-byte buffer holding only the command code, so only getCmdCode and
		/// setCmdCode fit its length.
		/// </summary>
		internal LCDWindowedCmdType(byte Cmd) {
			CmdBuffer = new byte[1];
			setCmdCode(Cmd);
		}

		internal LCDWindowedCmdType(byte Cmd, byte Mode, 
			ushort X, ushort Y, ushort XS, ushort YS, byte[] DataToSend) {
			CmdBuffer = new byte[10 + DataToSend.Length];

			setCmdCode(Cmd);
			setModeByte(Mode);
			setPosX(X);
			setPosY(Y);
			setSizeX(XS);
			setSizeY(YS);
			setData(DataToSend);
		}

		internal LCDWindowedCmdType(byte Cmd, byte Mode, 
			ushort X, ushort Y, ushort XS, ushort YS) {
			CmdBuffer = new byte[10];

			setCmdCode(Cmd);
			setModeByte(Mode);
			setPosX(X);
			setPosY(Y);
			setSizeX(XS);
			setSizeY(YS);
		}

		/// <summary>
		/// Allocates the header plus Size payload bytes, all left zero for the caller to fill
		/// through the setters.
		/// </summary>
		internal LCDWindowedCmdType(int Size) {
			CmdBuffer = new byte[10 + Size];
		}

		internal byte getCmdCode() {
			return CmdBuffer[0];
		}

		internal void setCmdCode(byte v) {
			CmdBuffer[0] = v;
		}

		internal byte getModeByte() {
			return CmdBuffer[1];
		}

		internal void setModeByte(byte v) {
			CmdBuffer[1] = v;
		}

		internal ushort getPosX() {
			// Bytes 0x01 and 0x40 at offsets 2 and 3 give 0x0140, which is 320.
			return (ushort)(CmdBuffer[2] << 8 |
						CmdBuffer[3]);
		}

		internal void setPosX(ushort v) {
			CmdBuffer[2] = (byte) (v >> 8);
			CmdBuffer[3] = (byte) (v & 0xFF);
		}

		internal ushort getPosY() {
			return (ushort)(CmdBuffer[4] << 8 |
						CmdBuffer[5]);
		}

		internal void setPosY(ushort v) {
			CmdBuffer[4] = (byte) (v >> 8);
			CmdBuffer[5] = (byte) (v & 0xFF);
		}

		internal ushort getSizeX() {
			return (ushort)(CmdBuffer[6] << 8 |
						CmdBuffer[7]);
		}

		internal void setSizeX(ushort v) {
			CmdBuffer[6] = (byte) (v >> 8);
			CmdBuffer[7] = (byte) (v & 0xFF);
		}

		internal ushort getSizeY() {
			return (ushort)(CmdBuffer[8] << 8 |
						CmdBuffer[9]);
		}

		internal void setSizeY(ushort v) {
			CmdBuffer[8] = (byte) (v >> 8);
			CmdBuffer[9] = (byte) (v & 0xFF);
		}

		internal byte[] getData() {
			int i;
			byte[] Data = new byte[CmdBuffer.Length - 10];

			for (i=0; i < Data.Length; i++) {
				Data[i] = CmdBuffer[i+10];
			}

			return Data;
		}

		internal void setData(byte[] v) {
			// Copies exactly as many bytes as the buffer holds past the header, so v needs at
			// least that many; any extra bytes in v are ignored.
			for (int i=0; i < CmdBuffer.Length - 10; i++) {
				CmdBuffer[i+10] = v[i];
			}
		}
	}

}
