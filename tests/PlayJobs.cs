/*
 * Play-throughs that drive the host with input commands and then check the printed screen, the
 * saved profile and live components. Challenge starts a built-in level through the menus. Level
 * writes a level as editor JSON and loads the game scene directly, using the Obj and Track
 * fragments appended after the start position. Pose turns limb angles into host commands. Commands
 * run in order, each after the previous one's frames, and most tests end by asserting that nothing
 * was written to the error stream.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Part = GymnastBodyPart.PartType;

namespace Tests
{
    public class PlayJobs
    {
        /// <summary>
        /// FindObjectOfType returns null when no gymnast is in the scene, as after opening the
        /// editor in Pause.
        /// </summary>
        internal static Gymnast Player => Object.FindObjectOfType<Gymnast>();
        internal static Vector3 At(Part part) => Player.GetBodyPart(part).transform.position;

        // The challenge set unlocked as the map saves it, then one of its entries chosen in LevelSelect.
        internal static void Challenge(Play play, string entry)
        {
            // The profile is written already holding the challenge set, so the map's Challenge
            // button leads to its level list.
            MenuJobs.Profile(play, s => s.MarkLevelSetUnlocked("levelset_challenge"));
            play.Do("click Challenge", "click " + entry, "frames 5");
        }

        // A level as the editor writes one (objects after the start at 0,0), started as LevelSelect starts one.
        internal static void Level(Play play, string objects, string settings = "'levelType':0", bool user = false)
        {
            // A profile is written only when SaveData is empty, so a test that first played a
            // challenge keeps that profile when it calls this.
            if (play.Files("SaveData").Length == 0)
                MenuJobs.Profile(play, s => { });
            SelectedLevel.desiredGameState = GameState.Game;
            SelectedLevel.levelName = "mine";
            // A user level is also marked as being edited; Pause relies on this for the pause
            // menu's Edit button.
            SelectedLevel.isUserLevel = SelectedLevel.isEditingLevel = user;
            // Single quotes are swapped for double quotes so fragments need no escaping. Each
            // fragment begins with a comma, so they simply concatenate after the start object with
            // assetID 0.
            SelectedLevel.levelData = ("{'objects':[{'assetName':'GymnastStartPos','assetID':0,'position':'0,0,0','rotation':'0,0,0,1'}" + objects + "],'settings':{" + settings + "}}").Replace('\'', '"');
            SceneManager.LoadScene("game");
            // Two frames are run after the load before the test goes on.
            play.Do("frames 2");
        }

        // The arm and leg parts turned (degrees from upright) as the player would pose them, then some frames.
        internal static string[] Pose(int upperArm, int arm, int femur, int leg, int frames) =>
            new[] { "turn UpperArm " + upperArm, "turn Arm " + arm, "turn Femur " + femur, "turn Leg " + leg, "frames " + frames };

        /// <summary>
        /// Only x and y are given and z is appended as 0. Example: Obj(1, "BasicBar", "0,1.4")
        /// gives ,{'assetName':'BasicBar','assetID':1,'position':'0,1.4,0','rotation':'0,0,0,1'}. A
        /// non-empty more must start with its own comma.
        /// </summary>
        internal static string Obj(int id, string asset, string xy, string more = "") =>
            ",{'assetName':'" + asset + "','assetID':" + id + ",'position':'" + xy + ",0','rotation':'0,0,0,1'" + more + "}";

        /// <summary>
        /// A two-node linear path, two units to the right, taking 4 s with no pause. start is the
        /// starting interpolation written as JSON text, and behaviour is the signal behaviour
        /// number; PlayRules passes 0, 1 and 2 and shows what each does.
        /// </summary>
        internal static string Track(int id, string xy, int behaviour, string asset = "Track", string start = "0") => Obj(id, asset, xy, ",'isCyclical':false,'nodeCount':2,'node0':'0,0,0'," +
            "'node1':'2,0,0','trackCurve':'Linear','trackMovementDur':4,'trackStartInterp':" + start + ",'trackPauseDur':0,'signalBehaviour':" + behaviour);

        [Fact]
        public void PlayALevel()
        {
            using var play = new Play();
            // The first challenge entry starts with the gymnast already holding its bar.
            Challenge(play, "LevelSelect_Entry#1");
            Gymnast gymnast = Player;
            Assert.True(gymnast.IsGrabbing);
            play.Do("frames 60");
            Assert.Contains("text Time: \"0:01.1", play.Screen());
            GymnastJoints joints = gymnast.GetComponent<GymnastJoints>();
            float shoulder = joints.GetTargetAngle(GymnastJoints.JointName.Shoulder);
            // A single frame of horizontal arm input is enough to change the shoulder's target
            // angle.
            play.Do("axis ArmsHorizontal 1", "frames 1", "axis ArmsHorizontal 0");
            Assert.NotEqual(shoulder, joints.GetTargetAngle(GymnastJoints.JointName.Shoulder));
            play.Do("press Action", "move Hand 0 2", "press Twist", "frames 10");
            Assert.Equal(-0.12f, At(Part.Toes).x, 2);
            play.Do("move Torso 3 0", "frames 60");
            // The camera's chase target follows the torso to about x = 3 within 60 frames.
            Assert.Equal(3f, Object.FindObjectOfType<ChaseTransform>().transform.position.x, 1);
            play.Do("press Focus", "frames 20");
            // Focus drops time scale into a slow-motion range rather than pausing it.
            Assert.InRange(Time.timeScale, 0.01f, 0.5f);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void GrabReleaseWin()
        {
            using var play = new Play();
            Challenge(play, "LevelSelect_Entry#1");
            // Letting go and putting the hand on the bar at 3.5, 1.4 finishes this challenge.
            play.Do("press Action", "move Hand 3.5 1.4", "frames 20");
            string screen = play.Screen();
            Assert.Contains("menu LevelComplete", screen);
            Assert.Contains("text TimeMedal", screen);
            PlayerSave.Deserialize("ann").GetLevelData("challenge_01", out int count, out float time, out int score, out bool chalk);
            Assert.Equal((1, 0, false), (count, score, chalk));
            // The completion screen shows the best time just saved, formatted the same way.
            Assert.Contains("text Time: \"" + TimeFormatter.FormatSeconds(time) + "\"", screen);
            // the menu has the input: pulling bends no elbow
            play.Do("hold PullArms", "frames 2", "release PullArms");
            // While the completion menu owns input, holding PullArms leaves the elbow's target at
            // 0.
            Assert.Equal(0f, Player.GetComponent<GymnastJoints>().GetTargetAngle(GymnastJoints.JointName.Elbow));
            // won again after a retry: counted once more
            play.Do("click Retry", "press Action", "move Hand 3.5 1.4", "frames 20");
            PlayerSave.Deserialize("ann").GetLevelData("challenge_01", out count, out _, out _, out _);
            Assert.Equal(2, count);
            // Next moves on to the second level of the set, which has index 1.
            play.Do("click Next", "frames 2");
            Assert.Equal(("challenge_02", 1), (LevelData.Instance.levelName, SelectedLevel.levelIdx));
            Assert.Contains("menu GameUI", play.Screen());

            // resting a second on a target mat wins too
            Level(play, Obj(1, "BasicBar", "0,1.4") + Obj(2, "LandingMat", "4,-2.5"), "'levelType':0,'winTarget':2");
            play.Do("press Action", "move Hand 1 0", "frames 5", "move Pelvis 4 -2.3", "frames 30");
            // Thirty frames on the mat are not yet enough; the extra 60 below are.
            Assert.DoesNotContain("menu LevelComplete", play.Screen());
            play.Do("frames 60");
            Assert.Contains("menu LevelComplete", play.Screen());
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void TrickScoring()
        {
            using var play = new Play();
            Challenge(play, "LevelSelect_Entry#1");
            // let go flying, as physics would: the spin, a twist and the airtime add up until the next grab banks them
            play.Do("press Action", "push Gymnast 4 0", "move Hand 0 2", "frames 3", "move Head 0.75 0", "frames 3");
            Assert.Contains("text TrickCallout: \"Front Spin +25\"", play.Screen());
            play.Do("press Twist", "frames 10");
            string trick = play.Screen();
            Assert.Contains("text TrickCallout: \"Twist +50\"", trick);
            Assert.Contains("text TrickTotal: \"75\"", trick);
            // The 75 in flight stays outside the points until a grab banks it.
            Assert.Contains("text Points: \"0\"", trick);
            play.Do("frames 70");
            Assert.Contains("text TrickCallout: \"Airtime +100\"", play.Screen());
            // Grabbing the second bar banks 25 + 50 + 100 = 175, and the combo shows 1.5x.
            play.Do("move Hand 1.75 1.4", "frames 60");
            string banked = play.Screen();
            Assert.Contains("text Points: \"175\"", banked);
            Assert.Contains("text ComboCount: \"1.5<size=40>x\"", banked);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void Pause()
        {
            using var play = new Play();
            // A user level's pause menu offers Edit.
            Level(play, Obj(1, "BasicBar", "0,1.4"), user: true);
            play.Do("frames 30", "press Menu", "frames 30");
            string paused = play.Screen();
            Assert.Contains("menu PauseMenu", paused);
            Assert.Contains("button Edit", paused);
            Assert.Equal(0f, Time.timeScale);
            float frozen = GameUI.Instance.TimerValue;
            play.Do("click Resume", "frames 30");
            Assert.DoesNotContain("menu PauseMenu", play.Screen());
            // The timer gains 31/60 s, so the paused frames added nothing.
            Assert.Equal(frozen + 31 / 60f, GameUI.Instance.TimerValue, 2);
            play.Do("press Action", "move Hand 3 0", "press Menu", "click Retry");
            Assert.True(Player.IsGrabbing);
            Assert.Equal(new Vector3(0f, 1.4f, 0f), At(Part.Hand));
            // Retry puts the hand back on the start bar and restarts the timer.
            Assert.InRange(GameUI.Instance.TimerValue, 0f, 0.05f);
            play.Do("press Menu", "click Edit", "frames 1");
            Assert.Contains("menu EditMenu", play.Screen());
            // Opening the editor removes the gymnast from the scene.
            Assert.Null(Player);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void Checkpoints()
        {
            using var play = new Play();
            Challenge(play, "LevelSelect_Entry#1");
            // The grab at 1.75, 1.4 is the one Reset later returns to, after a release toward 3,
            // 0.
            play.Do("press Action", "move Hand 1.75 1.4", "frames 20", "press Action", "move Hand 3 0", "frames 20");
            float time = GameUI.Instance.TimerValue;
            Assert.False(Player.IsGrabbing);
            play.Do("press Reset");
            Assert.True(Player.IsGrabbing);
            Assert.Equal(new Vector3(1.75f, 1.4f, 0f), At(Part.Hand));
            // Unlike a retry, Reset keeps the timer running.
            Assert.True(GameUI.Instance.TimerValue > time);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void Arena()
        {
            using var play = new Play();
            Challenge(play, "Arena");
            // The arena timer counts down from about 30 s.
            Assert.Contains("text Time: \"0:29.9", play.Screen());
            // 1800 frames are 30 s at 1/60 s, enough for the round to end untouched.
            play.Do("frames 1800");
            string results = play.Screen();
            Assert.Contains("menu LevelComplete", results);
            Assert.Equal(8, results.Split("image Athlete").Length - 1);
            // With 0 points the player is placed last of the eight athletes.
            Assert.Contains("text Place: \"8\"\n  text Name: \"Ann\"\n  text Points: \"0\"", results.Replace("\r", ""));
            PlayerSave.Deserialize("ann").GetLevelData("arena_01", out int count, out _, out _, out _);
            Assert.Equal(1, count);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void PropsAndSignals()
        {
            using var play = new Play();
            Challenge(play, "LevelSelect_Entry#2");
            play.Do("press Action", "move Hand 2.5 1.5", "frames 20");
            Assert.True(Player.IsGrabbing);
            play.Do("press Action", "move Hand 3.5 0.5", "frames 5", "move Hand 5 2", "frames 20");
            Assert.True(Player.IsGrabbing);
            play.Do("press Action", "move Torso 8 0", "frames 60");
            string won = play.Screen();
            Assert.Contains("menu LevelComplete", won);
            // This run collected what the chalk medal needs, and the saved entry records it.
            Assert.Contains("text ChalkMedal", won);
            PlayerSave.Deserialize("ann").GetLevelData("challenge_02", out int count, out _, out _, out bool chalk);
            Assert.Equal((1, true), (count, chalk));

            // a trigger bar's signal moves the track it is wired to while it is held
            Level(play, Obj(1, "Trigger_Grabbable", "0,1.4", ",'signals':[2]") + Track(2, "3,3", 0));
            TrackMover mover = Object.FindObjectOfType<TrackMover>();
            play.Do("frames 30");
            float held = mover.CurrentInterp;
            // The hand starts on the trigger bar, so the track moves from the first frames.
            Assert.True(held > 0.05f);
            play.Do("press Action", "move Hand 1 0", "frames 30");
            // Once released, the track stays where it was, to one decimal.
            Assert.Equal(held, mover.CurrentInterp, 1);
            Assert.Equal("", play.Errors);
        }

        [Fact]
        public void Tutorials()
        {
            using var play = new Play();
            // A new profile is made through the menus, then the first tutorial is started.
            play.Do("click New", "type NameInput Ann", "click OK", "click Select", "click Tutorial", "click LevelSelect_Entry#1", "press UISubmit", "frames 170");
            Assert.Contains("menu VideoPlayer", play.Screen());
            play.Do("frames 10");
            // The video closes on its own within ten more frames.
            Assert.DoesNotContain("menu VideoPlayer", play.Screen());
            // each pose held for its time: standing still matches none
            play.Do("frames 600");
            Assert.Contains("Move your arms and legs to match the pose.", play.Screen());
            // Each Pose holds its angles for 240 frames before the next prompt is checked.
            play.Do(Pose(0, 0, 0, -100, 240));
            Assert.Contains("Nice! Now match this pose.", play.Screen());
            play.Do(Pose(0, 0, -90, 150, 240));
            Assert.Contains("One more pose.", play.Screen());
            play.Do(Pose(0, 0, 0, -100, 240));
            Assert.Contains("Reach up and grab the bar.", play.Screen());
            play.Do("move Hand 2 1.4", "frames 3");
            Assert.Contains("to let go.", play.Screen());
            play.Do("press Action", "move Torso 0 -3", "frames 60", "click Next", "frames 400");
            Assert.Contains("Point your arms at the bar", play.Screen());
            play.Do("move Hand 0.58 0.92", "frames 60", "move Hand 2.9 1.4", "frames 600");
            Assert.Contains("to pull up with your arms.", play.Screen());
            // pull-ups and hangs with bent knees in turn, then tucks and pikes
            string[][] poses = { Pose(20, 150, 0, 0, 45), Pose(0, 0, 0, -100, 45), Pose(0, 0, -90, 150, 45), Pose(0, 0, -100, -100, 45) };
            foreach (int pose in new[] { 0, 1, 0, 1, 0, 2 })
                play.Do(poses[pose]);
            Assert.Contains("to pull up your legs.", play.Screen());
            foreach (int pose in new[] { 3, 2, 3, 2 })
                play.Do(poses[pose]);
            Assert.Contains("to avoid the obstacles.", play.Screen());
            play.Do("move Torso 7 -3", "frames 60", "click Next", "frames 5");
            Assert.Contains("Swing back and forth to build speed.", play.Screen());
            // The next tutorial starts with the pelvis at 0, 0.6.
            Assert.Equal(new Vector3(0f, 0.6f, 0f), At(Part.Pelvis));
            // Five passes of the foot along this path build the swing the tutorial asks for.
            for (int i = 0; i < 5; i++)
                foreach (string xy in new[] { "0 4.8", "2.8 2", "0 -0.8", "-2.8 2", "0 -0.4" })
                    play.Do("move Foot " + xy, "frames 3");
            Assert.Contains("to focus and slow down time.", play.Screen());
            play.Do("press Focus", "press Action", "frames 5");
            Assert.Contains("Well done!", play.Screen());
            // The count is read from the profile in memory rather than the file.
            PlayerSave.Current.GetLevelData("tutorial_02", out int count, out _, out _, out _);
            Assert.Equal(1, count);
            Assert.Equal("", play.Errors);
        }
    }
}
