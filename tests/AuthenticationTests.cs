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
	}
}
