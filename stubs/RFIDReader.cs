// Stand-in for the USB HID RFID reader and its driver, with one EY5K card on its antenna:
// this machine has no reader. A real reader's own interface class takes its place.
// Only the calls src/Card.cs makes; each returns > 0 on success, 0 on failure. State lives in memory for the run.
using System;
using System.Collections.Generic;

namespace WinLogonConfig {
	public static class RFIDReader {
		private static readonly byte[] ReaderSerial = { 0x52, 0x46, 0x49, 0x44, 0x00, 0x00, 0x00, 0x01 };
		private static readonly byte[] CardNumber = { 0xE5, 0x4B, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 };
		private static readonly byte[] memory = new byte[256]; // the reader's own memory
		private static readonly Dictionary<int, byte[]> files = new Dictionary<int, byte[]>(); // the card's user files
		private static int purse = 0; // the card's purse, credited by nothing in the library
		private static bool open = false;
		private static bool antenna = false;
		private static bool selected = false;

		private static bool Ready(int readerId) {
			return open && readerId == 1;
		}

		public static int YW_USBHIDInitial() {
			open = true;
			return 1;
		}

		public static int YW_USBHIDFree() {
			open = antenna = selected = false;
			return 1;
		}

		public static int YW_GetReaderSerial(int readerId, byte[] serial) {
			if (!Ready(readerId)) {
				return 0;
			}
			Array.Copy(ReaderSerial, serial, ReaderSerial.Length);
			return 1;
		}

		public static int YW_ReadReaderMemory(int readerId, int address, int length, byte[] data) {
			if (!Ready(readerId) || address < 0 || address + length > memory.Length) {
				return 0;
			}
			Array.Copy(memory, address, data, 0, length);
			return 1;
		}

		public static int YW_WriteReaderMemory(int readerId, int address, int length, byte[] data) {
			if (!Ready(readerId) || address < 0 || address + length > memory.Length) {
				return 0;
			}
			Array.Copy(data, 0, memory, address, length);
			return 1;
		}

		public static int YW_AntennaStatus(int readerId, bool on) {
			if (!Ready(readerId)) {
				return 0;
			}
			antenna = on;
			selected = selected && on;
			return 1;
		}

		public static int YW_EY5K_Request(int readerId, byte[] cardInfo) {
			if (!Ready(readerId) || !antenna) {
				return 0;
			}
			selected = true;
			Array.Copy(CardNumber, cardInfo, CardNumber.Length);
			return 1;
		}

		public static int YW_EY5K_Balance(int readerId, ref int balance) {
			if (!Ready(readerId) || !selected) {
				return 0;
			}
			balance = purse;
			return 1;
		}

		public static int YW_EY5K_WriteUserFile(int readerId, int fileNo, int offset, int length, byte[] data) {
			if (!Ready(readerId) || !selected || offset < 0) {
				return 0;
			}
			byte[] file;
			files.TryGetValue(fileNo, out file);
			file = file ?? new byte[0];
			if (offset + length > file.Length) {
				Array.Resize(ref file, offset + length);
			}
			Array.Copy(data, 0, file, offset, length);
			files[fileNo] = file;
			return 1;
		}

		public static int YW_EY5K_ReadUserFile(int readerId, int fileNo, int offset, int length, ref int readLength, byte[] data) {
			byte[] file;
			if (!Ready(readerId) || !selected || !files.TryGetValue(fileNo, out file) || offset < 0 || offset + length > file.Length) {
				return 0;
			}
			Array.Copy(file, offset, data, 0, length);
			readLength = length;
			return 1;
		}
	}
}
