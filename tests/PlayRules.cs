using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.PlayJobs;
using Object = UnityEngine.Object;
using Part = GymnastBodyPart.PartType;

namespace Tests
{
    public class PlayRules
    {
        class Recorder : IGameStateReactor
        {
            internal static readonly List<string> Log = new List<string>();
            void Note(string call, GameState s) => Log.Add(InitializationOrder + " " + call + " " + s + (Player != null ? " +g" : ""));
            public override void OnStateChange(GameState s) => Note("change", s);
            public override void ResetState(GameState s) => Note("reset", s);
            public override void OnStateInitLate(GameState s) => Note("late", s);
        }

        // The whole gymnast flying, as physics would move it: not resting on the ground while it flies.
        static void Fly() => Array.ForEach(Player.GetComponentsInChildren<Rigidbody>(), b => b.velocity = new Vector3(4f, 0f, 0f));

        [Fact]
        public void StateOrder()
        {
            using var play = new Play();
            Level(play, "");
            Recorder.Log.Clear();
            foreach (int order in new[] { 5, -30, 0 })
                new GameObject("r").AddComponent<Recorder>().InitializationOrder = order;
            GameModeManager.Instance.SetState(GameState.Editor);
            play.Do("frames 1");
            GameModeManager.Instance.SetState(GameState.Editor);
            GameModeManager.Instance.SetState(GameState.Game);
            play.Do("press Menu", "click Retry");
            // the gymnast, made by ManagerGame (order -20) as play starts, is gone once the editor's frame ends
            Assert.Equal(new[] { "change Editor", "late Editor", "change Game", "late Game", "reset Game", "late Game" }
                .SelectMany(c => new[] { -30, 0, 5 }.Select(o => o + " " + c + (o == -30 && c == "change Game" ? "" : " +g"))), Recorder.Log);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void CheckpointRestoreAndFullRetry()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "0,1.4") + Track(2, "3,3", 0) + Obj(3, "BasicBar", "1.75,1.4", ",'isCheckpoint':1"));
            TrackMover mover = Object.FindObjectOfType<TrackMover>();
            Rigidbody bar = Object.FindObjectsOfType<CheckpointReactorBasePhysics>().First(c => c.transform.position.x == 1.75f).GetComponentInChildren<Rigidbody>();
            play.Do("frames 30", "press Reset");
            Assert.Equal(0f, mover.CurrentInterp);
            Assert.InRange(GameUI.Instance.TimerValue, 0f, 0.02f);

            play.Do("frames 30", "press Action", "move Hand 1.75 1.4", "frames 15");
            float stored = mover.CurrentInterp;
            Vector3 barAt = bar.position;
            play.Do("frames 30");
            bar.position = new Vector3(9f, 9f, 0f);
            play.Do("press Action", "move Hand 3 0", "frames 10", "press Reset");
            Assert.InRange(mover.CurrentInterp - stored, -0.02f, 0.02f);
            Assert.Equal(barAt, bar.position);
            Assert.Equal((true, new Vector3(1.75f, 1.4f, 0f)), (Player.IsGrabbing, At(Part.Hand)));
            Assert.True(GameUI.Instance.TimerValue > 1f);

            // a full retry starts the level over and forgets the checkpoint
            play.Do("press Menu", "click Retry");
            Assert.InRange(mover.CurrentInterp, 0f, 0.01f);
            Assert.Equal(new Vector3(0f, 1.4f, 0f), At(Part.Hand));
            play.Do("frames 30", "press Action", "move Hand 3 0", "frames 10", "press Reset");
            Assert.Equal(new Vector3(0f, 1.4f, 0f), At(Part.Hand));
            Assert.InRange(GameUI.Instance.TimerValue, 0f, 0.02f);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void SignalWiring()
        {
            using var play = new Play();
            // the trigger bar, held from the start, wired to a track that stops with its signal and one that reverses without it
            Level(play, Obj(1, "Trigger_Grabbable", "0,1.4", ",'signals':[2,3]") + Track(2, "3,3", 1) + Track(3, "3,5", 2));
            TrackMover[] movers = Object.FindObjectsOfType<TrackMover>().OrderBy(m => m.transform.position.y).ToArray();
            SignalSource source = Object.FindObjectOfType<Trigger_Grabbable>();
            Assert.All(movers, m => Assert.Same(source, Assert.Single(m.MySignalProcessor.Inputs).Source));
            int[] Moves(int frames)
            {
                float[] before = movers.Select(m => m.CurrentInterp).ToArray();
                play.Do("frames " + frames);
                return movers.Select((m, i) => Math.Sign(m.CurrentInterp - before[i])).ToArray();
            }
            Assert.Equal(new[] { 0, 1 }, Moves(20));
            play.Do("press Action", "move Hand 1 0");
            Assert.Equal(new[] { 1, -1 }, Moves(10));

            // unwired, then the remaining wire moved over: the stopping track hears the bar again, the other moves freely
            source.RemoveConnection(0);
            Assert.Empty(movers[0].MySignalProcessor.Inputs);
            source.SetConnection(0, movers[0].MySignalProcessor);
            Assert.Empty(movers[1].MySignalProcessor.Inputs);
            play.Do("move Hand 0 1.4", "frames 15");
            Assert.Equal(new[] { 0, 1 }, Moves(20));
            Object.Destroy(source.gameObject);
            play.Do("frames 1");
            Assert.All(movers, m => Assert.Empty(m.MySignalProcessor.Inputs));
            Assert.Empty(Object.FindObjectsOfType<Wire>());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void ArenaRoundAndPlace()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "0,1.4"), "'levelType':1,'arenaTime':2,'arenaTopScore':3000,'arenaBottomScore':100");
            play.Do("press Action", "move Hand 0 2", "press Twist", "frames 8", "press Twist", "frames 8", "press Twist", "frames 8", "move Hand 0 1.4", "frames 2");
            play.Do("press Action", "move Hand 0 2", "frames 120");
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            play.Do("press Reset", "frames 2");
            string results = play.Screen().Replace("\r", "");
            Assert.Contains("text Place: \"2\"\n  text Name: \"Ann\"\n  text Points: \"" + 2900.ToString("N0") + "\"", results);
            int[] scores = results.Split('\n').Where(l => l.StartsWith("  text Points:")).Select(l => int.Parse(l.Split('"')[1].Replace(",", "").Replace(".", ""))).ToArray();
            Assert.Equal(8, scores.Length);
            Assert.Equal(scores.OrderByDescending(s => s), scores);
            Assert.True(scores[0] > 2900 && scores[2] < 2900);
            Assert.Equal(Object.FindObjectOfType<LevelCompleteMenu>().RowPlayerColor, Object.FindObjectsOfType<ArenaResults_AthleteEntry>().Single(e => e.NameLabel.text == "Ann").RowBG.color);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void ArenaEndsOnAHardHitToTheHead()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "3,1.4"), "'levelType':1,'arenaTime':60");
            play.Do("press Action", "frames 2");
            Rigidbody head = Player.GetBodyPart(Part.Head).GetComponent<Rigidbody>();
            head.velocity = new Vector3(0.1f, 0f, 0f);
            play.Do("move Head 3 1.4", "frames 2");
            Assert.False(Player.IsKOed);
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            head.velocity = new Vector3(20f, 0f, 0f);
            play.Do("move Head 0 0", "frames 2", "move Head 3 1.4", "frames 2");
            Assert.True(Player.IsKOed);
            Assert.Contains("menu LevelComplete", play.Screen());
        }

        [Fact]
        public void WinPaths()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "0,1.4") + Obj(2, "BasicBar", "3,1.4") + Obj(3, "WinRegion", "5,-3", ",'size':'2,2','mode':0,'look':1") +
                Obj(4, "Collectible", "1,-2") + Obj(5, "Collectible", "2,-2"), "'levelType':0,'winTarget':3");
            play.Do("press Action", "move Hand 3 1.4", "frames 20");
            Assert.True(Player.IsGrabbing);
            play.Do("press Action", "move Hand 1 -2");
            Fly();
            play.Do("frames 5", "move Hand 6 -2", "frames 40");
            play.Do("move Torso 6 -2", "frames 25", "move Torso 0 -5", "frames 5", "move Head 0.75 0", "move Torso 6 -2", "frames 20");
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            play.Do("frames 20");
            string won = play.Screen();
            Assert.Contains("menu LevelComplete", won);
            Assert.Contains("text Score: \"125\"", won);
            Assert.DoesNotContain("ChalkMedal", won);

            play.Do("click Retry", "press Action", "move Hand 1 -2", "frames 2", "move Hand 2 -2", "frames 2", "move Torso 6 -2", "frames 40");
            Assert.Contains("text ChalkMedal", play.Screen());
            PlayerSave.Deserialize("ann").GetLevelData("mine", out int count, out _, out int score, out bool chalk);
            Assert.Equal((2, 125, true), (count, score, chalk));
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void TrickPoints()
        {
            using var play = new Play();
            Challenge(play, "LevelSelect_Entry#1");
            void Shows(params string[] texts) => Assert.All(texts, t => Assert.Contains(t, play.Screen()));
            play.Do("press Action", "move Hand 0 2", "frames 1");
            Fly();
            play.Do("press Twist", "frames 8");
            play.Do("press Twist", "frames 8");
            Shows("text TrickCallout: \"Twist +350\"", "text TrickTotal: \"400\"");
            for (int i = 0; i < 8; i++)
                play.Do("move Head " + new[] { "0.75 0", "0 -0.75", "-0.75 0", "0 0.75" }[i % 4], "frames 2");
            Shows("text TrickCallout: \"Front Spin +75\"", "text TrickTotal: \"775\"");
            play.Do("frames 45");
Shows("text TrickCallout: \"Airtime +100\"", "text TrickTotal: \"875\"");
            play.Do("move Hand 1.75 1.4", "frames 60");
            Shows("text Points: \"875\"", "text ComboCount: \"1.5<size=40>x\"");

            play.Do("press Action", "move Hand 1.75 2", "frames 2", "move Head -0.75 0", "frames 20");
            Shows("text TrickCallout: \"Reverse Back Spin +50\"");
            play.Do("move Hand 1.75 1.4", "frames 60");
            Shows("text Points: \"950\"", "text ComboCount: \"1.9<size=40>x\"");
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void PropRules()
        {
            using var play = new Play();
            string path = ",'isCyclical':false,'nodeCount':3,'node0':'0,0,0','node1':'1.5,-1.5,0','node2':'0,-3,0'";
            // a tripwire and a tripwire track, each wired to a track that moves with its signal; a pose matcher wired to a screen
            Level(play, Obj(1, "Tripwire", "3,-3", ",'signals':[2]") + Track(2, "3,3", 0) + Obj(3, "TripwireTrack", "-4,0", ",'signals':[4]" + path) +
                Track(4, "-3,3", 0) + Obj(5, "BambooPole", "6,-2", ",'startAngle':20") + Obj(6, "TrackWall", "-8,0", path) + Obj(7, "SlackTrapeze", "8,4") +
                Obj(8, "PoseMatcher", "0,3", ",'signals':[9]") + Obj(9, "MessageScreen", "0,6", ",'msgList':['a','b']"));
            TrackMover[] movers = Object.FindObjectsOfType<TrackMover>().OrderBy(m => m.transform.position.x).ToArray();
            float[] Moved(string torso)
            {
                float[] before = movers.Select(m => m.CurrentInterp).ToArray();
                play.Do("move Torso " + torso, "frames 3", "move Torso 10 10", "frames 3");
                return movers.Select((m, i) => m.CurrentInterp - before[i]).ToArray();
            }
            // the first pose held for its time sends the screen its message (auto-advancing past the first)
            play.Do("frames 300");
            Assert.Equal("b", Object.FindObjectOfType<MessageScreen>().TextRef.text);
            Assert.Equal(new[] { 0f, 0f }, Moved("10 10"));
            float[] tripped = Moved("4 -3");
            Assert.True(tripped[0] == 0f && tripped[1] > 0f);
            // the track's nodes crossed out of order start it over; in order, the last one sends its signal
            Assert.Equal(0f, Moved("-4 -3")[0]);
            Assert.Equal(0f, Moved("-4 0")[0] + Moved("-2.5 -1.5")[0]);
            Assert.True(Moved("-4 -3")[0] > 0f);
            // a reset while the wire is tripped clears its signal
            play.Do("move Torso 4 -3", "frames 3", "press Reset", "frames 3");
            Assert.Equal(0f, Moved("10 10")[1]);

            BambooPole pole = Object.FindObjectOfType<BambooPole>();
            Assert.Equal(37.5f, pole.Sections[3].body.transform.eulerAngles.z, 1);
            play.Do("move Hand " + pole.BarRef.position.x + " " + pole.BarRef.position.y, "frames 3");
            Assert.True(Player.IsGrabbing);
            Assert.Equal(5, Object.FindObjectsOfType<Collider>().Count(c => c.name.StartsWith("TrackWall_")));
            SlackTrapeze trapeze = Object.FindObjectOfType<SlackTrapeze>();
            trapeze.BarBodyRef.position = new Vector3(9f, 3f, 0f);
            play.Do("frames 5");
            Assert.Equal(315f, trapeze.BarJointRef.targetRotation.eulerAngles.z, 1);
            Assert.All(trapeze.GetComponentsInChildren<VisualRope>(), r => Assert.Equal(9f, r.GetPointAt(r.PointCount - 1).pos.x));
            Assert.Equal("", play.Errors);
        }
    }
}
