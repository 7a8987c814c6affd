/*
 * Drives the menus ahead of play: creating, renaming and deleting profiles, the level-set map and
 * level list with their medals, stepping back with UICancel, the settings and their effect in a
 * level, and input glyphs. Profile writes a PlayerSave to its file directly, so a test sets up
 * progress without playing, then comes back into the profile screen to pick it. Each test starts
 * its own Play in a using block and reads results from Screen text, files under DataDir or objects
 * in the scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuJobs
    {
        // A profile made as the game makes one (PlayerSave, its own file), chosen once ProfileSelect lists it again.
        internal static void Profile(Play play, Action<PlayerSave> progress)
        {
            var save = new PlayerSave { PlayerName = "Ann" };
            progress(save);
            // The argument is the save file's base name, the same name Deserialize takes back in
            // Profiles.
            save.Serialize("ann");
            play.Do("click Back", "click Start", "click Select");
        }

        [Fact]
        public void Profiles()
        {
            using var play = new Play();
            play.Do("click New", "type NameInput", "click OK");
            // OK with an empty name writes no save file and leaves the name entry open, as the
            // typing that follows shows.
            Assert.Empty(play.Files("SaveData"));
            // a submit press ends the name's editing; held on as it starts the editing again, it does not end it once more
            var name = GameObject.Find("NameInput").GetComponent<TMPro.TMP_InputField>();
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(name.gameObject);
            play.Do("hold UISubmit", "frames 1");
            Assert.False(name.isFocused);
            name.ActivateInputField();
            play.Do("frames 2", "release UISubmit");
            Assert.True(name.isFocused);
            play.Do("type NameInput Alice", "click OK", "click Rename", "type NameInput Bob", "click OK");
            // Renaming keeps one file: the profile first saved as Alice is found by its file under
            // the name Bob.
            string file = Assert.Single(play.Files("SaveData"));
            Assert.Equal("Bob", PlayerSave.Deserialize(Path.GetFileNameWithoutExtension(file)).PlayerName);
            play.Do("click Select");
            Assert.Equal("Bob", PlayerSave.Current.PlayerName);
            Assert.Contains("menu LevelSetSelect", play.Screen());
            play.Do("click Back", "click Delete");
            Assert.Empty(play.Files("SaveData"));
            Assert.DoesNotContain("Bob", play.Screen());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void LevelSetMap()
        {
            using var play = new Play();
            Profile(play, s => s.MarkComplete("tutorial_01", 30f, 0));
            string map = play.Screen();
            // The total adds the sets' counts shown on the buttons: 1 of 3 in Tutorials and 0 of
            // 13 in Challenges make 1 / 16.
            Assert.Contains("text TotalMedals: \"Medals: 1 / 16\"", map);
            Assert.Contains("button Tutorial: \"Tutorials\" \"1 / 3\"", map);
            Assert.Contains("button Challenge: \"Challenges\" \"0 / 13\"", map);
            play.Do("click Challenge");
            Assert.Contains("\"Challenge 2\"", play.Screen());
            play.Do("click Back", "click Edit", "frames 1");
            // (.|\n)* lets the match run across lines, so the screen must start with the game
            // scene and list EditMenu somewhere after.
            Assert.Matches("^scene: game(.|\n)*menu EditMenu", play.Screen());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void LevelSelect()
        {
            using var play = new Play();
            Profile(play, s =>
            {
                s.MarkComplete("challenge_01", 15.5f, 50);
                s.MarkComplete("challenge_02", 40f, 600);
                s.MarkAllCollected("challenge_02");
                s.MarkComplete("arena_01", 30f, 2700);
            });
            play.Do("click Challenge");
            string screen = play.Screen();
            // Times print as minutes:seconds with two decimals, 15.5 as 0:15.50; 15.5 seconds and
            // 50 points earn the time medal but not the score one, 40 seconds and 600 points the
            // reverse, and MarkAllCollected adds the chalk one.
            Assert.Contains("button LevelSelect_Entry#1: \"Challenge 1\" \"0:15.50\" \"50\" [MedalComplete] [MedalTime]\n", screen);
            Assert.Contains("button LevelSelect_Entry#2: \"Challenge 2\" \"0:40.00\" \"600\" [MedalComplete] [MedalScore] [MedalChalk]\n", screen);
            // N0 formats with the running culture's group separator, so the expectation follows
            // the machine's culture rather than a fixed comma.
            Assert.Contains("text ArenaBestScore: \"" + 2700.ToString("N0") + "\"", screen);
            Assert.Contains("text ArenaPlace: \"Best place: 2nd\"", screen);
            Assert.Contains("text ArenaMedalCount: \"3\"", screen);
            // 8 = 2 medals for Challenge 1 (complete, time) + 3 for Challenge 2 (complete, score,
            // chalk) + 3 arena medals.
            Assert.Contains("text TotalMedals: \"Medals: 8 / 13\"", screen);
            play.Do("click Arena", "frames 1");
            Assert.StartsWith("scene: game", play.Screen());
            Assert.Equal(LevelData.LevelType.Arena, LevelData.Instance.levelType);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void BackAndReturn()
        {
            using var play = new Play();
            play.Do("click New", "press UICancel");
            // UICancel right after New stays on the name screen; the OK that follows still goes
            // through.
            Assert.Contains("menu NewProfile", play.Screen());
            play.Do("click OK", "click Rename", "press UICancel");
            Assert.Contains("menu ProfileSelect", play.Screen());
            play.Do("click Select", "click Tutorial", "click LevelSelect_Entry#2", "frames 2", "press Menu", "click Quit", "frames 1");
            // Quit from inside a tutorial level returns to that set's level list, and each
            // UICancel from there goes one menu back.
            Assert.Contains("menu LevelSelect", play.Screen());
            play.Do("press UICancel");
            Assert.Contains("menu LevelSetSelect", play.Screen());
            play.Do("press UICancel");
            Assert.Contains("menu ProfileSelect", play.Screen());
            play.Do("press UICancel");
            Assert.Contains("menu TitleScreen", play.Screen());
        }

        [Fact]
        public void Settings()
        {
            using var play = new Play();
            play.Do("click Back", "click Settings", "choose GameSpeed 0", "choose ControlSetting 1", "choose FocusFactor 0", "choose GrabAssist 0");
            string prefs = File.ReadAllText(Path.Combine(play.DataDir, "PlayerPrefs.txt"));
            // Each setting is written at once as a tab-separated line; the Replace drops carriage
            // returns so the check holds with either line ending.
            Assert.Contains("GameSpeed\t0\nControlSetting\t1\nFocusFactor\t0\nGrabAssist\t0", prefs.Replace("\r", ""));
            play.Do("click Back", "click Start", "click New", "click OK", "click Select", "click Tutorial", "click LevelSelect_Entry#2", "frames 2");
            Assert.Equal(0.6667f, Time.timeScale);
            var swapper = UnityEngine.Object.FindObjectOfType<GymnastControllerSwapper>();
            // Each controller is enabled exactly when its type is Simplified, which ControlSetting
            // 1 chose.
            Assert.All(swapper.Controllers, c => Assert.Equal(c.controlType == GymnastControllerSwapper.ControlType.Simplified, c.controller.enabled));
            play.Do("hold Focus", "frames 30");
            // With FocusFactor 0, holding Focus for 30 frames scales time by 0.1: 0.6667 times 0.1
            // is 0.06667, compared to 4 places.
            Assert.Equal(0.6667f * 0.1f, Time.timeScale, 4);
        }

        [Fact]
        public void InputGlyphsAndText()
        {
            using var play = new Play();
            play.Do("click Back", "click Settings", "hold UISubmit", "frames 1");
            var model = UnityEngine.Object.FindObjectOfType<ControllerModel>();
            // Holding UISubmit shows the first bottom-row button with the Pressed material while
            // its neighbour keeps Default.
            Assert.Equal("Pressed", model.ActionBotRow[0].renderer.sharedMaterial.name);
            Assert.Equal("Default", model.ActionBotRow[1].renderer.sharedMaterial.name);
            play.Do("release UISubmit", "click Back", "click Start", "click New", "click OK", "click Select", "click Tutorial", "click LevelSelect_Entry#2", "frames 2");
            Assert.Equal("Press <sprite name=\"glyph_button_y\"> to retry, <sprite name=\"glyph_start\"> for the menu",
                GameUI.Instance.RetryPromptLabelRef.text);
            // An action with no glyph gives the fixed text [IMG MISSING].
            Assert.Equal("[IMG MISSING]", InputGlyphHelper.Instance.GetGlyphStringForUI("NoSuchAction"));
            // a glyph for one half of the stick's axis is not the whole axis's
            ControllerGlyphs glyphs = InputGlyphHelper.Instance.controllerGlyphs;
            // Concat puts the new half-axis entry for element 0 ahead of all existing entries, so
            // a lookup taking the first entry for that element would meet it first.
            glyphs.Glyphs = new[] { new ControllerGlyphs.GlyphEntry { elementID = 0, axisRange = Rewired.AxisRange.Negative, sprite = new Sprite { name = "glyph_left" } } }.Concat(glyphs.Glyphs).ToArray();
            Assert.Equal("<sprite name=\"glyph_left_stick_x\">", InputGlyphHelper.Instance.GetGlyphStringForUI("LegsHorizontal"));
        }
    }
}
