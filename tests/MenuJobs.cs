using System.IO;
using Xunit;

namespace Tests
{
    public class MenuJobs
    {
        [Fact]
        public void NewProfileWritesASaveFile()
        {
            using var play = new Play();
            play.Do("click New", "type NameInput Alice", "click OK");
            Assert.Single(play.Files("SaveData"));
            Assert.Contains("Alice", play.Screen());
            Assert.Equal("", play.Errors);
        }
    }
}
