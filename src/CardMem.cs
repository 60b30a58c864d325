/*
 * Holds the user record kept on a card and converts it to and from its binary image. ToBytes lays
 * out a 4-byte total length, a check byte, the card type, and the date as a uint. These are
 * followed by the five text fields in UTF-16, joined by U+FFFE and ending with a fixed text, then
 * 21 four-byte time slots. Every byte after the check byte is XORed with it. FromBytes takes the
 * image without its length field and already decoded, as Card.ReadFile passes it. GetCheck and
 * Encode are the shared XOR helpers.
 */
using System;
using System.Linq;
using System.Text;

namespace WinLogonConfig {
	public struct CardMem {
		public int Len;
		public byte CardType;
		public string ConfigKey;
		public string UserName;
		public string Password;
		public string Domain;
		public string Server;
		public string ValidDate;
		public int[,] ValidTime;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="cardtype">卡类型，1-企业证书，2-导入证书</param>
		public CardMem(byte cardtype) {
			Len = 0;
			CardType = cardtype;
			ConfigKey = "";
			UserName = "";
			Password = "";
			Domain = "";
			Server = "";
			// The default expiry is ten years ahead as an eight-digit yyyyMMdd string, which
			// ToBytes parses into a uint.
			ValidDate = DateTime.Now.AddYears(10).ToString("yyyyMMdd");
			// Seven rows of three slots, each an int whose bytes pack a start and end time; 5947
			// is 0x173B, read by TimeDuration as 0:0-23:59.
			ValidTime = new int[7, 3];
			int i, j;
			for (i = 0; i < 7; i++) {
				for (j = 0; j < 3; j++) {
					ValidTime[i, j] = 5947; // 0:0-23:59
				}
			}
		}


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="configkey">配置文件密钥</param>
        /// <param name="user">证书</param>
        /// <param name="pwd">证书密匙</param>
        /// <param name="domain">企业域</param>
        public CardMem(string configkey, string user, string pwd, string domain) {
            Len = 0;
            CardType = 1;
            ConfigKey = configkey;
            UserName = user;
            Password = pwd;
            Domain = domain;
            Server = "";
            ValidDate = DateTime.Now.AddYears(10).ToString("yyyyMMdd");
            ValidTime = new int[7, 3];
            int i, j;
            for (i = 0; i < 7; i++) {
                for (j = 0; j < 3; j++) {
                    ValidTime[i, j] = 5947; // 0:0-23:59
                }
            }
        }

		/// <summary>
		/// 转字节数据
		/// </summary>
		/// <returns>字节数据</returns>
		public byte[] ToBytes() {
			StringBuilder str = new StringBuilder();
			str.Append(ConfigKey);
			// U+FFFE separates the fields; FromBytes needs exactly six parts after splitting on
			// it.
			str.Append(Convert.ToChar(65534));
			str.Append(UserName);
			str.Append(Convert.ToChar(65534));
			str.Append(Password);
			str.Append(Convert.ToChar(65534));
			str.Append(Domain);
			str.Append(Convert.ToChar(65534));
			str.Append(Server);
			str.Append(Convert.ToChar(65534));
			str.Append("YOWORFID");

			byte[] bstr = Encoding.Unicode.GetBytes(str.ToString());

			// Ten header bytes (4 length, 1 check, 1 type, 4 date) plus 84 time bytes; e.g. 40
			// text bytes give Len 134, text at 10..49, times at 50..133.
			Len = bstr.Length + 6 + 84 + 4; //字串长度+固定部分+CHK+LEN
			byte[] result = new byte[Len];
			Array.Copy(BitConverter.GetBytes(Len), result, 4);
			result[5] = CardType;
			uint uvaliddate;
			// A date that does not parse as a uint, such as an empty string, is stored as 0 and
			// comes back from FromBytes as "0".
			if (!uint.TryParse(ValidDate, out uvaliddate)) {
				uvaliddate = 0;
			}
			Array.Copy(BitConverter.GetBytes(uvaliddate), 0, result, 6, 4);

			Array.Copy(bstr, 0, result, 10, bstr.Length);
			int pos = bstr.Length + 10;
			for (int i = 0; i < 7; i++) {
				for (int j = 0; j < 3; j++) {
					Array.Copy(BitConverter.GetBytes(ValidTime[i, j]), 0, result, pos, 4); pos += 4;
				}
			}


			// The check is taken before encoding, over bytes 5 to the end; encoding then XORs
			// those same bytes, leaving the length and check byte plain.
			result[4] = GetCheck(result, 5, Len - 5);
			Encode(result, 5, Len - 5, result[4]);

			return result;
		}

		/// <summary>
		/// 从字节数据转结构
		/// </summary>
		/// <param name="Data">字节数据</param>
		/// <returns>True成功,False失败</returns>
		public bool FromBytes(byte[] Data) {
			int imemlen = Data.Length;
			// Data starts at the check byte, so the text is everything but 6 leading bytes (check,
			// type, date) and the 84-byte table; e.g. 130 bytes give 40 text bytes.
			byte[] bstr = new byte[imemlen - 84 - 2 - 4];

			CardType = Data[1];
			uint uValidDate = BitConverter.ToUInt32(Data, 2);
			ValidDate = uValidDate.ToString();
			Array.Copy(Data, 6, bstr, 0, bstr.Length);
			string str = Encoding.Unicode.GetString(bstr);
			string[] fields = str.Split(Convert.ToChar(65534));
			// Five separators give six parts; the sixth is the fixed trailing text and its content
			// is not checked.
			if (fields.Length != 6) {
				return false;
			}

			ConfigKey = fields[0];
			UserName = fields[1];
			Password = fields[2];
			Domain = fields[3];
			Server = fields[4];
			int pos = 0;
			for (int i = 0; i < 7; i++) {
				for (int j = 0; j < 3; j++) {
					// The table comes from the last 84 bytes; ValidTime must already be a 7x3
					// array, as both constructors make it.
					ValidTime[i, j] = BitConverter.ToInt32(Data, imemlen - 84 + pos); pos += 4;
				}
			}
			return true;
		}

		/// <summary>
		/// XOR of count bytes starting at from; including the stored check byte itself yields 0,
		/// which ReadFile relies on.
		/// </summary>
		public static byte GetCheck(byte[] src, int from, int count) {
			byte chk = 0;

			for (int i = from; i < from + count; i++) {
				chk ^= src[i];
			}
			return chk;
		}
		/// <summary>
		/// XOR in place; applying it twice with the same byte restores the data, so one method both
		/// encodes and decodes.
		/// </summary>
		public static void Encode(byte[] src, int from, int count, byte CHK) {
			for (int i = from; i < from + count; i++) {
				src[i] ^= CHK;
			}
		}
	};
}
