// Host: the prop prefabs PropFinder offers (one per prop script, named after its asset), the wire that joins signals,
// the track visuals, the aim gadget and the assets they use (curves, poses, looks). Blank placeholders: sizes only
// where a collider needs one. Bars lie along z (the 2D game plays in the x/y plane).
using Cinemachine;
using Dispatch;
using UnityEngine;
using JointName = GymnastJoints.JointName;

namespace Host
{
    /// <summary>
    /// Builds every prop prefab in one pass. Build must run before any other method here, because
    /// it fills the static fields below that the per-prop factories read. Each factory makes its
    /// object under the prefab root through Wiring.Make and returns the prop component.
    /// </summary>
    static class PropPrefabs
    {
        /// <summary>
        /// The parent of every prefab made here. It is set by Build and read by Prop, BuildWire,
        /// TripwireNode, TripwireSection and AimGadget. Wiring.Make leaves an object at the scene
        /// root when its parent is null, so calling those methods before Build would scatter their
        /// objects at the root.
        /// </summary>
        static Transform s_Prefabs;
        /// <summary>
        /// The one wire object that Source hands to every signal source as its WirePrefab, so all
        /// outputs share it.
        /// </summary>
        static Wire s_Wire;
        /// <summary>
        /// Shared track visuals. Section and endpoint go to Track and TrackWall, while the tripwire
        /// node and section go only to TripwireTrack. TrackParts gives the pending section to every
        /// track.
        /// </summary>
        static Transform s_Section, s_Endpoint, s_Pending, s_TripwireNode, s_TripwireSection;
        /// <summary>
        /// The curve choices given to every TrackMover. Track selects "Linear", which is the name
        /// of the first asset.
        /// </summary>
        static CurveAsset[] s_Curves;

        public static PlaceableObject[] Build(Transform prefabs)
        {
            // Must be stored before any factory call below, since BuildWire and the track parts
            // are made under it.
            s_Prefabs = prefabs;
            s_Wire = BuildWire();
            s_Section = Wiring.Make("TrackSection", prefabs).transform;
            // Section and endpoint get a MeshRenderer; the pending section made next gets none.
            s_Section.gameObject.AddComponent<MeshRenderer>();
            s_Endpoint = Wiring.Make("TrackEndpoint", prefabs).transform;
            s_Endpoint.gameObject.AddComponent<MeshRenderer>();
            s_Pending = Wiring.Make("TrackSectionPending", prefabs).transform;
            s_TripwireNode = TripwireNode();
            s_TripwireSection = TripwireSection();
            // EaseInOut is built from two keyframes at (0,0) and (1,1). Keyframe(time, value)
            // gives zero tangents, so the curve leaves 0 and reaches 1 flat.
            s_Curves = new[] { Curve("Linear", "curve_linear", Kit.Curve(0f, 0f, 1f, 1f)), Curve("EaseInOut", "curve_ease_in_out", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))) };
            // The twenty props in the order this array offers them. Both bars and both tracks come
            // from one factory each, differing only in name, type and grab or movement style.
            return new PlaceableObject[]
            {
                BasicBar("BasicBar", "NormalBar", Grabbable.GrabType.HardSpring), BasicBar("SpinningBar", "SpinnyBar", Grabbable.GrabType.FreeSpin),
                Rope(), SlackTrapeze(), BambooPole(), Track("Track", "MovingTrack", TrackMover.MovementStyle.PingPong),
                Track("SlidingTrack", "SlidingTrack", TrackMover.MovementStyle.SlideFreely), TrackWall(), Tripwire(), TripwireTrack(),
                TriggerGrabbable(), MessageScreen(), PlayerHolder(), PoseMatcher(), LandingMat(), WinRegion(), Collectible(),
                Tutorial01(), Tutorial02(), Tutorial03()
            };
        }

        /// <summary>
        /// The wire prefab: a LineRenderer and a VisualWire beside the Wire component that is
        /// returned.
        /// </summary>
        static Wire BuildWire()
        {
            GameObject go = Wiring.Make("Wire", s_Prefabs);
            go.AddComponent<LineRenderer>();
            go.AddComponent<VisualWire>();
            return go.AddComponent<Wire>();
        }

        /// <summary>
        /// Makes a curve asset in memory with a name and a display key. Nothing is saved to disk.
        /// </summary>
        static CurveAsset Curve(string name, string key, AnimationCurve curve)
        {
            CurveAsset asset = ScriptableObject.CreateInstance<CurveAsset>();
            asset.name = name;
            asset.displayNameKey = key;
            asset.curve = curve;
            return asset;
        }

        /// <summary>
        /// Every prop's AssetName equals its object name, while ObjectType is a separate type
        /// string. For example, "BasicBar" gets type "NormalBar" and "SlackTrapeze" gets
        /// "SwingyBar".
        /// </summary>
        static T Prop<T>(string name, string type) where T : PlaceableObject
        {
            T prop = Wiring.Make(name, s_Prefabs).AddComponent<T>();
            prop.AssetName = name;
            prop.ObjectType = type;
            return prop;
        }

        /// <summary>
        /// An output connection point. maxOutputs defaults to 1, but every call in this file passes
        /// 4.
        /// </summary>
        static T Source<T>(GameObject go, string label, int maxOutputs = 1) where T : SignalSource
        {
            T source = go.AddComponent<T>();
            source.connectionType = SignalProcessor.ConnectionType.Output;
            source.ConnectionLabel = label;
            source.WirePrefab = s_Wire;
            source.MaxOutputs = maxOutputs;
            return source;
        }

        /// <summary>
        /// An input connection point. Unlike Source, it sets only direction and label, with no wire
        /// prefab and no output cap.
        /// </summary>
        static SignalProcessor Input(GameObject go, string label)
        {
            SignalProcessor input = go.AddComponent<SignalProcessor>();
            input.connectionType = SignalProcessor.ConnectionType.Input;
            input.ConnectionLabel = label;
            return input;
        }

        // A box the editor cursor finds, on only while editing (BasicProp.EditorColliders).
        static void EditorBox(BasicProp prop, float x, float y)
        {
            // Replaces the prop's whole EditorColliders list with one box. Tutorial02 and
            // Tutorial03 read element 0 afterwards, so EditorBox must run before them.
            prop.EditorColliders = new Collider[] { Kit.Box(prop.gameObject, x, y, 1f) };
        }

        // A grabbable bar body: along z, held to the world (or to connectTo, where it stands) by a joint.
        static Grabbable Bar(Transform parent, string name, float x, float y, Grabbable.GrabType grab, Rigidbody connectTo = null)
        {
            GameObject go = Kit.Node(name, parent, x, y);
            Kit.Body(go, 2f);
            // With connectTo null the joint holds the bar to the world. SlackTrapeze and
            // BambooPole pass a body instead.
            ConfigurableJoint joint = go.AddComponent<ConfigurableJoint>();
            joint.autoConfigureConnectedAnchor = false;
            joint.connectedBody = connectTo;
            // connectedAnchor is the bar's current position expressed in connectTo's local space.
            // The joint therefore holds the bar where it was made relative to that body.
            if (connectTo != null)
                joint.connectedAnchor = connectTo.transform.InverseTransformPoint(go.transform.position);
            // All three linear axes are limited to 0.05, so the bar can only drift slightly from
            // its anchor. SlackTrapeze widens this limit afterwards.
            joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Limited;
            joint.linearLimit = new SoftJointLimit { limit = 0.05f };
            Kit.Capsule(go, 0.05f, 2f, 2);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Constrained2DBody>();
            go.AddComponent<Replayable_BasicKinematic>();
            // Callers reach the bar's Rigidbody and ConfigurableJoint through GetComponent on this
            // returned component.
            Grabbable g = go.AddComponent<Grabbable>();
            g.grabType = grab;
            return g;
        }

        /// <summary>
        /// Used by the bars, trapeze, pole, moving tracks and grab trigger. Rope adds only the
        /// reactor, without the target.
        /// </summary>
        static void Checkpoints(GameObject go)
        {
            go.AddComponent<BasicCheckpointTarget>();
            go.AddComponent<CheckpointReactorBasePhysics>();
        }

        static BasicProp BasicBar(string name, string type, Grabbable.GrabType grab)
        {
            BasicProp prop = Prop<BasicProp>(name, type);
            Checkpoints(prop.gameObject);
            Grabbable bar = Bar(prop.transform, "Bar", 0f, 0f, grab);
            BasicBarRig rig = bar.gameObject.AddComponent<BasicBarRig>();
            // The rig root sits beside the bar under the prop, not under the bar, with RigBend one
            // level below it.
            GameObject rigRoot = Kit.Node("RigRoot", prop.transform, 0f, 0f, 0.5f);
            rig.RigRoot = rigRoot.transform;
            rig.RigBend = Kit.Node("RigBend", rigRoot.transform, 0f, 0f).transform;
            // The rig's joint is the one Bar made, so the rig reads the same joint that holds the
            // bar.
            rig.jointRef = bar.GetComponent<ConfigurableJoint>();
            return prop;
        }

        /// <summary>
        /// A chain of six hinged links, each 0.3 long, with a hinge anchor at its own top. Link i
        /// is centred at -0.3i - 0.15. Link 0 spans 0 to -0.3, and link 1's top is at -0.45 + 0.15
        /// = -0.3, so each top meets the bottom of the link above.
        /// </summary>
        static Rope Rope()
        {
            Rope prop = Prop<Rope>("Rope", "Rope");
            prop.gameObject.AddComponent<CheckpointReactorBasePhysics>();
            Transform[] links = new Transform[6];
            Rigidbody above = null;
            for (int i = 0; i < links.Length; i++)
            {
                GameObject link = Kit.Node("Link" + i, prop.transform, 0f, -0.3f * i - 0.15f);
                Rigidbody rb = Kit.Body(link, 0.5f);
                HingeJoint hinge = link.AddComponent<HingeJoint>();
                // Hinging about the forward axis keeps every link swinging in the x/y plane.
                hinge.axis = Vector3.forward;
                hinge.anchor = new Vector3(0f, 0.15f, 0f);
                // Link 0 gets a null body here, so its hinge holds it to the world. Every later
                // link hangs from the previous one's body.
                hinge.connectedBody = above;
                Kit.Capsule(link, 0.04f, 0.3f, 1);
                link.AddComponent<MeshRenderer>();
                link.AddComponent<Replayable_BasicKinematic>();
                GrabbableSegment seg = link.AddComponent<GrabbableSegment>();
                seg.grabType = Grabbable.GrabType.LooseSpring;
                seg.GrabAngleOffset = 90f;
                seg.MaxOffset = 0.1f;
                links[i] = link.transform;
                above = rb;
            }
            // Links stay in top-to-bottom order, the order they were made.
            prop.Links = links;
            return prop;
        }

        /// <summary>
        /// The bar hangs 2 below a separate anchor body and is joined to it.
        /// </summary>
        static BasicProp SlackTrapeze()
        {
            BasicProp prop = Prop<BasicProp>("SlackTrapeze", "SwingyBar");
            Checkpoints(prop.gameObject);
            SlackTrapeze trapeze = prop.gameObject.AddComponent<SlackTrapeze>();
            GameObject anchor = Kit.Node("Anchor", prop.transform, 0f, 0f);
            Rigidbody anchorRb = Kit.Body(anchor, 1f, true);
            Grabbable bar = Bar(prop.transform, "Bar", 0f, -2f, Grabbable.GrabType.LooseSpring, anchorRb);
            ConfigurableJoint joint = bar.GetComponent<ConfigurableJoint>();
            // Overrides the anchor Bar computed, which was (0,-2,0). The anchor's origin and a
            // point 2 above the bar now coincide at rest. A limit of 2 lets those two points part
            // by up to 2, which gives the bar its slack.
            joint.connectedAnchor = Vector3.zero;
            joint.anchor = new Vector3(0f, 2f, 0f);
            joint.linearLimit = new SoftJointLimit { limit = 2f };
            trapeze.AnchorBodyRef = anchorRb;
            trapeze.BarBodyRef = bar.GetComponent<Rigidbody>();
            trapeze.BarJointRef = joint;
            // Two visual ropes, on either side of the bar along its length. Each is named near or
            // far by the sign of its offset and runs from a point on the anchor to the matching
            // point on the bar.
            foreach (float z in new[] { -0.8f, 0.8f })
            {
                GameObject rope = Kit.Node(z < 0 ? "RopeNear" : "RopeFar", prop.transform, 0f, 0f);
                VisualRope visual = rope.AddComponent<VisualRope>();
                visual.StartPoint = Kit.Node("Top", anchor.transform, 0f, 0f, z).transform;
                visual.EndPoint = Kit.Node("Bottom", bar.transform, 0f, 0f, z).transform;
                visual.Slack = 1.05f;
                rope.AddComponent<Replayable_VisualRope>();
            }
            return prop;
        }

        /// <summary>
        /// Four 0.5-long sections stacked at heights 0, 0.5, 1 and 1.5, each joined to the one
        /// below it.
        /// </summary>
        static BasicProp BambooPole()
        {
            BasicProp prop = Prop<BasicProp>("BambooPole", "SpringyBar");
            Checkpoints(prop.gameObject);
            BambooPole pole = prop.gameObject.AddComponent<BambooPole>();
            pole.Sections = new BambooPole.BambooSection[4];
            Rigidbody below = null;
            for (int i = 0; i < pole.Sections.Length; i++)
            {
                GameObject section = Kit.Node("Section" + i, prop.transform, 0f, 0.5f * i);
                // Only section 0 gets true as Kit.Body's third argument.
                Rigidbody rb = Kit.Body(section, 1f, i == 0);
                // Shifting the capsule up 0.25 makes it cover its section from the section's
                // origin upward.
                Kit.Capsule(section, 0.06f, 0.5f, 1).center = new Vector3(0f, 0.25f, 0f);
                section.AddComponent<MeshRenderer>();
                section.AddComponent<Replayable_BasicKinematic>();
                HingeJoint hinge = null;
                // Section 0 has no section below it, so its BambooSection holds a null joint.
                if (below != null)
                {
                    hinge = section.AddComponent<HingeJoint>();
                    hinge.axis = Vector3.forward;
                    hinge.connectedBody = below;
                    hinge.autoConfigureConnectedAnchor = false;
                    // The hinge meets the section below at that section's top (local y 0.5), which
                    // is this section's origin. The spring of 200 and damper of 5 pull the pole
                    // back toward straight.
                    hinge.connectedAnchor = new Vector3(0f, 0.5f, 0f);
                    hinge.useSpring = true;
                    hinge.spring = new JointSpring { spring = 200f, damper = 5f };
                }
                pole.Sections[i] = new BambooPole.BambooSection { body = rb, joint = hinge };
                below = rb;
            }
            // After the loop, below is section 3, whose top is at 2.0. The bar at 2.1 is therefore
            // held 0.1 above the pole's tip.
            Grabbable bar = Bar(prop.transform, "Bar", 0f, 2.1f, Grabbable.GrabType.HardSpring, below);
            pole.BarRef = bar.GetComponent<Rigidbody>();
            pole.AngleFactorCurve = Kit.Curve(0f, 0.25f, 1f, 1f);
            return prop;
        }

        // A track prop: the path (first node at the prop's origin) with its visuals and the editor's manipulator.
        static Track TrackParts(BasicProp prop, Transform section, Transform endpoint, params Vector2[] nodes)
        {
            // Each entry in nodes becomes a child node0, node1 and so on of Path. SimpleNodePath
            // reads those children's positions live, in child order, so the order of nodes is the
            // order of the path.
            Track track = prop.gameObject.AddComponent<Track>();
            GameObject path = Wiring.Make("Path", prop.transform);
            path.AddComponent<SimpleNodePath>();
            for (int i = 0; i < nodes.Length; i++)
                Kit.Node("node" + i, path.transform, nodes[i].x, nodes[i].y);
            track.VisualsRoot = Wiring.Make("Visuals", prop.transform).transform;
            track.VisualPrefabSection = section;
            track.VisualPrefabEndpoint = endpoint;
            track.VisualPrefabSectionPending = s_Pending;
            track.VisualManipulator = Wiring.Make("Manipulator", prop.transform);
            // The manipulator gets a 0.3 sphere collider of its own.
            track.ManipulatorCollider = Kit.Sphere(track.VisualManipulator, 0.3f);
            return track;
        }

        static BasicProp Track(string name, string type, TrackMover.MovementStyle style)
        {
            BasicProp prop = Prop<BasicProp>(name, type);
            Checkpoints(prop.gameObject);
            // A straight path 3 long along x. The bar made below sits at the origin, which is the
            // path's first node.
            TrackParts(prop, s_Section, s_Endpoint, Vector2.zero, new Vector2(3f, 0f));
            // The mover takes signals through an input labelled "Track" and moves for 5 with
            // pauses of 0.5.
            TrackMover mover = prop.gameObject.AddComponent<TrackMover>();
            mover.MySignalProcessor = Input(prop.gameObject, "Track");
            mover.CurveOptions = s_Curves;
            mover.SelectedCurve = "Linear";
            mover.movementStyle = style;
            // after its Track, whose reset moves the bar to the start position again
            mover.InitializationOrder = 1;
            mover.MovementDuration = 5f;
            mover.PauseDuration = 0.5f;
            Grabbable bar = Bar(prop.transform, "Bar", 0f, 0f, Grabbable.GrabType.HardSpring);
            mover.TargetBody = bar.GetComponent<Rigidbody>();
            mover.TargetJoint = bar.GetComponent<ConfigurableJoint>();
            return prop;
        }

        /// <summary>
        /// A path 2 long straight up, with no bar and no checkpoint parts. Its ImpactDamageFactor
        /// of 0.5 is the only setting it adds.
        /// </summary>
        static BasicProp TrackWall()
        {
            BasicProp prop = Prop<BasicProp>("TrackWall", "Wall");
            TrackParts(prop, s_Section, s_Endpoint, Vector2.zero, new Vector2(0f, 2f));
            prop.gameObject.AddComponent<TrackWall>();
            prop.gameObject.AddComponent<ImpactDamageFactor>().DamageFactor = 0.5f;
            return prop;
        }

        // A beam of length 2 from the ray root along its forward, tripped by the gymnast.
        static Tripwire Beam(GameObject go, Transform rayRoot)
        {
            Tripwire wire = go.AddComponent<Tripwire>();
            wire.RayRoot = rayRoot;
            // A layer mask holding only the gymnast's layer; layer 8, for example, gives 1 << 8 =
            // 256.
            wire.RayMask = 1 << GymnastPrefab.Layer;
            // The visual beam is a child of the ray root, so it follows whatever rotation the ray
            // root is given.
            wire.VisualRayRoot = Wiring.Make("Beam", rayRoot).transform;
            return wire;
        }

        static BasicProp Tripwire()
        {
            BasicProp prop = Prop<BasicProp>("Tripwire", "Trigger");
            EditorBox(prop, 0.3f, 0.3f);
            Source<ProgrammaticSignalSource>(prop.gameObject, "Tripwire", 4);
            // the beam runs across the plane, along the prop's x
            GameObject ray = Kit.Node("Ray", prop.transform, 0.2f, 0f);
            // A 90° turn about y maps local forward (0,0,1) onto (1,0,0).
            ray.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            Beam(prop.gameObject, ray.transform);
            return prop;
        }

        // A tripwire track's node: a beam through the plane at the node, so it trips when a body passes the node.
        static Transform TripwireNode()
        {
            GameObject node = Wiring.Make("TripwireNode", s_Prefabs);
            // The ray starts 1 behind the node and points forward unrotated. With length 2 it
            // spans -1 to +1, so its midpoint lies on the node in the plane.
            Beam(node, Kit.Node("Ray", node.transform, 0f, 0f, -1f).transform);
            return node.transform;
        }

        static Transform TripwireSection()
        {
            GameObject section = Wiring.Make("TripwireSection", s_Prefabs);
            // The section's meter is an empty child named Meter.
            section.AddComponent<TripwireTrackSection>().MeterRef = Wiring.Make("Meter", section.transform).transform;
            section.AddComponent<MeshRenderer>();
            return section.transform;
        }

        static BasicProp TripwireTrack()
        {
            BasicProp prop = Prop<BasicProp>("TripwireTrack", "Trigger");
            // Three nodes: from the origin down-right to (1.5,-1.5), then back to (0,-3), drawn
            // with the tripwire section and node pieces.
            TrackParts(prop, s_TripwireSection, s_TripwireNode, Vector2.zero, new Vector2(1.5f, -1.5f), new Vector2(0f, -3f));
            prop.gameObject.AddComponent<TripwireTrack>();
            Source<ProgrammaticSignalSource>(prop.gameObject, "Tripwire Track", 4);
            return prop;
        }

        static BasicProp TriggerGrabbable()
        {
            BasicProp prop = Prop<BasicProp>("Trigger_Grabbable", "Trigger");
            Checkpoints(prop.gameObject);
            Grabbable bar = Bar(prop.transform, "Bar", 0f, 0f, Grabbable.GrabType.HardSpring);
            // The grab trigger's Target is the bar made under this prop.
            Source<Trigger_Grabbable>(prop.gameObject, "Grab Trigger", 4).Target = bar;
            return prop;
        }

        static MessageScreen MessageScreen()
        {
            MessageScreen prop = Prop<MessageScreen>("MessageScreen", "Undefined");
            EditorBox(prop, 3f, 1.5f);
            prop.TextRef = Kit.Label("ScreenText", Kit.Ui("Screen", prop.transform).transform);
            // A list holding one empty message.
            prop.MessageList = new[] { "" };
            prop.CanBeLevelGoal = false;
            // Added and set by hand, because Input adds only the base SignalProcessor type.
            MessageScreenProp input = prop.gameObject.AddComponent<MessageScreenProp>();
            input.connectionType = SignalProcessor.ConnectionType.Input;
            input.ConnectionLabel = "Message Screen";
            return prop;
        }

        static PlayerHolder PlayerHolder()
        {
            PlayerHolder prop = Prop<PlayerHolder>("PlayerHolder", "Undefined");
            prop.CanBeLevelGoal = false;
            EditorBox(prop, 0.5f, 0.5f);
            GameObject holder = Kit.Node("Holder", prop.transform, 0f, 0f);
            // The holder gets true as Kit.Body's third argument. Its ConfigurableJoint is left
            // with no connected body here.
            Kit.Body(holder, 1f, true);
            prop.HolderJointRef = holder.AddComponent<ConfigurableJoint>();
            // The camera starts disabled. Its priority of 60 is above the default of 10 that other
            // virtual cameras keep, and its field of view of 50 replaces the default 60.
            prop.CameraRef = Kit.Node("HolderCam", prop.transform, 0f, 0f, -5f).AddComponent<CinemachineVirtualCamera>();
            prop.CameraRef.m_Lens.FieldOfView = 50f;
            prop.CameraRef.Priority = 60;
            prop.CameraRef.enabled = false;
            prop.MySignalProcessor = Input(prop.gameObject, "Player Holder");
            return prop;
        }

        // Poses for the pose matcher, by index, each angle a part's turn from the one above it (the gymnast stands
        // straight with its arm raised): arms down, knees bent, a tuck, a pull-up, a pike.
        static GymnastPose[] Poses()
        {
            // Builds one pose asset by turning each (joint, angle) pair into a JointAngle entry.
            GymnastPose Pose(string name, params (JointName joint, float angle)[] angles)
            {
                GymnastPose pose = ScriptableObject.CreateInstance<GymnastPose>();
                pose.name = name;
                pose.jointAngles = System.Array.ConvertAll(angles, a => new GymnastPose.JointAngle { joint = a.joint, angle = a.angle });
                return pose;
            }
            // The array order is the pose index that PoseSequence uses.
            return new[]
            {
                Pose("pose_arms_down", (JointName.Shoulder, 160f)),
                Pose("pose_knees_bent", (JointName.Knee, -100f)),
                Pose("pose_tuck", (JointName.Waist, -90f), (JointName.Knee, -120f)),
                Pose("pose_pullup", (JointName.Shoulder, 20f), (JointName.Elbow, 130f)),
                Pose("pose_pike", (JointName.Waist, -100f))
            };
        }

        static PoseMatcher PoseMatcher()
        {
            PoseMatcher prop = Prop<PoseMatcher>("PoseMatcher", "Undefined");
            prop.CanBeLevelGoal = false;
            Kit.Box(prop.gameObject, 1.5f, 1.5f, 1f, true);
            Source<SignalSource>(prop.gameObject, "Pose Matcher", 4);
            prop.PoseList = Poses();
            // The sequence holds index 0 only, which is arms down.
            prop.PoseSequence = new[] { 0 };
            GameObject display = Kit.Ui("PoseDisplay", prop.transform);
            prop.DisplayRoot = display;
            prop.PercentLabelRef = Kit.Label("PosePercent", display.transform);
            prop.FillImgRef = Kit.Image("PoseFill", display.transform);
            prop.jointGradient = Kit.Gradient(Color.green, Color.red);
            // Four joints are shown, each with a UI root named "Pose" plus the enum name, such as
            // "PoseShoulder", and a "Limb" image under it.
            JointName[] shown = { JointName.Shoulder, JointName.Elbow, JointName.Waist, JointName.Knee };
            prop.JointRefs = System.Array.ConvertAll(shown, j =>
            {
                GameObject jointRoot = Kit.Ui("Pose" + j, display.transform);
                return new PoseMatcher.VisualJointRef { jointName = j, jointRoot = jointRoot.transform, jointGraphic = Kit.Image("Limb", jointRoot.transform) };
            });
            return prop;
        }

        static LandingMat LandingMat()
        {
            LandingMat prop = Prop<LandingMat>("LandingMat", "LandingMat");
            prop.EditorCollider = Kit.Box(prop.gameObject, 2.4f, 0.5f, 1f);
            GameObject rig = Wiring.Make("MatRig", prop.transform);
            // Makes one TOP_i and BOT_i pair for each section in the prop's SectionCount as it
            // stands on a fresh component. If that count is 0, the rig is left empty.
            for (int i = 0; i < prop.SectionCount; i++)
            {
                Wiring.Make("TOP_" + i, rig.transform);
                Wiring.Make("BOT_" + i, rig.transform);
            }
            prop.RigRoot = rig.transform;
            // The SkinnedMeshRenderer is added after the TOP/BOT objects exist under the rig.
            rig.AddComponent<SkinnedMeshRenderer>();
            return prop;
        }

        static WinRegion WinRegion()
        {
            WinRegion prop = Prop<WinRegion>("WinRegion", "Undefined");
            Kit.Body(prop.gameObject, 1f, true);
            Source<ProgrammaticSignalSource>(prop.gameObject, "Win Region", 4);
            // The extents handle starts at (2,2). The area and trigger below sit at (1,1), its
            // midpoint with the origin, and the trigger box of 2 spans from the origin to the
            // handle.
            GameObject extents = Kit.Node("Extents", prop.transform, 2f, 2f);
            WinRegionExtents handle = extents.AddComponent<WinRegionExtents>();
            handle.AssetName = "WinRegionExtents";
            // Every flag is false, so the handle cannot be added, removed, rotated, made a goal or
            // serialized as an object of its own.
            handle.CanBeAdded = handle.CanBeRemoved = handle.CanBeRotated = handle.CanBeLevelGoal = handle.ToBeSerialized = false;
            Kit.Sphere(extents, 0.25f);
            prop.ExtentsRef = extents.transform;
            GameObject area = Kit.Node("Area", prop.transform, 1f, 1f);
            area.AddComponent<MeshRenderer>();
            // These are non-public fields, set through Wiring.Set. That method throws
            // MissingFieldException if no field by that name exists on WinRegion or its base
            // types.
            prop.Set("m_VisualsMesh", area.AddComponent<MeshFilter>());
            prop.Set("m_Trigger", Kit.Box(Kit.Node("Trigger", prop.transform, 1f, 1f), 2f, 2f, 2f, true));
            prop.Set("EditorHandles", new[] { extents });
            prop.LookStyles = new[] { Look("win_region_look_goal"), Look("win_region_look_plain"), Look("win_region_look_striped") };
            return prop;
        }

        static WinRegion.LookStyle Look(string name)
        {
            // Each look gets a new material named after its style.
            return new WinRegion.LookStyle { styleName = name, mat = new Material { name = name } };
        }

        static Collectible Collectible()
        {
            Collectible prop = Prop<Collectible>("Collectible", "Collectible");
            prop.CanBeLevelGoal = false;
            Kit.Sphere(prop.gameObject, 0.3f, true);
            prop.AnimatorRef = prop.gameObject.AddComponent<Animator>();
            return prop;
        }

        static T Tutorial<T>(string name) where T : BasicProp
        {
            T prop = Prop<T>(name, "Undefined");
            // Tutorials cannot be added from the editor and cannot be goals.
            prop.CanBeAdded = false;
            prop.CanBeLevelGoal = false;
            // after the props they drive, whose state they change
            prop.InitializationOrder = 10;
            // Must run before Tutorial02 and Tutorial03 read EditorColliders[0].
            EditorBox(prop, 1f, 1f);
            return prop;
        }

        static Tutorial01 Tutorial01()
        {
            Tutorial01 prop = Tutorial<Tutorial01>("Tutorial01");
            Source<Tutorial01SigSrc>(prop.gameObject, "Tutorial", 4);
            return prop;
        }

        static Tutorial02 Tutorial02()
        {
            Tutorial02 prop = Tutorial<Tutorial02>("Tutorial02");
            // Points the single EditorCollider at the box that Tutorial just made.
            prop.EditorCollider = prop.EditorColliders[0];
            // Source returns the new component, so the same object is stored in the non-public
            // field.
            prop.Set("m_SigSrc", Source<Tutorial01SigSrc>(prop.gameObject, "Tutorial", 4));
            prop.Set("m_SigInput", Input(prop.gameObject, "Tutorial"));
            // Only Tutorial02 calls AimGadget, and each call makes a new gadget object under the
            // prefab root.
            prop.AimGadgetPrefab = AimGadget();
            prop.MidpointApproachSpeedCurve = Kit.Curve(0f, 4f, 0.4f, 15f);
            return prop;
        }

        static BarAimGadget AimGadget()
        {
            // The two line renderers go on separate children because a GameObject can hold only
            // one Renderer.
            GameObject go = Wiring.Make("BarAimGadget", s_Prefabs);
            BarAimGadget gadget = go.AddComponent<BarAimGadget>();
            gadget.mLineRenderer = Wiring.Make("Aim", go.transform).AddComponent<LineRenderer>();
            gadget.mRangeRenderer = Wiring.Make("Range", go.transform).AddComponent<LineRenderer>();
            // Both gradients are single-colour: green while valid, red while invalid.
            gadget.ValidGradient = Kit.Gradient(Color.green, Color.green);
            gadget.InvalidGradient = Kit.Gradient(Color.red, Color.red);
            return gadget;
        }

        static Tutorial03 Tutorial03()
        {
            Tutorial03 prop = Tutorial<Tutorial03>("Tutorial03");
            prop.EditorCollider = prop.EditorColliders[0];
            prop.Set("m_SigInput", Input(prop.gameObject, "Tutorial"));
            // The intro camera is 8 back and starts disabled, with priority 60 like the holder's
            // camera.
            prop.IntroCameraRef = Kit.Node("IntroCam", prop.transform, 0f, 0f, -8f).AddComponent<CinemachineVirtualCamera>();
            prop.IntroCameraRef.Priority = 60;
            prop.IntroCameraRef.enabled = false;
            // A non-public field set by name, holding an empty UI object.
            prop.Set("SwingPromptGraphic", Kit.Ui("SwingPrompt", prop.transform));
            return prop;
        }
    }
}
