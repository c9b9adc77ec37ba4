public class Smoke { [Fact] public void Runs() => Assert.Equal("#FFFF8000", Fast.FastColor.FromHex("#FF8000").ToHex()); }
