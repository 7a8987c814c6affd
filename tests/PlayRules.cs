using System;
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
        [Fact]
        public void CheckpointRestoreAndFullRetry()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "0,1.4") + Track(2, "3,3", 0) + Obj(3, "BasicBar", "1.75,1.4", ",'isCheckpoint':1"));
            TrackMover mover = Object.FindObjectOfType<TrackMover>();
            Rigidbody bar = Object.FindObjectsOfType<CheckpointReactorBasePhysics>().First(c => c.transform.position.x == 1.75f).GetComponentInChildren<Rigidbody>();
            // no checkpoint yet: a reset starts the level over
            play.Do("frames 30", "press Reset");
            // With no checkpoint taken, a reset puts the mover back at exactly zero.
            Assert.Equal(0f, mover.CurrentInterp);
            Assert.InRange(GameUI.Instance.TimerValue, 0f, 0.02f);

            // the checkpoint stores the props as they are, and a reset brings them back
            play.Do("frames 30", "press Action", "move Hand 1.75 1.4", "frames 15");
            float stored = mover.CurrentInterp;
            Vector3 barAt = bar.position;
            play.Do("frames 30");
            // The bar is knocked away after the checkpoint, so the reset has to put it back rather
            // than just leave it there.
            bar.position = new Vector3(9f, 9f, 0f);
            play.Do("press Action", "move Hand 3 0", "frames 10", "press Reset");
            // The mover must be back within 0.02 of the value it had when the checkpoint was
            // taken.
            Assert.InRange(mover.CurrentInterp - stored, -0.02f, 0.02f);
            Assert.Equal(barAt, bar.position);

            // a full retry starts the level over and forgets the checkpoint
            play.Do("press Menu", "click Retry");
            Assert.InRange(mover.CurrentInterp, 0f, 0.01f);
            // After a retry the hand is back on the first bar at 0,1.4, and a later reset returns
            // there too, not to the checkpoint.
            Assert.Equal(new Vector3(0f, 1.4f, 0f), At(Part.Hand));
            play.Do("frames 30", "press Action", "move Hand 3 0", "frames 10", "press Reset");
            Assert.Equal(new Vector3(0f, 1.4f, 0f), At(Part.Hand));
            Assert.InRange(GameUI.Instance.TimerValue, 0f, 0.02f);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void RetryPromptAfterFiveSecondsInOneFlight()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "0,1.4") + Obj(2, "BasicBar", "3,1.4"));
            // four seconds in the air, a grab, then three more: no prompt until this flight's own five
            play.Do("press Action", "move Hand 0 -3", "frames 300", "move Hand 3 1.4", "frames 2", "press Action", "move Hand 0 -3", "frames 225");
            Assert.False(GameUI.Instance.RetryPromptShowing);
            play.Do("frames 300");
            Assert.True(GameUI.Instance.RetryPromptShowing);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void SignalWiring()
        {
            using var play = new Play();
            // the trigger bar, held from the start, wired to a track that stops with its signal and one that reverses without it
            Level(play, Obj(1, "Trigger_Grabbable", "0,1.4", ",'signals':[2,3]") + Track(2, "3,3", 1) + Track(3, "3,5", 2));
            // Ordered by height, movers[0] is track 2 at y 3 and movers[1] is track 3 at y 5.
            TrackMover[] movers = Object.FindObjectsOfType<TrackMover>().OrderBy(m => m.transform.position.y).ToArray();
            SignalSource source = Object.FindObjectOfType<Trigger_Grabbable>();
            int[] Moves(int frames)
            {
                float[] before = movers.Select(m => m.CurrentInterp).ToArray();
                play.Do("frames " + frames);
                // Only the sign of each change is compared, so only the direction of travel
                // matters, not the speed.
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
            // Destroy takes effect at the end of a frame, so one frame runs before the wires and
            // inputs are checked.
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
            // The results are not up after these frames; the reset below brings them up.
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            play.Do("press Reset", "frames 2");
            // Carriage returns are dropped so the multi-line expectation below matches whatever
            // line ending the screen dump uses.
            string results = play.Screen().Replace("\r", "");
            Assert.Contains("text Place: \"2\"\n  text Name: \"Ann\"\n  text Points: \"" + 2900.ToString("N0") + "\"", results);
            // The N0 format puts the culture's group separator into the points, so both comma and
            // period are stripped before parsing.
            int[] scores = results.Split('\n').Where(l => l.StartsWith("  text Points:")).Select(l => int.Parse(l.Split('"')[1].Replace(",", "").Replace(".", ""))).ToArray();
            Assert.Equal(scores.OrderByDescending(s => s), scores);
            // The player's 2900 sits between the first and third rows, which matches the place of
            // 2 checked above.
            Assert.True(scores[0] > 2900 && scores[2] < 2900);
            Assert.Equal(Object.FindObjectOfType<LevelCompleteMenu>().RowPlayerColor, Object.FindObjectsOfType<ArenaResults_AthleteEntry>().Single(e => e.NameLabel.text == "Ann").RowBG.color);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void ArenaEndsOnAHardHitToTheHead()
        {
            using var play = new Play();
            Level(play, Obj(1, "BasicBar", "3,1.4"), "'levelType':1,'arenaTime':60");
            play.Do("press Action", "frames 2", "push Head 0.1 0", "move Head 3 1.4", "frames 2");
            // A light push to the head leaves the gymnast standing and the round running.
            Assert.False(Player.IsKOed);
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            play.Do("push Head 20 0", "move Head 0 0", "frames 2", "move Head 3 1.4", "frames 2");
            // A hard push knocks the gymnast out and ends the arena round straight away.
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
            play.Do("press Action", "push Gymnast 4 0", "move Hand 1 -2", "frames 5", "move Hand 6 -2", "frames 40");
            play.Do("move Torso 6 -2", "frames 25", "move Torso 0 -5", "frames 5", "move Head 0.75 0", "move Torso 6 -2", "frames 20");
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            play.Do("frames 20");
            string won = play.Screen();
            Assert.Contains("menu LevelComplete", won);
            Assert.Contains("text Score: \"125\"", won);
            Assert.DoesNotContain("ChalkMedal", won);

            // This path touches both collectibles, at 1,-2 and 2,-2, before reaching the win
            // region.
            play.Do("click Retry", "press Action", "move Hand 1 -2", "frames 2", "move Hand 2 -2", "frames 2", "move Torso 6 -2", "frames 40");
            Assert.Contains("text ChalkMedal", play.Screen());
            PlayerSave.Deserialize("ann").GetLevelData("mine", out int count, out _, out int score, out bool chalk);
            // Two completions are counted, and the saved score stays 125 after the medal run.
            Assert.Equal((2, 125, true), (count, score, chalk));
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void ReverseSpinAndComboGrowth()
        {
            using var play = new Play();
            Challenge(play, "LevelSelect_Entry#1");
            void Shows(params string[] texts) => Assert.All(texts, t => Assert.Contains(t, play.Screen()));
            play.Do("press Action", "push Gymnast 4 0", "move Hand 0 2", "frames 2", "move Head 0.75 0", "frames 20", "move Hand 1.75 1.4", "frames 60");
            Shows("text Points: \"25\"", "text ComboCount: \"1.5<size=40>x\"");
            // a spin against the swing is a reverse; a second banked trick in the combo time raises the multiplier
            play.Do("move Head 0 0.75", "press Action", "move Hand 1.75 2", "frames 2", "move Head -0.75 0", "frames 20");
            Shows("text TrickCallout: \"Reverse Back Spin +50\"");
            play.Do("move Hand 1.75 1.4", "frames 60");
            Shows("text Points: \"100\"", "text ComboCount: \"1.9<size=40>x\"");
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void PropRules()
        {
            using var play = new Play();
            string path = ",'isCyclical':false,'nodeCount':3,'node0':'0,0,0','node1':'1.5,-1.5,0','node2':'0,-3,0'";
            // a tripwire and a tripwire track, each wired to a track that moves with its signal; a pose matcher wired to a screen;
            // over 16 objects that react to the game's state, in an order that sorts the sliding track's mover before its track
            Level(play, Obj(1, "Tripwire", "3,-3", ",'signals':[2]") + Track(2, "3,3", 0) + Obj(3, "TripwireTrack", "-4,0", ",'signals':[4]" + path) +
                Track(10, "12,0", 0, "SlidingTrack", "0.5") + Track(4, "-3,3", 0) + Obj(5, "BambooPole", "6,-2", ",'startAngle':20") + Obj(6, "TrackWall", "-8,0", path) +
                Obj(7, "SlackTrapeze", "8,4") + Obj(8, "PoseMatcher", "0,3", ",'signals':[9]") + Obj(9, "MessageScreen", "0,6", ",'msgList':['a','b']") +
                Obj(11, "SpinningBar", "-6,4"));
            // Ordered by x, movers[0] is track 4 at -3, fed by the tripwire track, and movers[1]
            // is track 2 at 3, fed by the tripwire.
            TrackMover[] movers = Object.FindObjectsOfType<TrackMover>().Where(m => m.name == "Track").OrderBy(m => m.transform.position.x).ToArray();
            TrackMover sliding = Object.FindObjectsOfType<TrackMover>().Single(m => m.name == "SlidingTrack");
            float[] Moved(string torso)
            {
                float[] before = movers.Select(m => m.CurrentInterp).ToArray();
                // Moving the torso away after each touch makes every call one separate crossing.
                play.Do("move Torso " + torso, "frames 3", "move Torso 10 10", "frames 3");
                return movers.Select((m, i) => m.CurrentInterp - before[i]).ToArray();
            }
            // standing still matches no pose; the pose (arms down, here just past straight down) held for its time sends the screen its first message
            MessageScreen screen = Object.FindObjectOfType<MessageScreen>();
            string shown = screen.TextRef.text;
            play.Do("frames 300");
            Assert.Equal(shown, screen.TextRef.text);
            play.Do(Pose(-175, -175, 0, 0, 300));
            Assert.Equal("a", screen.TextRef.text);
            Assert.Equal(new[] { 0f, 0f }, Moved("10 10"));
            float[] tripped = Moved("4 -3");
            Assert.True(tripped[0] == 0f && tripped[1] > 0f);
            // the track's nodes crossed out of order start it over; in order, the last one sends its signal
            Assert.Equal(0f, Moved("-4 -3")[0]);
            Assert.Equal(0f, Moved("-4 0")[0] + Moved("-2.5 -1.5")[0]);
            Assert.True(Moved("-4 -3")[0] > 0f);
            // the sliding track's bar, taken along by the gymnast, keeps its joint on the closest point of the track
            sliding.TargetBody.position = new Vector3(13.2f, 0.5f, 0f);
            play.Do("frames 2");
            Assert.Equal(new Vector3(13.2f, 0f, 0f), sliding.TargetJoint.connectedAnchor);
            // a reset while the wire is tripped clears its signal; the sliding bar goes back to the track's first node, not its start position
            play.Do("move Torso 4 -3", "frames 3", "press Reset", "frames 3");
            Assert.Equal(0f, Moved("10 10")[1]);
            Assert.Equal((new Vector3(12f, 0f, 0f), new Vector3(12f, 0f, 0f)), (sliding.TargetBody.position, sliding.TargetJoint.connectedAnchor));

            BambooPole pole = Object.FindObjectOfType<BambooPole>();
            // The angle is compared to one decimal place.
            Assert.Equal(37.5f, pole.Sections[3].body.transform.eulerAngles.z, 1);
            // the bar's joint holds it where it stands, above the pole's tip
            Vector3 held = pole.Sections[3].body.transform.TransformPoint(pole.BarRef.GetComponent<ConfigurableJoint>().connectedAnchor) - pole.BarRef.position;
            Assert.True(held.magnitude < 0.001f);
            play.Do("move Hand " + pole.BarRef.position.x + " " + pole.BarRef.position.y, "frames 3");
            Assert.True(Player.IsGrabbing);
            HingeJoint Grip() => Player.GetBodyPart(Part.Hand).GetComponent<HingeJoint>();
            Assert.True(Grip().useSpring);
            // a spinning bar's grip has no spring
            play.Do("press Action", "move Hand -6 4", "frames 20");
            Assert.True(Player.IsGrabbing);
            Assert.False(Grip().useSpring);
            // The open three-node path gives five wall colliders.
            Assert.Equal(5, Object.FindObjectsOfType<Collider>().Count(c => c.name.StartsWith("TrackWall_")));
            SlackTrapeze trapeze = Object.FindObjectOfType<SlackTrapeze>();
            trapeze.BarBodyRef.position = new Vector3(9f, 3f, 0f);
            play.Do("frames 5");
            // With the bar moved to 9,3, the joint's target rotation should be 315 degrees and
            // each rope's end should follow the bar to x 9.
            Assert.Equal(315f, trapeze.BarJointRef.targetRotation.eulerAngles.z, 1);
            Assert.All(trapeze.GetComponentsInChildren<VisualRope>(), r => Assert.Equal(9f, r.GetPointAt(r.PointCount - 1).pos.x));
            Assert.Equal("", play.Errors);
        }
    }
}
