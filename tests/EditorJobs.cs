/*
 * Plays the level editor through scripted input on a Play session and checks the placed props, the
 * screen text, the level files and the replay. Editor is the opening script: a profile named Ann,
 * selected, and the editor opened; Go turns a cursor offset into axis holds; Props prints the
 * props as the text the asserts compare. Each test opens its own Play in a using block and runs
 * its Do steps in order, since each step starts where the last one left the cursor, selection and
 * menus; each ends by checking that Errors is empty.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EditorJobs
    {
        /// <summary>
        /// Also imported by EditorRules through a static using, together with Go and Props.
        /// </summary>
        internal static readonly string[] Editor = { "click New", "type NameInput Ann", "click OK", "click Select", "click Edit", "frames 3" };

        // The cursor moves a unit per 30 frames (at the starting zoom).
        internal static string[] Go(int x, int y) =>
            new[] { "axis CursorX " + Math.Sign(x), "frames " + 30 * Math.Abs(x), "axis CursorX 0", "axis CursorY " + Math.Sign(y), "frames " + 30 * Math.Abs(y), "axis CursorY 0" };

        // The level's props (track nodes left out): name, position, angle.
        internal static string Props() => string.Join("; ", UnityEngine.Object.FindObjectsOfType<PlaceableObject>()
            .Where(p => p.AssetName != "" && p.AssetName != "GymnastStartPos")
            .Select(p => FormattableString.Invariant($"{p.AssetName} {R(p.transform.position.x)},{R(p.transform.position.y)} {Math.Round(p.transform.eulerAngles.z)}")));

        /// <summary>
        /// Rounds to two places, then adding 0f turns a -0 into +0, so a coordinate such as -0.001
        /// prints as 0 in Props rather than -0; 1.0149 gives 1.01.
        /// </summary>
        static float R(float v) => (float)Math.Round(v, 2) + 0f;

        [Fact]
        public void CursorEditing()
        {
            using var play = new Play();
            play.Do(Editor);
            // AddItem#4 is a Rope held at the cursor: 60 frames at CursorX 1 carry it two units
            // before Select drops it, hence Rope 2,0 0.
            play.Do("press Add", "click AddItem#4", "axis CursorX 1", "frames 60", "axis CursorX 0", "press Select");
            Assert.Equal("Rope 2,0 0", Props());
            // unsnapped, the zoomed-out cursor moves faster; a prop turned as it is held
            play.Do("press EditorTogglePosSnap", "press EditorZoomIn", "press Add", "click AddItem#1", "axis CursorY 1", "frames 30", "axis CursorY 0",
                "axis Rotate 1", "frames 30", "axis Rotate 0", "press Select");
            // eulerAngles.z reads in 0..360, so the 30 frames of Rotate come out as 315;
            // unsnapped, the 30 frames of CursorY leave the bar at a height of 1.01 rather than a
            // whole unit.
            Assert.Equal("Rope 2,0 0; BasicBar 2,1.01 315", Props());
            // both picked, moved left and turned a quarter about the cursor
            play.Do("hold MultiSelect", "frames 1", "press Select", "axis CursorY -1", "frames 30", "axis CursorY 0", "press Select", "release MultiSelect", "frames 1",
                "axis CursorX -1", "frames 30", "axis CursorX 0", "axis Rotate 1", "frames 60", "axis Rotate 0", "press Select");
            // The cursor ends on the rope, now at 0.99,0 after the 1.01 step left, and is the
            // pivot: 60 frames of Rotate take 90 degrees off both angles (0 to 270, 315 to 225),
            // the rope on the pivot stays put, and the bar's offset of 0,1.01 turns to 1.01,0,
            // which lands it at 2,0.
            Assert.Equal("Rope 0.99,0 270; BasicBar 2,0 225", Props());
            // The cursor still rests on the rope, so Select picks the rope; the Delete prompt must
            // be confirmed with OK before it goes.
            play.Do("press Select", "press Delete");
            Assert.Contains("text Message: \"Delete this object?\"", play.Screen());
            play.Do("click OK");
            Assert.Equal("BasicBar 2,0 225", Props());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void ObjectSettings()
        {
            using var play = new Play();
            play.Do(Editor);
            // Go(2, 0) holds CursorX at 1 for 60 frames; its Y half becomes CursorY 0 for 0
            // frames, which moves nothing.
            play.Do(Go(2, 0));
            // The second Add opens the new track's settings; the assert below reads each choice
            // back from TrackMover, from the Track's path and from the checkpoint target.
            play.Do("press Add", "click AddItem#5", "frames 10", "press Add", "choose Dropdown#1 2", "click Toggle", "choose Curve 1",
                "slide Slider#1 7", "slide Slider#2 2", "slide Slider#3 0.5", "choose Dropdown#2 2", "click SettingButton");
            var mover = UnityEngine.Object.FindObjectOfType<TrackMover>();
            Assert.Equal(("EaseInOut", 7f, 2f, 0.5f, TrackMover.SignalBehavior.ReverseIfNoSignal, true, true),
                (mover.SelectedCurve, mover.MovementDuration, mover.PauseDuration, mover.StartInterp, mover.signalBehavior,
                mover.GetComponent<Track>().Path.Cyclical, mover.GetComponent<ICheckpointTarget>().IsCheckpoint()));

            // a grab trigger above it, the level's goal, signals the track
            play.Do(Go(0, 2));
            play.Do("press Add", "click AddItem#10", "press Add", "choose Dropdown#1 1", "click SettingButton#1");
            // Back down on the track, Select picks it as the other end of the wiring the trigger's
            // settings opened, and the Connection line then names both ends.
            play.Do(Go(0, -2));
            play.Do("press Select");
            Assert.Contains("text Connection: \"Grab Trigger -> Track\"", play.Screen());
            var trigger = UnityEngine.Object.FindObjectOfType<Trigger_Grabbable>();
            Assert.Equal(trigger.gameObject, LevelData.Instance.winTarget);
            Assert.Equal(LevelData.LevelType.Challenge, LevelData.Instance.levelType);
            // Assert.Single also checks that the trigger holds exactly one connection.
            Assert.Equal(mover.MySignalProcessor, Assert.Single(trigger.GetConnectedProcessors()));

            // a bamboo pole's start angle, set in 5-degree steps, opens where it was left
            play.Do("click SettingButton#2", "frames 10");
            play.Do(Go(2, 0));
            play.Do("press Add", "click AddItem#9", "frames 10", "press Add", "slide Slider 4", "click SettingButton", "frames 10", "press Select", "press Add");
            // Counting 5-degree steps, 4 stands for 20 degrees and -9..9 for -45 to 45; the
            // reopened settings show the stored 4.
            Assert.Contains("slider Slider: 4 [-9..9]", play.Screen());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void LevelFiles()
        {
            using var play = new Play();
            play.Do(Editor);
            play.Do(Go(1, 0));
            play.Do("press Add", "click AddItem#1", "frames 10", "press Select", "frames 10", "press Select");
            // The bar, dropped at 1,0 and picked up again, is carried one more unit, so its last
            // drop, and the position play finds it at, is 2,0.
            play.Do(Go(1, 0));
            play.Do("press Select", "press EditorMenu", "click Play", "frames 2");
            // played where it was last dropped
            Assert.Contains("menu GameUI", play.Screen());
            Assert.Equal(new Vector3(2f, 0f, 0f), UnityEngine.Object.FindObjectOfType<Grabbable>().transform.position);
            play.Do("press Menu", "click Edit", "frames 3");
            Assert.Equal("BasicBar 2,0 0", Props());
            play.Do("press EditorMenu", "click Data", "type LevelName My Level:", "choose MedalSeconds 45", "type MedalPoints 250", "click Save");
            string file = Assert.Single(play.Files("Levels"));
            // The level name appears with its space made a dash and its colon left out, followed
            // by 0; only the end of the path is checked.
            Assert.EndsWith("_My-Level0.lvl", file);
            string saved = File.ReadAllText(file);
            // New with OK empties the level, so the Load below has to bring the bar and the
            // settings back from the file.
            play.Do("click New", "click OK");
            Assert.Equal("", Props());
            play.Do("click Data", "click Load", "click LevelFile");
            Assert.Equal("BasicBar 2,0 0", Props());
            Assert.Equal(("My Level:", 45f, 250), (LevelData.Instance.levelName, LevelData.Instance.timeMedal, LevelData.Instance.scoreMedal));
            // saved as a second file, which later saves and Delete then go to; the first stays as it was
            play.Do("press EditorMenu", "click Data", "click SaveAs", "click Data", "click Load");
            Assert.Contains("button LevelFile#2", play.Screen());
            // The copy is the only file whose path differs from the first, and it holds the same
            // text as the first save.
            string copy = Assert.Single(play.Files("Levels"), f => f != file);
            Assert.Equal(saved, File.ReadAllText(copy));
            play.Do("press UICancel", "press EditorMenu", "click Data", "choose LevelType 1", "slide ArenaLength 2", "type ArenaTopScore 5000", "type ArenaBotScore 20", "click Save");
            // For an arena (LevelType 1) the settings object holds levelName, the arena fields and
            // levelType and no medal keys; ArenaLength at 2 is written as arenaTime 90.
            Assert.EndsWith("\"settings\":{\"levelName\":\"My Level:\",\"arenaTime\":90,\"arenaTopScore\":5000,\"arenaBottomScore\":20,\"levelType\":1}}",
                File.ReadAllText(copy));
            Assert.Equal(saved, File.ReadAllText(file));
            play.Do("click Delete", "click OK");
            // Delete removed the copy, the file in use, and cleared the level.
            Assert.Equal(new[] { file }, play.Files("Levels"));
            Assert.Equal("", Props());
            play.Do("press EditorMenu", "click Quit", "frames 2");
            Assert.Contains("menu LevelSetSelect", play.Screen());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void Replays()
        {
            using var play = new Play();
            PlayJobs.Challenge(play, "LevelSelect_Entry#1");
            play.Do("press Action", "move Hand 2 -1", "frames 30", "move Hand 3.5 1.4", "frames 20", "click Replay", "click Pause", "slide Playback 0.5");
            Transform hand = UnityEngine.Object.FindObjectsOfType<GymnastBodyPart>().First(p => p.partType == GymnastBodyPart.PartType.Hand).transform;
            var replay = UnityEngine.Object.FindObjectOfType<ReplayManager>();
            // Playback at 0.5 falls inside the 30 frames the hand was held at 2,-1; at 1 it shows
            // where the hand ended.
            Assert.Equal(new Vector3(2f, -1f, 0f), hand.position);
            play.Do("slide Playback 1");
            Assert.Equal(new Vector3(3.5f, 1.4f, 0f), hand.position);
            play.Do("click JumpToStart");
            Assert.Equal(0f, replay.PlaybackPercentage);
            play.Do("click Play", "frames 5");
            float played = replay.PlaybackPercentage;
            play.Do("click FastForward", "frames 5");
            // Five normal frames reach played, p; five fast-forward frames add 3p to make 4p, and
            // the five rewind frames below take the same 3p back off, to p; both are compared to 4
            // places.
            Assert.Equal(4 * played, replay.PlaybackPercentage, 4);
            play.Do("click Rewind", "frames 5");
            Assert.Equal(played, replay.PlaybackPercentage, 4);

            play.Do("click Pause", "click MarkStart", "click Play", "frames 10", "click MarkEnd", "click Export", "frames 200");
            string video = Assert.Single(Directory.GetFiles(Path.Combine(play.DataDir, "Desktop", "Pro Gymnast Videos")));
            // The export is compared as text: its encoding settings line and the frame count for
            // the span marked between MarkStart and MarkEnd.
            Assert.Equal("MP4 1920x1080 30 fps, bitrate 10485760, keyframe interval 3\nframes 6\n", File.ReadAllText(video));
            play.Do("click Exit");
            Assert.Contains("menu LevelComplete", play.Screen());
            Assert.DoesNotContain("ReplayMenu", play.Screen());

            // a retried run is recorded from its own start
            play.Do("click Retry", "frames 5", "press Action", "move Hand 1 -2", "frames 30", "move Hand 3.5 1.4", "frames 20", "click Replay", "click Pause", "click JumpToStart");
            Assert.Equal(new Vector3(0f, 1.4f, 0f), hand.position);
            play.Do("slide Playback 0.5");
            // Halfway now shows the retried run's first hold at 1,-2, not the first run's 2,-1.
            Assert.Equal(new Vector3(1f, -2f, 0f), hand.position);
            Assert.Equal("", play.Errors);
        }
    }
}
