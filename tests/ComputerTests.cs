/*
 * Tests the local group and account helpers against the in-memory account store. That store is
 * static and never cleared during a run, so each test uses group and user names that no other test
 * touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.DirectoryServices.AccountManagement;
using Xunit;
using WinLogonConfig;

public class ComputerTests {
	private static string[] Members(string group) {
		return Computer.IsGroupExist(group).GetMembers().Select(p => p.Name).OrderBy(n => n).ToArray();
	}

	[Fact]
	public void GroupIsCreatedOnceAndFound() {
		Assert.Null(Computer.IsGroupExist("g8"));
		var group = Computer.CreateGroup("g8", false);
		Assert.Equal("g8", group.Name);
		Assert.Same(group, Computer.IsGroupExist("g8"));
		// Creating a group that already exists returns the stored group instead of failing.
		Assert.Same(group, Computer.CreateGroup("g8", false));
	}

	[Fact]
	public void AccountIsCreatedInGroupAndTakenNameRefused() {
		Computer.CreateGroup("g7", false);
		Assert.True(Computer.CreateLocalWindowsAccount("u7", "pw", "U7", "", "g7", false, false));
		Assert.Equal(new[] { "u7" }, Members("g7"));
		// Save throws on a taken name, and the test expects false here, not an exception.
		Assert.False(Computer.CreateLocalWindowsAccount("u7", "pw", "U7", "", "g7", false, false));
	}

	[Fact]
	public void GroupUsersAreDeletedKeptAndCreated() {
		Computer.CreateGroup("g9", false);
		Computer.CreateLocalWindowsAccount("a9", "pw", "a9", "", "g9", false, false);
		Computer.CreateLocalWindowsAccount("b9", "pw", "b9", "", "g9", false, false);
		// a9 is left out of the list and c9 is new, while b9 stays.
		Assert.Equal(2, Computer.UpdateGroupUsers("g9", new List<string> { "b9", "c9" }));
		Assert.Equal(new[] { "b9", "c9" }, Members("g9"));
		var c9 = Computer.IsGroupExist("g9").GetMembers().Single(p => p.Name == "c9");
		Assert.Equal("n3w-pw", typeof(UserPrincipal).GetField("password", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c9)); // from the setting
		// This succeeds only if no principal named a9 remains, since Save throws on a taken name.
		Assert.True(Computer.CreateLocalWindowsAccount("a9", "pw", "a9", "", "g9", false, false)); // a9 left the store
	}

	[Fact]
	public void DomainIsTheUsersDomain() {
		Assert.NotEmpty(Computer.GetDomain());
		Assert.Equal(Environment.UserDomainName, Computer.GetDomain());
	}
}
