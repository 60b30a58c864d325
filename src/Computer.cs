/*
 * Manages local machine accounts and groups through System.DirectoryServices.AccountManagement.
 * UpdateGroupUsers gets or creates the group through CreateGroup, which asks IsGroupExist first.
 * It then deletes members not named in the given list. Listed names with no member get a new
 * account from CreateLocalWindowsAccount, using the NewUserPassword app setting. The account and
 * group helpers catch exceptions and return false or null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Configuration;
using System.Security.Principal;

namespace WinLogonConfig {
	public static class Computer {
		
		private static Configuration config;
		private static AppSettingsSection appSetting;

		public static bool CreateLocalWindowsAccount(string userName, string passWord,
		string displayName, string description, string groupName, bool canChangePwd,
		bool pwdExpires) {
			// Any exception yields false. The user is saved before the group lookup, so an account
			// can exist even when the group step fails. canChangePwd is assigned to
			// UserCannotChangePassword as given.
			bool result = false;
			try {
				#region Parameter set up
				PrincipalContext pc = new PrincipalContext(ContextType.Machine);
				//UserPrincipal用于管理Active目录中的用户对象。
				UserPrincipal up = new UserPrincipal(pc);
				//设置新创建用户的密码。
				up.SetPassword(passWord);
				//设置账户的显示名称
				up.DisplayName = displayName;
				//设置User principal名称，该名称是用户令牌中的用户名。
				up.Name = userName;
				//设置账户的描述。
				up.Description = description;
				//设置一个值，该值表示用户是否不能更改密码。
				up.UserCannotChangePassword = canChangePwd;
				//设置一个值，该值表示密码是否永不过期。
				up.PasswordNeverExpires = pwdExpires;
				//将对象保存到当前的入账系统。
				up.Save();
				// FindByIdentity returns null when no group has that name; the next line then
				// throws, and the catch turns that into false.
				GroupPrincipal group = GroupPrincipal.FindByIdentity(pc, groupName);
				group.Members.Add(up);
				group.Save();

				#endregion
				result = true;
			} catch(Exception ) {
				result = false;
			}
			return result;
		}

		public static GroupPrincipal CreateGroup(string groupName, bool isSecurityGroup) {
			GroupPrincipal principal = null;
			try {
				// An existing group is returned unchanged; only a missing group is created, with
				// local scope. Null means the lookup or creation threw.
				principal = IsGroupExist(groupName);
				if(principal==null){
					PrincipalContext context = new PrincipalContext(ContextType.Machine);
					GroupPrincipal group = new GroupPrincipal(context);
					group.Name = groupName;
					group.IsSecurityGroup = isSecurityGroup;
					group.GroupScope = GroupScope.Local;
					group.Save();
					principal = group;
				}
			} catch(Exception) {
			}
			return principal;
		}

		public static GroupPrincipal IsGroupExist(string groupName) {
			GroupPrincipal principal = null;
			try {
				PrincipalContext context = new PrincipalContext(ContextType.Machine);
				GroupPrincipal group = new GroupPrincipal(context);
				PrincipalSearcher srch = new PrincipalSearcher(group);
				// Scans every group on the machine and stops at the first whose name matches
				// exactly (ordinal, case-sensitive).
				foreach (GroupPrincipal g in srch.FindAll()) {
					if (g != null) {
						if (g.Name.Equals(groupName)) {
							principal = g;
							break;
						}
					}
				}

			} catch(Exception ) {

			}
			return principal;
		}

		public static int UpdateGroupUsers(string groupName, List<string> usersName) {
			List<string> names = new List<string>();
			int result = 0;
			// A missing group is created as a non-security group; if none can be had, 0 is
			// returned.
			GroupPrincipal group = CreateGroup(groupName, false);
			if (group == null) {
				return result;
			}
			foreach (UserPrincipal user in group.GetMembers()) {
				if (usersName.Contains(user.Name)) {
					names.Add(user.Name);
					result++;
				} else {
					// Members not named in usersName have their accounts deleted, not just their
					// membership removed.
					user.Delete();
				}
			}
			foreach (string name in names) {
				// usersName is the caller's list and loses the names already present, so
				// afterwards it holds only names needing accounts.
				usersName.Remove(name);
			}
			// result is kept members plus accounts created; e.g. 3 names, 2 already members and 1
			// created, gives 3.
			foreach (string name in usersName) {
				if (CreateLocalWindowsAccount(name, ConfigurationManager.AppSettings["NewUserPassword"], name, "", groupName, false, false)) {
					result++;
				}
			}
			return result;
		}

		public static string GetDomain() {
			WindowsIdentity.GetCurrent();
			return Environment.UserDomainName;
		}
	}
}
