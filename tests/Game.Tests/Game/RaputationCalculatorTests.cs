using Xunit;

namespace Tests
{
    public class RaputationCalculatorTests
    {
        [Fact]
        public void LevelStartsAtItsTotalAndProgressRunsWithinIt()
        {
            // Level 3 starts at 300 and level 4 at 600.
            Assert.Equal(300, RaputationCalculator.TotalRaputationForLevel(3));
            Assert.Equal(2, RaputationCalculator.LevelForRaputation(299));
            Assert.Equal(3, RaputationCalculator.LevelForRaputation(300));
            Assert.Equal(0.5f, RaputationCalculator.CurrentLevelProgressForExperience(450));
            // A new player is level 0 until the tutorial challenge's 10 raputation.
            Assert.Equal(0, RaputationCalculator.LevelForRaputation(9));
            Assert.Equal(1, RaputationCalculator.LevelForRaputation(10));
        }
    }
}
