using aspNetPOP3;
using Xunit;

namespace Telrino.Tests.Pop3
{
	/// <summary>
	/// The spam check POP3.CheckBlackList runs on a message's headers.
	/// </summary>
	public class BlackListCheckerTests
	{
		[Fact]
		public void EntriesMatchRegardlessOfCase_BlankEntriesAreIgnored()
		{
			BlackListChecker checker = new BlackListChecker();
			checker.Entries.AddRange(new[] { "", "   ", " Spam@Bad.test " });

			checker.LoadText("From: friend@good.test\r\nSubject: Lunch\r\n");
			Assert.False(checker.IsBlackListed());

			checker.LoadText("From: SPAM@BAD.TEST\r\nSubject: Offer\r\n");
			Assert.True(checker.IsBlackListed());
		}
	}
}
