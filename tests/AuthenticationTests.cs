/*
 * Checks that AuthenticationUtility accepts a name only together with the password it was added
 * with. It must refuse a wrong password, an unknown name and a password with a near-equal digest.
 */
using Xunit;

public class AuthenticationTests : WebRoot
{
	[Fact]
	public void RegisteredUserLogsInAndOthersAreRefused()
	{
		AuthenticationUtility authentication = new AuthenticationUtility();
		authentication.addUserToFile("alice", "secret");
		authentication.addUserToFile("bob", "hunter2");
		Assert.True(authentication.verifyUser("alice", "secret"));
		Assert.True(authentication.verifyUser("bob", "hunter2"));
		Assert.False(authentication.verifyUser("alice", "hunter2"));
		Assert.False(authentication.verifyUser("carol", "secret"));

		// Their MD5 digests differ only in bytes above 127.
		authentication.addUserToFile("dave", "18792");
		Assert.False(authentication.verifyUser("dave", "81235"));
	}
}
