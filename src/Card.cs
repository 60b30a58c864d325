/*
 * Wraps the RFIDReader native calls as static helpers for one reader, fixed at ID 1. The helpers
 * open and close a USB HID reader, keep a config key in reader memory, and read or write the
 * card's user file. ReadFile strips the length prefix and reverses CardMem.Encode. It then checks
 * the XOR byte, hands the bytes to CardMem.FromBytes, and accepts the card only if its stored key
 * matches. WriteFile stores the CardMem.ToBytes image unchanged.
 */
using System;
using System.Linq;
using System.Text;

namespace WinLogonConfig {
	/// <summary>
	/// RFID卡和读取器操作类 
	/// </summary>
	public class Card {

		private static int ReaderID = 1; //读取器ID,默认为1

        #region 读卡器
        /// <summary>
        /// 打开读卡器
        /// </summary>
        /// <returns>true成功,false失败</returns>
        public static bool OpenReader() {
			if (RFIDReader.YW_USBHIDInitial() <= 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// 取读取器编号
		/// </summary>
		/// <returns></returns>
		public static string GetReaderSerial() {
			// Only the first 8 bytes of the 30-byte buffer are used, giving a 16-character
			// uppercase hex string.
			byte[] src = new byte[30];
			RFIDReader.YW_GetReaderSerial(ReaderID, src);
			StringBuilder str = new StringBuilder();
			for (int i = 0; i < 8; i++) {
				str.Append(src[i].ToString("X2"));
			}
			return str.ToString();
		}

		/// <summary>
		/// 关闭读取器
		/// </summary>
		public static void CloseReader() {
			RFIDReader.YW_USBHIDFree();
		}
		#endregion
		/// <summary>
		/// 从读取器中获取配置密钥
		/// </summary>
		/// <returns></returns>
		public static string GetConfigKeyFromReader() {
			string str = "";
			byte[] buff = new byte[256];
			// Address 0 is read twice: first one byte holding the key's byte length, then that
			// byte plus the key, so the UTF-16 bytes start at index 1. If either read fails, the
			// empty string is returned.
			if (RFIDReader.YW_ReadReaderMemory(ReaderID, 0, 1, buff) > 0 && RFIDReader.YW_ReadReaderMemory(ReaderID, 0, 1 + buff[0], buff) > 0) {
				byte len = buff[0];
				str = Encoding.Unicode.GetString(buff, 1, len);
			}
			return str;
		}

		public static bool SetConfigKeyToReader(string configkey) {
			// The key is stored at address 0 as a one-byte length prefix followed by its UTF-16
			// bytes, the layout GetConfigKeyFromReader expects; e.g. "ab" becomes 5 bytes: 4, then
			// four UTF-16 bytes.
			byte[] config = Encoding.Unicode.GetBytes(configkey);
			byte[] cfg = new byte[1 + config.Length];
			cfg[0] = (byte)config.Length;
			Array.Copy(config, 0, cfg, 1, config.Length);
			return RFIDReader.YW_WriteReaderMemory(ReaderID, 0, cfg.Length, cfg) > 0;
		}


		#region 卡
		/// <summary>
		/// 查询余额
		/// </summary>
		/// <param name="Balance">余额</param>
		/// <returns>true成功,false失败</returns>
		public static bool GetBanlance(ref int Balance) {
			if (RFIDReader.YW_EY5K_Balance(ReaderID, ref Balance) <= 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// 充值(本例中不用此功能，功能留作使用者使用)
		/// </summary>
		/// <param name="Value">充值金额</param>
		/// <returns>true成功,false失败</returns>
		public static bool AddValue(int Value) {
			return false;
		}

		/// <summary>
		/// 写用户结构到卡
		/// </summary>
		/// <param name="mem">用户结构</param>
		/// <returns></returns>
		public static bool WriteFile(CardMem mem) {
			byte[] data = mem.ToBytes();
			// ToBytes already yields the full image (length, check byte, encoded body), so it is
			// written from offset 0 of the user file.
			return RFIDReader.YW_EY5K_WriteUserFile(ReaderID, 0, 0, data.Length, data) > 0;
		}

		/// <summary>
		/// 请寻卡
		/// </summary>
		/// <returns>true成功,false失败</returns>
		public static bool RequestCard() {
			byte[] cardinfo = new byte[8];
			// The antenna is switched off and back on before each request; the card info returned
			// into cardinfo is not used.
			RFIDReader.YW_AntennaStatus(ReaderID, false);
			RFIDReader.YW_AntennaStatus(ReaderID, true);
			if (RFIDReader.YW_EY5K_Request(ReaderID, cardinfo) <= 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 读卡数据
		/// </summary>
		/// <param name="mem">用户结构</param>
		/// <param name="Pwd">密钥</param>
		/// <returns>true成功,false失败</returns>
		public static bool ReadFile(ref CardMem mem, string Pwd) {
			int iLen = 4;
			byte[] bLen = new byte[4];
			// Reads only the 4-byte length field that ToBytes puts at offset 0; it is the total
			// image length, including these 4 bytes.
			if (RFIDReader.YW_EY5K_ReadUserFile(ReaderID, 0, 0, 4, ref iLen, bLen) <= 0) {
				return false;
			}
			iLen = BitConverter.ToInt32(bLen, 0);
			if (iLen < 6 + 84 + 4) { // 短于CardMem.ToBytes的固定部分+CHK+LEN,空白或未格式化的卡
				return false;
			}
			// The rest is read from offset 4, so bdata[0] is the check byte, bdata[1] the card
			// type, bdata[2..5] the date, and the last 84 bytes the time table.
			byte[] bdata = new byte[iLen - 4];
			if (RFIDReader.YW_EY5K_ReadUserFile(ReaderID, 0, 4, iLen - 4, ref iLen, bdata) <= 0) {
				return false;
			}
            // XOR with the same check byte undoes ToBytes' encoding; afterwards the XOR over the
            // whole buffer is the check byte XOR the check of the plain bytes, which is 0 when
            // they agree.
            CardMem.Encode(bdata, 1, bdata.Length - 1, bdata[0]);
			if (CardMem.GetCheck(bdata, 0, bdata.Length) != 0) { // CHK校验不通过
				return false;
			}
			if (!mem.FromBytes(bdata)) {
				return false;
			}
			// String.Equals is ordinal and case-sensitive; mem is already filled even when this
			// comparison fails.
			if (!mem.ConfigKey.Equals(Pwd)) {
				return false;
			}

			return true;
		}
		#endregion
	}
}
