/*
 * Runs the card and account helpers once from the command line, printing each result: it stores
 * the config key in the reader, writes a card for the given user, reads it back with the key the
 * reader holds and again with a changed key, then gives the card's user a local account in the
 * named group and syncs that group to any further arguments.
 */
using System;
using System.Linq;
using WinLogonConfig;

// Issues a logon card, reads it back with the config key kept in the reader, and puts the card's user in a local group.
public static class Example {
	public static int Main(string[] args) {
		// Config key, user, password and group are required; members after them are optional.
		if (args.Length < 4) {
			Console.WriteLine("usage: mono Example.exe CONFIGKEY USER PASSWORD GROUP [MEMBER...]");
			return 1;
		}
		string[] weekdays = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
		int balance = 0;
		Console.WriteLine("OpenReader: " + Card.OpenReader() + ", serial " + Card.GetReaderSerial());
		Console.WriteLine("SetConfigKeyToReader: " + Card.SetConfigKeyToReader(args[0]));
		// Later reads use this key as read from the reader, not args[0].
		string key = Card.GetConfigKeyFromReader();
		Console.WriteLine("GetConfigKeyFromReader: " + key);
		Console.WriteLine("RequestCard: " + Card.RequestCard());
		Console.WriteLine("WriteFile: " + Card.WriteFile(new CardMem(args[0], args[1], args[2], Computer.GetDomain())));
		Console.WriteLine("GetBanlance: " + Card.GetBanlance(ref balance) + ", balance " + balance);
		CardMem mem = new CardMem(0);
		Console.WriteLine("RequestCard: " + Card.RequestCard());
		Console.WriteLine("ReadFile: " + Card.ReadFile(ref mem, key));
		Console.WriteLine("  user " + mem.UserName + ", password " + mem.Password + ", domain " + mem.Domain + ", valid until " + mem.ValidDate);
		// Rows of ValidTime follow the weekdays array, Mon first, and each row holds three values,
		// shown as D1 to D3.
		for (int i = 0; i < 7; i++) {
			TimeDuration t = new TimeDuration(weekdays[i], mem.ValidTime[i, 0], mem.ValidTime[i, 1], mem.ValidTime[i, 2]);
			Console.WriteLine("  " + t.Week + " " + t.D1 + " " + t.D2 + " " + t.D3);
		}
		CardMem other = new CardMem(0);
		Console.WriteLine("ReadFile with a wrong key: " + (Card.ReadFile(ref other, key + "x") ? "accepted" : "refused"));

		string group = args[3];
		Console.WriteLine("CreateGroup(" + group + "): " + Computer.CreateGroup(group, false).Name);
		Console.WriteLine("CreateLocalWindowsAccount(" + mem.UserName + "): " + Computer.CreateLocalWindowsAccount(mem.UserName, mem.Password, mem.UserName, "", group, false, false));
		Console.WriteLine("members: " + string.Join(" ", Computer.IsGroupExist(group).GetMembers().Select(p => p.Name)));
		// Arguments past the group form the wanted member list, which is empty when none are
		// given.
		Console.WriteLine("UpdateGroupUsers: " + Computer.UpdateGroupUsers(group, args.Skip(4).ToList()));
		Console.WriteLine("members: " + string.Join(" ", Computer.IsGroupExist(group).GetMembers().Select(p => p.Name)));
		Card.CloseReader();
		Console.WriteLine("CloseReader");
		return 0;
	}
}
