using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.EditorJobs;

namespace Tests
{
    /// <summary>
    /// Editor rules checked through the running game: how level files load, save, undo, wire
    /// signals and replay.
    /// </summary>
    public class EditorRules
    {
        /// <summary>
        /// One BasicBar at 1,2 with asset id 0, the id that the settings' winTarget refers to
        /// below.
        /// </summary>
        const string Bar = "{\"assetName\":\"BasicBar\",\"assetID\":0,\"position\":\"1,2,0\",\"rotation\":\"0,0,0,1\"}";

        [Fact]
        public void OldLevelFilesGetTheirTypeFromTheGoal()
        {
            using var play = new Play();
            play.Do(Editor);
            var editor = Object.FindObjectOfType<ManagerEditor>();
            LevelData level = LevelData.Instance;

            // a goal and no type: a challenge with the default medals
            editor.LoadLevelData("{\"objects\":[" + Bar + "],\"settings\":{\"winTarget\":0}}");
            // One tuple per check, so a failing run shows every field at once. 540 and 0 are the
            // challenge's default time and score medals, and NO_NAME is the name of a file without
            // one.
            Assert.Equal((LevelData.LevelType.Challenge, "BasicBar", "NO_NAME", 540f, 0), (level.levelType, level.winTarget.name, level.levelName, level.timeMedal, level.scoreMedal));
            Assert.Equal("BasicBar 1,2 0", Props());

            // no settings keys at all: an arena of a minute with the default scores
            editor.LoadLevelData("{\"objects\":[],\"settings\":{}}");
            // With no winTarget there is no goal, so the guess falls to an arena: 60 seconds, top
            // score 1000, bottom score 10.
            Assert.Equal((LevelData.LevelType.Arena, null, 60f, 1000, 10), (level.levelType, level.winTarget, level.arenaTime, level.arenaTopScore, level.arenaBotScore));

            // a type given wins over the goal's guess
            editor.LoadLevelData("{\"objects\":[" + Bar + "],\"settings\":{\"winTarget\":0,\"levelType\":2}}");
            // levelType 2 is read as FreePlay even though the goal alone would make it a
            // challenge.
            Assert.Equal(LevelData.LevelType.FreePlay, level.levelType);

            // a file from before there were settings: an arena too
            editor.LoadLevelData("{\"objects\":[" + Bar + "]}");
            play.Do("frames 1");
            Assert.Equal((LevelData.LevelType.Arena, "BasicBar 1,2 0"), (level.levelType, Props()));
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void SavedLevelLoadsBackTheSame()
        {
            // The saved text must equal the loaded text byte for byte, so key order and number
            // forms such as 7 and 0.8660254 must be the serializer's own. That rotation is a 60
            // degree turn about z (sin 30 = 0.5, cos 30 = 0.866).
            using var play = new Play();
            // a turned, looping checkpoint track with its settings, and the goal, a grab trigger wired to it; the ids count the
            // editor's own track nodes, which the track's first node, fixed to the track, is not
            const string level = "{\"objects\":[{\"assetName\":\"GymnastStartPos\",\"assetID\":0,\"position\":\"-1,0,0\",\"rotation\":\"0,0,0,1\"}," +
                "{\"assetName\":\"Track\",\"assetID\":1,\"position\":\"2,0,0\",\"rotation\":\"0,0,0.5,0.8660254\",\"isCheckpoint\":1,\"isCyclical\":true," +
                "\"nodeCount\":3,\"node0\":\"0,0,0\",\"node1\":\"3,0,0\",\"node2\":\"3,2,0\",\"trackCurve\":\"EaseInOut\",\"trackMovementDur\":7," +
                "\"trackStartInterp\":0.5,\"trackPauseDur\":2,\"signalBehaviour\":2}," +
                "{\"assetName\":\"Trigger_Grabbable\",\"assetID\":5,\"position\":\"2,2.5,0\",\"rotation\":\"0,0,0,1\",\"signals\":[1]}]," +
                "\"settings\":{\"levelName\":\"Round\",\"winTarget\":5,\"levelType\":0,\"timeMedal\":45,\"scoreMedal\":250}}";
            // A fresh data folder may have no Levels folder, and the file must be in place before
            // the Load menu lists it.
            Directory.CreateDirectory(Path.Combine(play.DataDir, "Levels"));
            string file = Path.Combine(play.DataDir, "Levels", "round.lvl");
            File.WriteAllText(file, level);
            play.Do(Editor);
            play.Do("press EditorMenu", "click Data", "click Load", "click LevelFile", "press EditorMenu", "click Data", "click Save");
            Assert.Equal(level, File.ReadAllText(file));

            // After New clears the scene, the level is loaded again and compared in memory, so the
            // check does not rest on the file alone.
            play.Do("click New", "click OK", "click Data", "click Load", "click LevelFile");
            Assert.Equal(level, LevelSerializer.SerializeToJson(GameObject.Find("LevelRoot").transform));
            var trigger = Object.FindObjectOfType<Trigger_Grabbable>();
            // signals [1] names the track's asset id, so the trigger's single connection is the
            // track's processor.
            Assert.Equal(Object.FindObjectOfType<TrackMover>().MySignalProcessor, Assert.Single(trigger.GetConnectedProcessors()));
            // winTarget 5 names the trigger's asset id.
            Assert.Equal(trigger.gameObject, LevelData.Instance.winTarget);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void UndoAndRedoAddMoveAndDelete()
        {
            using var play = new Play();
            play.Do(Editor);
            play.Do(Go(2, 0));
            play.Do("press Add", "click AddItem#1", "frames 10", "press Select", "frames 10", "press Select");
            play.Do(Go(0, 1));
            play.Do("press Select", "frames 10", "press Select", "press Delete", "click OK", "frames 10");
            // Scenes newest first: after the delete, after the move, after the add, before
            // anything.
            string[] states = { "", "BasicBar 2,1 0", "BasicBar 2,0 0", "" };
            for (int i = 1; i < states.Length; i++)
            {
                play.Do("press EditorUndo");
                Assert.Equal(states[i], Props());
            }
            // An undo with nothing left to undo changes nothing and prints no error.
            play.Do("press EditorUndo");
            Assert.Equal("", Props());
            // Redo walks the same scenes back, ending with the delete.
            for (int i = states.Length - 2; i >= 0; i--)
            {
                play.Do("press EditorRedo");
                Assert.Equal(states[i], Props());
            }
            Assert.Contains("text Console: \"Redo: Removed object\"", play.Screen());

            // a new step after an undo drops what could be redone
            play.Do("press EditorUndo", "press Add", "click AddItem#4", "press EditorRedo");
            Assert.Equal("BasicBar 2,1 0; Rope 2,1 0", Props());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void SignalsRewireAndUnwire()
        {
            using var play = new Play();
            play.Do(Editor);
            // two tracks, the grab trigger above the right one wired to it; the trigger picked up, its settings open
            Object.FindObjectOfType<ManagerEditor>().LoadLevelData(("{'objects':[" + PlayJobs.Track(1, "-2,0", 0).Substring(1) + PlayJobs.Track(2, "2,0", 0) +
                PlayJobs.Obj(3, "Trigger_Grabbable", "2,2", ",'signals':[2]") + "],'settings':{'levelType':0}}").Replace('\'', '"'));
            play.Do(Go(2, 2));
            play.Do("press Select", "press Add");
            // Ordered by x: [0] is the left track at -2, [1] the right one at 2.
            TrackMover[] tracks = Object.FindObjectsOfType<TrackMover>().OrderBy(t => t.transform.position.x).ToArray();
            var trigger = Object.FindObjectOfType<Trigger_Grabbable>();

            // change it to the left track: the wire moves across
            play.Do("click Reconnect");
            play.Do(Go(-4, -2));
            play.Do("press Select");
            Assert.Equal(tracks[0].MySignalProcessor, Assert.Single(trigger.GetConnectedProcessors()));
            // The right track keeps no input once the wire has moved.
            Assert.Equal((1, 0), (tracks[0].MySignalProcessor.Inputs.Count, tracks[1].MySignalProcessor.Inputs.Count));

            play.Do("click Disconnect");
            Assert.Empty(trigger.GetConnectedProcessors());
            Assert.Empty(tracks[0].MySignalProcessor.Inputs);
            Assert.DoesNotContain("Connection", play.Screen());

            // wired again, then the track is deleted: the trigger drops the connection; undo brings both back
            play.Do("click SettingButton#1");
            play.Do(Go(-4, -2));
            play.Do("press Select", "click SettingButton#2");
            play.Do(Go(-4, -2));
            play.Do("press Select", "frames 10", "press Delete", "click OK", "frames 10");
            Assert.Empty(trigger.GetConnectedProcessors());
            play.Do("press EditorUndo");
            trigger = Object.FindObjectOfType<Trigger_Grabbable>();
            Assert.Equal("Track", Assert.Single(trigger.GetConnectedProcessors()).GetComponentInParent<PlaceableObject>().AssetName);

            // a selection of any prop takes one that has no input
            PlaceableObject picked = null;
            Object.FindObjectOfType<ManagerEditor>().MainCursorRef.StartSpecialSelection(EditorCursor.SpecialSelectionTarget.Any, true, true, null, p => picked = p);
            play.Do(Go(4, 2));
            play.Do("press Select");
            Assert.Equal(trigger, picked.GetComponent<Trigger_Grabbable>());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void ReplayRingKeepsTheNewestInOrder()
        {
            using var play = new Play();
            play.Do(Editor);
            var replay = Object.FindObjectOfType<ReplayManager>();
            // A ring of 8 is small enough for 30 frames to wrap it.
            replay.MaxKeyframes = 8;
            play.Do("press EditorMenu", "click Play");
            // about a keyframe every 2.4 frames: 30 frames fill the ring of 8 one and a half times
            for (int x = 1; x <= 30; x++)
                play.Do("move Head " + x + " 0", "frames 1");
            GameModeManager.Instance.SetState(GameState.Replay);
            play.Do("click Pause");
            Transform head = Object.FindObjectsOfType<GymnastBodyPart>().First(p => p.partType == GymnastBodyPart.PartType.Head).transform;
            float[] played = Enumerable.Range(0, 8).Select(k => { replay.PlaybackFrame = k; return head.position.x; }).ToArray();
            // evenly spaced, oldest first, up to the last frame's
            Assert.Single(played.Zip(played.Skip(1), (a, b) => b - a).Distinct());
            // The newest keyframe holds the last move, to 30. A first value above 1 shows the
            // oldest keyframes were overwritten.
            Assert.Equal((30f, true), (played[7], played[0] < played[1] && played[0] > 1f));
            Assert.Equal("", play.Errors);
        }
    }
}
