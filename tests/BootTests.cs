using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        static long Money(string output, int nth)
        {
            var m = Regex.Matches(output, @"Menu/UI/Top/Canvas/Money: (\d+)");
            return long.Parse(m[nth].Groups[1].Value);
        }

        [Fact]
        public void TapsEarnMoneyThatASecondStartShowsAgain()
        {
            string folder = Play.NewFolder();
            string first = Play.Run(folder, "player", "wait 5", "show Menu/UI/Top", "tap 40", "show Menu/UI/Top", "quit");
            Assert.Contains("Menu/UI/Top/Canvas/WorldLevel: 1", first);
            Assert.True(Money(first, 1) > Money(first, 0), first);
            Assert.DoesNotContain("Exception", first);

            string second = Play.Run(folder, "player", "wait 3", "show Menu/UI/Top", "quit");
            Assert.Equal(Money(first, 1), Money(second, 0));
        }
    }
}
