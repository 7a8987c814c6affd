// Host: the gymnast prefab (a ragdoll of body parts joined by powered joints, its controllers, auto-grabber, KO effect
// and posed rig) and the trajectory preview it makes. Blank placeholders: sizes only where a collider needs one.
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Part = GymnastBodyPart.PartType;
using JointName = GymnastJoints.JointName;

namespace Host
{
    /// <summary>
    /// Builds the gymnast template under the prefab parent: a flat ragdoll of ten body parts on one
    /// physics layer, nine limited hinge joints registered as powered joints, two controllers with
    /// different stick mappings behind a swapper, a proxy arm for the auto-grabber, KO and stun
    /// effect objects, and a posed rig with IK targets. Build puts every component on the root
    /// first and fills them afterwards, and BuildRig runs last because the poser needs the finished
    /// Gymnast. BuildPreview makes the TrajectoryPreview template that is passed into Build and
    /// stored on the gymnast.
    /// </summary>
    static class GymnastPrefab
    {
        // the gymnast's physics layer: what tripwires look for
        public const int Layer = 9;

        public static TrajectoryPreview BuildPreview(Transform prefabs)
        {
            // A mesh filter and renderer sit beside the preview, and its gradient fades from
            // opaque white to fully transparent white.
            GameObject go = Wiring.Make("TrajectoryPreview", prefabs);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            TrajectoryPreview preview = go.AddComponent<TrajectoryPreview>();
            preview.ColorGradient = Kit.Gradient(Color.white, new Color(1f, 1f, 1f, 0f));
            return preview;
        }

        // The gymnast stands on its pelvis at the root with its arm raised: the hand is 1.4 above the root.
        public static Gymnast Build(Transform prefabs, TrajectoryPreview preview)
        {
            GameObject root = Wiring.Make("Gymnast", prefabs);
            // All components go on the root before any part exists; the two GymnastController
            // instances are told apart only by the mappings SetupController gives them later.
            Gymnast gymnast = root.AddComponent<Gymnast>();
            GymnastJoints joints = root.AddComponent<GymnastJoints>();
            GymnastController full = root.AddComponent<GymnastController>();
            GymnastController simple = root.AddComponent<GymnastController>();
            GymnastControllerSwapper swapper = root.AddComponent<GymnastControllerSwapper>();
            GymnastKOEffect ko = root.AddComponent<GymnastKOEffect>();
            GymnastDebugVisuals visuals = root.AddComponent<GymnastDebugVisuals>();
            GymnastAutoGrabber grabber = root.AddComponent<GymnastAutoGrabber>();

            // parts is how Joint finds bodies by type, and renderers collects one MeshRenderer per
            // part for the debug visuals.
            var parts = new Dictionary<Part, GymnastBodyPart>();
            var renderers = new List<MeshRenderer>();
            // Add places a part at (x, y) under the root, on the gymnast layer, with a body of the
            // given mass; a positive length gives a capsule and zero gives a sphere, so only Head
            // and Hand are spheres. Adding the same type twice would replace the earlier entry in
            // parts.
            GymnastBodyPart Add(Part type, float x, float y, float mass, float radius, float length)
            {
                GameObject go = Kit.Node(type.ToString(), root.transform, x, y);
                go.layer = Layer;
                Kit.Body(go, mass);
                if (length > 0f)
                    Kit.Capsule(go, radius, length, 1);
                else
                    Kit.Sphere(go, radius);
                renderers.Add(go.AddComponent<MeshRenderer>());
                go.AddComponent<Replayable_BasicKinematic>();
                GymnastBodyPart part = go.AddComponent<GymnastBodyPart>();
                part.partType = type;
                parts[type] = part;
                return part;
            }
            // The parts stack along y from the toes at -1.12 up to the hand at 1.4, and only the
            // toes are offset sideways, by 0.12.
            Add(Part.Pelvis, 0f, 0f, 10f, 0.14f, 0.3f);
            GymnastBodyPart torso = Add(Part.Torso, 0f, 0.35f, 15f, 0.15f, 0.4f);
            GymnastBodyPart head = Add(Part.Head, 0f, 0.75f, 5f, 0.12f, 0f);
            // Only the head gets a stun impact factor, 0.75.
            head.StunImpactRequiredMagnitudeFactor = 0.75f;
            Add(Part.UpperArm, 0f, 0.8f, 3f, 0.06f, 0.3f);
            GymnastBodyPart arm = Add(Part.Arm, 0f, 1.1f, 2f, 0.05f, 0.3f);
            GymnastBodyPart hand = Add(Part.Hand, 0f, 1.4f, 1f, 0.05f, 0f);
            Add(Part.Femur, 0f, -0.3f, 8f, 0.09f, 0.45f);
            GymnastBodyPart leg = Add(Part.Leg, 0f, -0.75f, 4f, 0.07f, 0.45f);
            Add(Part.Foot, 0f, -1.1f, 1f, 0.05f, 0.2f);
            Add(Part.Toes, 0.12f, -1.12f, 0.5f, 0.04f, 0.1f);

            // the hand's trigger finds grabbables; the knee sphere finds bars to hang from
            Kit.Sphere(Kit.Node("HandTrigger", hand.transform, 0f, 0f), 0.15f, true);
            SphereCollider kneeHang = Kit.Sphere(Kit.Node("KneeHang", leg.transform, 0f, 0.22f), 0.15f, true);

            // each joint sits on the lower part, hinged to the part above it
            var powered = new List<GymnastJoints.PoweredJoint>();
            // Joint must run after every part is added, since it looks both bodies up in parts.
            // Linear motion is fully locked and only the X angle is limited, between low and high
            // degrees, about the forward axis. Damping and torque scale with spring: the stomach's
            // 300 gives a damper of 30 and a max torque of 1500.
            void Joint(JointName name, Part part, Part above, float anchorX, float anchorY, float low, float high, float spring)
            {
                ConfigurableJoint j = parts[part].gameObject.AddComponent<ConfigurableJoint>();
                j.connectedBody = parts[above].GetComponent<Rigidbody>();
                j.anchor = new Vector3(anchorX, anchorY, 0f);
                j.axis = Vector3.forward;
                j.xMotion = j.yMotion = j.zMotion = ConfigurableJointMotion.Locked;
                j.angularXMotion = ConfigurableJointMotion.Limited;
                j.lowAngularXLimit = new SoftJointLimit { limit = low };
                j.highAngularXLimit = new SoftJointLimit { limit = high };
                powered.Add(new GymnastJoints.PoweredJoint { jointRef = j, jointName = name, Spring = spring, Damper = spring * 0.1f, MaxTorque = spring * 5f });
            }
            // Anchors are in the lower part's own space, so with the head at 0.75 and an anchor of
            // -0.15 the neck pivots at 0.6.
            Joint(JointName.Neck, Part.Head, Part.Torso, 0f, -0.15f, -40f, 40f, 100f);
            Joint(JointName.Stomach, Part.Torso, Part.Pelvis, 0f, -0.2f, -30f, 45f, 300f);
            Joint(JointName.Waist, Part.Femur, Part.Pelvis, 0f, 0.25f, -150f, 60f, 300f);
            // The knee bends only one way, from -150 to 0 degrees, while the elbow bends only the
            // other way, from 0 to 150.
            Joint(JointName.Knee, Part.Leg, Part.Femur, 0f, 0.22f, -150f, 0f, 200f);
            Joint(JointName.Ankle, Part.Foot, Part.Leg, 0f, 0.12f, -45f, 45f, 50f);
            Joint(JointName.Shoulder, Part.UpperArm, Part.Torso, 0f, -0.15f, -170f, 170f, 300f);
            Joint(JointName.Elbow, Part.Arm, Part.UpperArm, 0f, -0.15f, 0f, 150f, 200f);
            Joint(JointName.Wrist, Part.Hand, Part.Arm, 0f, -0.1f, -60f, 60f, 50f);
            Joint(JointName.Toes, Part.Toes, Part.Foot, -0.06f, 0f, -30f, 30f, 20f);
            // The array keeps the order of the Joint calls above.
            joints.PoweredJointList = powered.ToArray();

            gymnast.TorsoRef = torso;
            gymnast.KneeHangDetectorCollider = kneeHang;
            gymnast.TrajectoryPreviewPrefab = preview;
            gymnast.StunInJointPowerFactorCurve = Kit.Curve(0f, 1f, 1f, 0.1f);
            gymnast.StunOutJointPowerFactorCurve = Kit.Curve(0f, 1f, 1f, 10f);

            // Both effect objects are children of the head, so they move with it.
            GameObject koStars = Wiring.Make("KOEffect", head.transform);
            GameObject stunStars = Wiring.Make("StunEffect", head.transform);
            ko.KOEffectRef = koStars;
            ko.StunEffectRef = stunStars;
            gymnast.KOEffectRef = ko;
            visuals.Renderers = renderers.ToArray();

            // the auto-grabber's proxy arm, predicted ahead of the torso
            GameObject torsoProxy = Kit.Node("ProxyTorso", root.transform, 0f, 0.35f);
            GameObject shoulderProxy = Kit.Node("ProxyShoulder", torsoProxy.transform, 0f, 0.3f, 0f, 90f);
            GameObject elbowProxy = Kit.Node("ProxyElbow", shoulderProxy.transform, 0.3f, 0f);
            GameObject handProxy = Kit.Node("ProxyHand", elbowProxy.transform, 0.3f, 0f);
            // The grab detector is a capsule 1.1 above the proxy torso and starts disabled.
            CapsuleCollider detector = Kit.Capsule(Kit.Node("GrabDetector", torsoProxy.transform, 0f, 1.1f), 0.6f, 1f, 2);
            detector.enabled = false;
            grabber.GymnastRef = gymnast;
            grabber.TorsoRB = torso.GetComponent<Rigidbody>();
            grabber.TorsoProxy = torsoProxy.transform;
            grabber.ShoulderProxy = shoulderProxy.transform;
            grabber.ElbowProxy = elbowProxy.transform;
            grabber.HandProxy = handProxy.transform;
            grabber.ProxyHand = handProxy.transform;
            grabber.GrabbableDetectorRef = detector;
            grabber.ProxyArmIK = torsoProxy.AddComponent<LimbIK>();
            // A mask of -1 has every bit set, so detection covers all layers.
            grabber.GrabbableDetectionMask = -1;

            // dual stick: arms and hips each on their own stick; single stick: the arm stick's push pikes the hips
            PostProcessVolume focus = Wiring.Make("FocusVolume", root.transform).AddComponent<PostProcessVolume>();
            focus.weight = 0f;
            // The full scheme maps the arm stick's angle to the shoulder and the leg stick's angle
            // to the waist.
            SetupController(full, grabber, focus,
                Map(GymnastController.TargetInput.ArmStick, JointName.Shoulder, GymnastController.InputSignal.StickAngle, Kit.Curve(-180f, -180f, 180f, 180f)),
                Map(GymnastController.TargetInput.LegStick, JointName.Waist, GymnastController.InputSignal.StickAngle, Kit.Curve(-180f, -150f, 180f, 150f)));
            // The simplified scheme reads only the arm stick: its angle drives the shoulder and
            // its magnitude drives the waist.
            SetupController(simple, grabber, focus,
                Map(GymnastController.TargetInput.ArmStick, JointName.Shoulder, GymnastController.InputSignal.StickAngle, Kit.Curve(-180f, -180f, 180f, 180f)),
                Map(GymnastController.TargetInput.ArmStick, JointName.Waist, GymnastController.InputSignal.StickMagnitude, Kit.Curve(0f, 0f, 1f, -90f)));
            // The swapper holds one entry per control type, Full and Simplified, each pointing at
            // its controller.
            swapper.Controllers.Add(new GymnastControllerSwapper.ControlEntry { controlType = GymnastControllerSwapper.ControlType.Full, controller = full });
            swapper.Controllers.Add(new GymnastControllerSwapper.ControlEntry { controlType = GymnastControllerSwapper.ControlType.Simplified, controller = simple });

            // The rig is built last because the poser keeps a reference to the finished gymnast.
            BuildRig(root.transform, gymnast);
            return gymnast;
        }

        /// <summary>
        /// Map only packs its four arguments into a JointMapping.
        /// </summary>
        static GymnastController.JointMapping Map(GymnastController.TargetInput input, JointName joint, GymnastController.InputSignal signal, AnimationCurve curve)
        {
            return new GymnastController.JointMapping { targetInput = input, targetJoint = joint, inputSignal = signal, controllerToAngle = curve };
        }

        /// <summary>
        /// Both controllers get the same grabber, focus volume and focus curves; only their joint
        /// mappings differ.
        /// </summary>
        static void SetupController(GymnastController c, GymnastAutoGrabber grabber, PostProcessVolume focus, params GymnastController.JointMapping[] maps)
        {
            c.JointMaps = maps;
            c.AutoGrabRef = grabber;
            c.FocusVolume = focus;
            c.FocusInCurve = Kit.Curve(0f, 0f, 0.25f, 1f);
            c.FocusOutCurve = Kit.Curve(0f, 0f, 0.5f, 1f);
        }

        // The skinned rig the poser moves to follow the ragdoll (bones and IK targets; no mesh).
        static void BuildRig(Transform root, Gymnast gymnast)
        {
            // The rig is a child of the root beside the ragdoll parts, with the poser and the
            // full-body biped IK on the same object.
            GameObject rig = Wiring.Make("Rig", root);
            GymnastPoser poser = rig.AddComponent<GymnastPoser>();
            poser.BipedIKRef = rig.AddComponent<FullBodyBipedIK>();
            poser.GymnastRef = gymnast;
            poser.RootTransform = rig.transform;
            Transform pelvis = Kit.Node("RigPelvis", rig.transform, 0f, 0f).transform;
            poser.PelvisTransform = pelvis;

            // Bone offsets run along y from each bone's parent: the spine 0.2 above the pelvis,
            // the neck and shoulder both 0.35 above the spine, and the hip 0.1 below the pelvis.
            Transform Bone(string name, Transform parent, float y) => Kit.Node(name, parent, 0f, y).transform;
            Transform spine = Bone("RigSpine", pelvis, 0.2f);
            Transform neck = Bone("RigNeck", spine, 0.35f);
            Transform shoulder = Bone("RigShoulder", spine, 0.35f);
            Transform elbow = Bone("RigElbow", shoulder, 0.3f);
            Transform hip = Bone("RigHip", pelvis, -0.1f);
            Transform knee = Bone("RigKnee", hip, -0.45f);
            Transform ankle = Bone("RigAnkle", knee, -0.4f);
            // Seven of the nine powered joints get a rig bone; Wrist and Toes have none.
            poser.JointMaps = new[]
            {
                RigMap(JointName.Stomach, spine), RigMap(JointName.Neck, neck), RigMap(JointName.Shoulder, shoulder),
                RigMap(JointName.Elbow, elbow), RigMap(JointName.Waist, hip), RigMap(JointName.Knee, knee), RigMap(JointName.Ankle, ankle)
            };

            Transform Target(string name, float x, float y) => Kit.Node(name, rig.transform, x, y).transform;
            // The hand and foot targets sit where the ragdoll's hand and foot start, at 1.4 and
            // -1.1, and each pair of bend targets is mirrored at x of plus and minus 0.2.
            poser.Target_Left = Target("RigTargetHandL", 0f, 1.4f);
            poser.Target_Right = Target("RigTargetHandR", 0f, 1.4f);
            poser.Target_BendLeftElbow = Target("RigBendElbowL", 0.2f, 1.1f);
            poser.Target_BendRightElbow = Target("RigBendElbowR", -0.2f, 1.1f);
            poser.Target_LeftFoot = Target("RigTargetFootL", 0f, -1.1f);
            poser.Target_RightFoot = Target("RigTargetFootR", 0f, -1.1f);
            poser.Target_BendLeftKnee = Target("RigBendKneeL", 0.2f, -0.75f);
            poser.Target_BendRightKnee = Target("RigBendKneeR", -0.2f, -0.75f);
            // The blend lists are empty arrays rather than null.
            poser.ArmBendBlends = new GymnastPoser.PositionalBlend[0];
            poser.LegBendBlends = new GymnastPoser.PositionalBlend[0];
        }

        /// <summary>
        /// RigMap packs a joint name and its bone into a JointMap.
        /// </summary>
        static GymnastPoser.JointMap RigMap(JointName joint, Transform bone)
        {
            return new GymnastPoser.JointMap { joint = joint, rigJointRef = bone };
        }
    }
}
