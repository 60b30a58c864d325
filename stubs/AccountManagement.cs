// Stand-in for Windows' local account store (System.DirectoryServices.AccountManagement), which Mono lacks:
// an in-memory store of this machine's local users and groups, empty at first, for the run.
// Only the members src/Computer.cs calls. On Windows the framework's own assembly is referenced instead.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement {
	public enum ContextType { Machine }

	public enum GroupScope { Local }

	public class PrincipalContext {
		internal static readonly List<Principal> Store = new List<Principal>();

		public PrincipalContext(ContextType contextType) {
		}
	}

	public abstract class Principal {
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }

		public void Save() {
			if (PrincipalContext.Store.Contains(this)) {
				return; // changes to a saved principal are held on it
			}
			if (PrincipalContext.Store.Any(p => p.Name == Name)) {
				throw new InvalidOperationException("The account already exists: " + Name);
			}
			PrincipalContext.Store.Add(this);
		}

		public void Delete() {
			PrincipalContext.Store.Remove(this);
			foreach (GroupPrincipal g in PrincipalContext.Store.OfType<GroupPrincipal>()) {
				g.Members.Remove(this);
			}
		}
	}

	public class UserPrincipal : Principal {
		private string password;
		public bool UserCannotChangePassword { get; set; }
		public bool PasswordNeverExpires { get; set; }

		public UserPrincipal(PrincipalContext context) {
		}

		public void SetPassword(string newPassword) {
			password = newPassword ?? throw new ArgumentNullException(nameof(newPassword));
		}
	}

	public class GroupPrincipal : Principal {
		public bool? IsSecurityGroup { get; set; }
		public GroupScope? GroupScope { get; set; }
		public List<Principal> Members { get; } = new List<Principal>();

		public GroupPrincipal(PrincipalContext context) {
		}

		public IEnumerable<Principal> GetMembers() {
			return Members.ToList();
		}

		public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue) {
			return PrincipalContext.Store.OfType<GroupPrincipal>().FirstOrDefault(g => g.Name == identityValue);
		}
	}

	public class PrincipalSearcher {
		private readonly Principal filter;

		public PrincipalSearcher(Principal queryFilter) {
			filter = queryFilter;
		}

		public IEnumerable<Principal> FindAll() {
			return PrincipalContext.Store.Where(p => p.GetType() == filter.GetType()).ToList();
		}
	}
}
