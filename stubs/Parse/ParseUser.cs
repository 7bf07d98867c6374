// Stand-in for the Parse SDK's ParseUser: sign-up, log-in and log-out against ParseClient's store
// (class "_User"; username and password are plain fields set through the indexer).
using System.Threading.Tasks;

namespace Parse
{
	public class ParseUser : ParseObject
	{
		internal static volatile ParseUser currentUser;

		public ParseUser() : base("_User")
		{
		}

		public static ParseUser CurrentUser
		{
			get { return currentUser; }
		}

		// Creates the account and logs it in.
		public Task SignUpAsync()
		{
			var snapshot = Snapshot();
			return ParseClient.Run<object>(() => {
				object username;
				snapshot.TryGetValue("username", out username);
				if (ParseClient.Table(className).Exists(x => Equals(x.GetValue("username"), username)))
				{
					throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Username " + username + " already taken.");
				}
				Apply(ParseClient.Save(className, null, snapshot));
				currentUser = this;
				return null;
			});
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseClient.Run(() => {
				var row = ParseClient.Table("_User").Find(x => Equals(x.GetValue("username"), username) && Equals(x.GetValue("password"), password));
				if (row == null)
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
				}
				var user = new ParseUser();
				user.Apply(row);
				currentUser = user;
				return user;
			});
		}

		// Forgets the user on this device at once, as the SDK does, then tells the server.
		public static Task LogOutAsync()
		{
			currentUser = null;
			return ParseClient.Run<object>(() => null);
		}
	}
}
