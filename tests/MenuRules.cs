/*
 * Checks of save data, arena placing and medals, input ownership, translations and time
 * formatting. Each test runs inside a new Play, so files go to that test's own data folder and the
 * game's statics start as a new process has them. The first, second, fourth and fifth tests call
 * the game's classes directly. The medal test builds a profile and then reads the host's printed
 * screen.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuRules
    {
        [Fact]
        public void PlayerSaveKeepsBestsThroughItsFile()
        {
            using var play = new Play();
            var save = new PlayerSave { PlayerName = "Ann" };
            // Three wins on one level are kept separately: the count becomes 3, the time keeps the
            // lowest (12.5) and the score keeps the highest (300), though no single run had both.
            save.MarkComplete("lvl", 20f, 100);
            save.MarkComplete("lvl", 25f, 300);
            save.MarkComplete("lvl", 12.5f, 50);
            save.MarkAllCollected("lvl");
            save.MarkLevelSetUnlocked("set");
            save.Serialize("ann");
            PlayerSave back = PlayerSave.Deserialize("ann");
            back.GetLevelData("lvl", out int count, out float time, out int score, out bool chalk);
            Assert.Equal((3, 12.5f, 300, true), (count, time, score, chalk));
            Assert.Equal(("Ann", "ann", true, false), (back.PlayerName, back.Filename, back.IsLevelSetUnlocked("set"), back.IsLevelSetUnlocked("other")));
            back.GetLevelData("other", out count, out time, out score, out chalk);
            // A level never played reads as zero count, infinite time and zero score, so any real
            // finishing time is a new best.
            Assert.Equal((0, float.PositiveInfinity, 0, false), (count, time, score, chalk));

            // an older file: an entry without counts, no unlocked sets
            File.WriteAllText(PlayerSave.GeneratePath("old"), "{\"playerName\":\"Old\",\"levelData\":{\"lvl\":{}}}");
            // An entry with no fields reads as one completion, and a file without unlocked sets
            // still loads.
            PlayerSave.Deserialize("old").GetLevelData("lvl", out count, out time, out score, out chalk);
            Assert.Equal((1, float.PositiveInfinity, 0, false), (count, time, score, chalk));
        }

        [Fact]
        public void ArenaPlaceAndMedals()
        {
            using var play = new Play();
            // arena_01's figures: top 3000, bottom 100, 8 athletes: a place every 363 points, the last from 0
            int[] scores = { 3500, 3000, 2999, 2637, 2636, 822, 821, 0, -5 };
            // Places are zero-based: 2637 is exactly 363 below the top and stays at 1, while 2636
            // drops to 2. Scores over the top stay 0, 0 gives 7, and a negative score gives 8, one
            // past the last athlete.
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 6, 7, 7, 8 }, scores.Select(s => LevelData.CalculatePlayerPlaceForArena(s, 3000, 100, 8)));
            // Medals by place, one-based here: 5 for first, 3 for second, 2 for third, 1 for
            // fourth and fifth, none after.
            Assert.Equal(new[] { 5, 3, 2, 1, 1, 0, 0, 0 }, Enumerable.Range(1, 8).Select(LevelData.CalculateMedalsForArena));
        }

        [Fact]
        public void MedalCountsAndSetUnlocks()
        {
            using var play = new Play();
            // medals at exactly the medal time and score; tutorials count one each on the map
            MenuJobs.Profile(play, save =>
            {
                // A time of 20 and a score of 100 are taken as meeting the medal marks exactly,
                // giving 3 medals. Adding one per tutorial gives 6 of 16, and the challenge set
                // alone is 13 of those 16.
                save.MarkComplete("challenge_01", 20f, 100);
                foreach (string level in new[] { "tutorial_01", "tutorial_02", "tutorial_03" })
                    save.MarkComplete(level, 10f, 0);
            });
            string map = play.Screen();
            Assert.Contains("button Tutorial: \"Tutorials\" \"3 / 3\"", map);
            Assert.Contains("button Challenge: \"Challenges\" \"3 / 13\"", map);
            Assert.Contains("text TotalMedals: \"Medals: 6 / 16\"", map);
            PlayerSave saved = PlayerSave.Deserialize("ann");
            // Showing the map unlocks and saves the tutorial set, but not the challenge set.
            Assert.Equal((true, false), (saved.IsLevelSetUnlocked("levelset_tutorial"), saved.IsLevelSetUnlocked("levelset_challenge")));

            play.Do("click Challenge");
            string levels = play.Screen();
            // A row lists name, best time, best score, then the medals earned; an unplayed entry
            // shows dashes.
            Assert.Contains("\"Challenge 1\" \"0:20.00\" \"100\" [MedalComplete] [MedalTime] [MedalScore]\n", levels);
            Assert.Contains("button LevelSelect_Entry#2: \"Challenge 2\" \"--\" \"--\"\n", levels);
            Assert.Contains("text ArenaPlace: \"--\"", levels);
            Assert.Contains("text TotalMedals: \"Medals: 3 / 13\"", levels);
            // a tutorial set has no medals to count
            play.Do("click Back", "click Tutorial");
            Assert.DoesNotContain("TotalMedals", play.Screen());
        }

        [Fact]
        public void InputOwnerStack()
        {
            using var play = new Play();
            GameObject a = new GameObject("a"), b = new GameObject("b"), c = new GameObject("c");
            InputOwner.PushOwner(a);
            // Thirty frames are run; at 1/60 s each that is 0.5 s, past the 0.4 s asked below.
            play.Do("frames 30");
            Assert.True(InputOwner.IsOwnerAndTimeHasElapsed(a, 0.4f));
            InputOwner.PushOwner(b);
            Assert.False(InputOwner.IsOwner(a));
            // A newly pushed owner's time starts from zero.
            Assert.False(InputOwner.IsOwnerAndTimeHasElapsed(b, 0.4f));
            play.Do("frames 30");
            // Popping an owner that is not on top removes it without restarting the top owner's
            // time, so b has had its 0.5 s.
            InputOwner.PopOwner(a);
            Assert.True(InputOwner.IsOwnerAndTimeHasElapsed(b, 0.4f));
            InputOwner.PushOwner(c);
            // When c is pushed and popped, b is owner again, but its time starts over.
            InputOwner.PopOwner(c);
            Assert.True(InputOwner.IsOwner(b));
            Assert.False(InputOwner.IsOwnerAndTimeHasElapsed(b, 0.4f));
            InputOwner.PopOwner(b);
            Assert.False(InputOwner.IsOwner(b));
        }

        [Fact]
        public void TextsAndTimes()
        {
            using var play = new Play();
            // A missing key comes back unchanged.
            Assert.Equal("no_such_key", LocManager.Instance.Translate("no_such_key"));
            Assert.Equal("Needs 5 medals (2 more)", LocManager.Instance.FormatTranslation("map_need_medals", 5, 2));
            Assert.True(LocManager.Instance.KeyExists("number_suffix_3") && !LocManager.Instance.KeyExists("number_suffix_4"));
            // A negative time shows as zero. 59.996 rounds up to 1:00.00 rather than showing 60
            // seconds, and 600.1 keeps its tenth as 10:00.10.
            Assert.Equal(new[] { "0:00.00", "1:05.25", "1:00.00", "10:00.10" },
                new[] { -1f, 65.25f, 59.996f, 600.1f }.Select(TimeFormatter.FormatSeconds));
        }
    }
}
