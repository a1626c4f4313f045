using System.Linq;
using Xunit;

// One short test a job of ../shared/DESIGN.md, driving the game through the host as a player would.
public class JobTests : Play {
	[Fact]
	public void Job01_StartShowsTheStageListWithCoinsAndTokens() {
		var screen = Boot() + Do("screen");
		Assert.Contains("stage01: 1", screen);
		Assert.Contains("coins: 0", screen);
		Assert.Contains("tokens: 0", screen);
		// Counts the lines that start with "lock:" on the start screen.
		Assert.Equal(59, screen.Split('\n').Count(l => l.StartsWith("lock:")));
	}

	[Fact]
	public void Job02_ANormalStageIsWonAndUnlocksTheNext() {
		Boot();
		PlayStage();
		// Up to 40 s of shooting, then 3 s more for the win summary to appear.
		Assert.True(ShootUntil(() => !InGameMgr.Instance.InGame, 40));
		var summary = Do("wait 3", "screen");
		Assert.Contains("winTitle", summary);
		Assert.True(Data.GetStageHistory(PlayMode.Normal, 0).star > 0);
		Assert.False(Data.GetStageHistory(PlayMode.Normal, 1).locked);
		Assert.True(Data.GameCoin > 0);
	}
}
