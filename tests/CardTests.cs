/*
 * Checks the card helpers against the in-memory reader: the reader serial and config key, the
 * balance, writing a card and reading it back, refusals for a wrong key, a damaged or blank card,
 * an unrequested card or a closed reader, and the text form of time windows. The constructor
 * resets the card's files and reopens the reader. Issue writes a record so that later reads have
 * one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using WinLogonConfig;

public class CardTests {
	// Each test starts with the reader open and a blank card on the antenna, not yet requested.
	public CardTests() {
		// The card's user files sit in a private static dictionary, so reflection clears them,
		// while reader memory and the purse keep their values across tests.
		var files = (Dictionary<int, byte[]>)typeof(RFIDReader).GetField("files", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		files.Clear();
		Card.CloseReader();
		Assert.True(Card.OpenReader());
	}

	private static void Issue(string key) {
		Assert.True(Card.RequestCard());
		Assert.True(Card.WriteFile(new CardMem(key, "alice", "pw", "DOM")));
		// The card is requested again after writing, so callers read from a freshly requested
		// card.
		Assert.True(Card.RequestCard());
	}

	[Fact]
	public void ReaderOpensGivesSerialAndCloses() {
		Assert.Matches("^[0-9A-F]{16}$", Card.GetReaderSerial());
		Assert.NotEqual("0000000000000000", Card.GetReaderSerial());
		Card.CloseReader();
		Assert.Equal("0000000000000000", Card.GetReaderSerial());
	}

	[Fact]
	public void ConfigKeyIsKeptInReader() {
		Assert.True(Card.SetConfigKeyToReader("k3y"));
		Assert.Equal("k3y", Card.GetConfigKeyFromReader());
		Assert.True(Card.SetConfigKeyToReader("a-longer-config-key"));
		Assert.Equal("a-longer-config-key", Card.GetConfigKeyFromReader());
	}

	[Fact]
	public void BalanceOfRequestedCard() {
		int balance = -1;
		Assert.True(Card.RequestCard());
		Assert.True(Card.GetBanlance(ref balance));
		// Nothing credits the purse, so a requested card reports 0, and starting at -1 shows that
		// the value was written.
		Assert.Equal(0, balance);
	}

	[Fact]
	public void IssuedCardReadsBackWithConfigKey() {
		Issue("key");
		CardMem mem = new CardMem(0);
		Assert.True(Card.ReadFile(ref mem, "key"));
		Assert.Equal(new[] { "key", "alice", "pw", "DOM", "" }, new[] { mem.ConfigKey, mem.UserName, mem.Password, mem.Domain, mem.Server });
		Assert.Equal(1, mem.CardType);
		Assert.Equal(DateTime.Now.AddYears(10).ToString("yyyyMMdd"), mem.ValidDate);
		Assert.Equal(5947, mem.ValidTime[6, 2]);
	}

	[Fact]
	public void ReadRefusesWrongKeyDamagedRecordAndBlankCard() {
		CardMem mem = new CardMem(0);
		Assert.True(Card.RequestCard());
		Assert.False(Card.ReadFile(ref mem, "key")); // blank card
		RFIDReader.YW_EY5K_WriteUserFile(1, 0, 0, 8, new byte[8]);
		Assert.False(Card.ReadFile(ref mem, "key")); // unformatted card, stored length 0
		Issue("key");
		Assert.False(Card.ReadFile(ref mem, "other"));
		// Reads byte 20 of the record, flips one bit and writes it back.
		byte[] b = new byte[1];
		int len = 0;
		RFIDReader.YW_EY5K_ReadUserFile(1, 0, 20, 1, ref len, b);
		b[0] ^= 0x10;
		RFIDReader.YW_EY5K_WriteUserFile(1, 0, 20, 1, b);
		Assert.False(Card.ReadFile(ref mem, "key")); // check byte
	}

	[Fact]
	public void CardCallsFailWhenCardNotRequested() {
		int balance = 0;
		CardMem mem = new CardMem(0);
		Assert.False(Card.WriteFile(new CardMem("key", "alice", "pw", "DOM")));
		Assert.False(Card.GetBanlance(ref balance));
		Assert.False(Card.ReadFile(ref mem, "key"));
	}

	[Fact]
	public void CallsFailWhenReaderNotOpen() {
		Card.CloseReader();
		Assert.False(Card.SetConfigKeyToReader("k"));
		Assert.Equal("", Card.GetConfigKeyFromReader());
		Assert.False(Card.RequestCard());
	}

	[Fact]
	public void TimeWindowsAsText() {
		CardMem mem = new CardMem(1);
		TimeDuration t = new TimeDuration("Mon", mem.ValidTime[0, 0], mem.ValidTime[0, 1], mem.ValidTime[0, 2]);
		Assert.Equal("0:0-23:59", t.D1);
		// Packs 8 into the top byte, 17 into the second-lowest and 30 into the lowest, which reads
		// as 8:0-17:30.
		t.SetD3((8 << 24) | (17 << 8) | 30);
		Assert.Equal("8:0-17:30", t.D3);
		Assert.Equal((8 << 24) | (17 << 8) | 30, t.GetD(2));
		// An index past the three windows gives 0.
		Assert.Equal(0, t.GetD(3));
	}
}
