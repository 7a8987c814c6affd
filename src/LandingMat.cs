/*
 * Builds a soft landing mat out of physics blocks and drives a mesh rig so it follows them. On
 * Awake it creates a row of sections, each with a top and a bottom block. Neighbours in the same
 * row are joined with sprung hinges, and each top block is tied to its bottom block by four sprung
 * corner joints. Every block is then matched to a named rig bone. FixedUpdate keeps the blocks in
 * the XY plane, LateUpdate copies block poses onto the bones, and game state changes snap every
 * block back to its start layout. The mat also reports itself as a land-on-mat win target.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandingMat : PlaceableObject, ILevelWinTarget {
  public int MatLayer;
  public Vector2 BlockSize = new Vector2(0.5f, 0.5f);
  public float MatHeight = 0.5f;
  public float BlockPadding = 0.1f;
  public int SectionCount = 4;
  public float BlockMass = 1f;
  /// <summary>
  /// Holds the upper and lower block of one section; the index in m_Sections runs along local x
  /// from negative to positive.
  /// </summary>
  private class Section {
    public Rigidbody TopBlock;
    public Rigidbody BotBlock;
  }
  private Section[] m_Sections;
  public float PushSpringPower = 500f;
  public float PushSpringDamper = 10f;
  public float OrientSpringPower = 200f;
  public float OrientSpringDamper = 10f;
  public delegate void MatCreatedEvent();

  [Header("Mesh Alignment")]
  public string RigFinderPattern = "{0}_{1}";
  public Transform RigRoot;
  public Vector3 RigOffset = Vector3.zero;
  public Vector3 RigRotOffset = Vector3.zero;
  /// <summary>
  /// Built once in Awake from RigRotOffset, so later changes to RigRotOffset take effect only after
  /// the next Awake.
  /// </summary>
  Quaternion m_rotOffset;
  class AlignmentRef {
    public Rigidbody matRB;
    public Transform meshBone;
  }
  private List<AlignmentRef> m_Bones = new List<AlignmentRef>();

  public Collider EditorCollider;

  /// <summary>
  /// Order matters: the blocks must exist before _createBones looks up their rigidbodies, and the
  /// start pose is cached last.
  /// </summary>
  void Awake() {
    m_rotOffset = Quaternion.Euler(RigRotOffset);
    _createMat();
    _createBones();
    _cachePos();
  }

  private void _cachePos() {
    m_StartPos = transform.position;
    m_StartRot = transform.rotation;
  }

  Vector3 m_StartPos = Vector3.zero;
  Quaternion m_StartRot = Quaternion.identity;
  /// <summary>
  /// States other than Editor re-cache the current transform as the start pose, so the spot where
  /// the mat was left in the editor becomes its play position, and they clear the win flag. Both
  /// branches then snap the transform and all blocks back.
  /// </summary>
  public override void OnStateChange(GameState state) {
    // Hack for turning off the collider when the user is playing
    // the level; Layers didn't work as expected
    if (state == GameState.Editor) {
      EditorCollider.enabled = true;
    } else {
      EditorCollider.enabled = false;
      _cachePos();
      m_IsWinTarget = false;
    }

    transform.SetPositionAndRotation(m_StartPos, m_StartRot);
    _resetToStart(state);
  }
  /// <summary>
  /// Unlike OnStateChange, this resets only the blocks; the mat's own transform and its cached
  /// start pose are left as they are.
  /// </summary>
  public override void ResetState(GameState state) {
    _resetToStart(state);
  }

  private void _resetToStart(GameState state) {
    for (int i = 0; i < SectionCount; i++) {
      for (int j = 0; j < 2; j++) {
        Rigidbody rb = _getRB(i, j);
        // Blocks are kinematic in the editor so they hold the layout, and are simulated in every
        // other state.
        rb.isKinematic = state == GameState.Editor;
        rb.transform.position = transform.TransformPoint(calcBlockPos(i, j == 0));
        rb.transform.rotation = transform.rotation;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
      }
    }
  }

  void LateUpdate() {
    // The rig root follows m_Bones[0], the top block of section 0. This needs at least one
    // section, and every bone must have been found in _createBones.
    RigRoot.SetPositionAndRotation(m_Bones[0].matRB.transform.position, m_Bones[0].matRB.transform.rotation);
    foreach (var b in m_Bones) {
      var tOff = b.matRB.transform.TransformPoint(RigOffset);
      var rot = b.matRB.transform.rotation;

      b.meshBone.SetPositionAndRotation(
        tOff,
        rot * m_rotOffset
      );
    }
  }

  void FixedUpdate() {
    foreach (var b in m_Bones) {
      // Lock all of the blocks to the z axis;
      var pos = b.matRB.position;
      // Zeroing z and the x and y Euler angles on every physics step keeps each block moving only
      // in the XY plane and turning only about z.
      pos.z = 0;
      b.matRB.position = pos;

      // Lock it to the local up
      var r = b.matRB.rotation;
      var rotEuler = r.eulerAngles;
      rotEuler.x = 0;
      rotEuler.y = 0;
      b.matRB.rotation = Quaternion.Euler(rotEuler);
    }
  }

  private void _createMat() {
    m_Sections = new Section[SectionCount];
    for (int i = 0; i < SectionCount; i++) {
      Section sect = new Section();
      for (int j = 0; j < 2; j++) {
        // Names take the form MatBlock_<section>_T or _B, e.g. MatBlock_2_B for the bottom block
        // of section 2.
        var block = new GameObject(string.Format("MatBlock_{0}_{1}", i, j == 0 ? "T" : "B"));
        block.transform.SetParent(transform, false);
        block.transform.localPosition = calcBlockPos(i, j == 0);

        var rb = block.AddComponent<Rigidbody>();
        rb.mass = BlockMass;

        var coll = block.AddComponent<BoxCollider>();
        // With the defaults the collider is 0.6 x 0.25 x 0.6. That is wider than the 0.5 spacing
        // between section centres, so neighbouring blocks overlap by 0.1.
        coll.size = _getBlockSize();

        block.layer = MatLayer;
        var idf = block.AddComponent<ImpactDamageFactor>();
        idf.DamageFactor = 0;
        block.AddComponent<Replayable_BasicKinematic>();

        if (j == 0) {
          sect.TopBlock = rb;
        } else {
          sect.BotBlock = rb;
        }
      }

      m_Sections[i] = sect;
    }

    for (int i = 0; i < SectionCount; i++) {
      // Iterate over the blocks top and bottom
      for (int j = 0; j < 2; j++) {
        var rbA = _getRB(i, j);
        if (i < SectionCount - 1) {
          var rbB = _getRB(i + 1, j);
          // The anchor sits half a block toward +x from rbA, on the seam with section i+1, and the
          // hinge bends about local z; the last section has no neighbour.
          _connect(rbA, rbB,
            new Vector3(BlockSize.x * 0.5f, 0, 0),
            Vector3.forward, Vector3.up
          );
        }

        if (j == 0) {
          var botRB = _getRB(i, 1);

          // Add the four corners at the bottom
          _addSpring(rbA, botRB, new Vector3(BlockSize.x * 0.4f, 0, BlockSize.y * 0.4f));
          _addSpring(rbA, botRB, new Vector3(BlockSize.x * -0.4f, 0, BlockSize.y * 0.4f));
          _addSpring(rbA, botRB, new Vector3(BlockSize.x * 0.4f, 0, BlockSize.y * -0.4f));
          _addSpring(rbA, botRB, new Vector3(BlockSize.x * -0.4f, 0, BlockSize.y * -0.4f));
        }
      }
    }

    // Disable each col from the next block up
    // from col with the next block down in the opposite corner
    for (int i = 0; i < SectionCount - 1; i++) {
      for (int j = 0; j < 2; j++) {
        var rbA = _getRB(i, j);
        var rbB = _getRB(i + 1, j == 0 ? 1 : 0);

        var c1 = rbA.GetComponent<Collider>();
        var c2 = rbB.GetComponent<Collider>();

        // Diagonal neighbours overlap because of BlockPadding but have no joint between them, so
        // their collisions are switched off here.
        Physics.IgnoreCollision(c1, c2, true);
      }
    }
  }

  private Rigidbody _getRB(int s, int j) {
    var sect = m_Sections[s];
    if (j == 0) { return sect.TopBlock; }
    return sect.BotBlock;
  }

  private void _connect(Rigidbody rbA, Rigidbody rbB, Vector3 anchor, Vector3 axis, Vector3 secondAxis) {
    HingeJoint joint = rbA.gameObject.AddComponent<HingeJoint>();
    joint.anchor = anchor;
    joint.connectedBody = rbB;
    joint.axis = axis;

    joint.useSpring = true;

    // The spring uses the Orient values and pulls the hinge back toward its target angle, so the
    // mat straightens after it bends.
    joint.spring = new JointSpring() {
      spring = OrientSpringPower,
      damper = OrientSpringDamper,
    };
  }

  private void _addSpring(Rigidbody rbA, Rigidbody rbB, Vector3 anchor) {
    ConfigurableJoint joint = rbA.gameObject.AddComponent<ConfigurableJoint>();
    joint.anchor = anchor;
    joint.autoConfigureConnectedAnchor = false;
    joint.connectedBody = rbB;
    joint.connectedAnchor = anchor;

    // With the primary axis set to up, the joint's x limit and x drive act along the block's local
    // up. The other two linear axes stay free apart from their drives.
    joint.axis = Vector3.up;
    joint.secondaryAxis = Vector3.left;

    joint.xMotion = ConfigurableJointMotion.Limited;
    joint.yMotion = ConfigurableJointMotion.Free;
    joint.zMotion = ConfigurableJointMotion.Free;

    joint.angularXMotion = ConfigurableJointMotion.Free;
    joint.angularYMotion = ConfigurableJointMotion.Free;
    joint.angularZMotion = ConfigurableJointMotion.Free;

    // Travel along the joint's x axis is capped at half of MatHeight, e.g. 0.25 with the default
    // 0.5.
    joint.linearLimit = new SoftJointLimit() {
      limit = MatHeight * 0.5f,
    };

    JointDrive drive = new JointDrive() {
      positionSpring = PushSpringPower,
      positionDamper = PushSpringDamper,
      maximumForce = PushSpringPower * 3,
    };

    joint.xDrive = drive;
    joint.yDrive = drive;
    joint.zDrive = drive;

    // The drive target lies MatHeight along the negative joint x axis, so the springs keep
    // pressing toward it within the limit above.
    joint.targetPosition = new Vector3(-MatHeight, 0, 0);
  }

  void OnDrawGizmos() {
    // Only in edit mode: this draws each block in the mat's local space, with sections alternating
    // between dark and light blue at 30% alpha, then restores the gizmo matrix.
    if (!Application.isPlaying) {
      Gizmos.color = Color.blue;
      var startMatrix = Gizmos.matrix;
      Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
      for (int i = 0; i < SectionCount; i++) {
        if (i % 2 == 0) {
          Gizmos.color = new Color(0, 0, 0.4f);
        } else {
          Gizmos.color = Color.blue;
        }
        Gizmos.color = new Color(Gizmos.color.r, Gizmos.color.g, Gizmos.color.b, 0.3f);
        // Iterate over the blocks top and bottom
        for (int j = 0; j < 2; j++) {
          Gizmos.DrawCube(calcBlockPos(i, j == 0), _getBlockSize());
        }
      }
      Gizmos.matrix = startMatrix;
    }
  }

  private Vector3 calcBlockPos(int sectionID, bool top) {
    // Centres the row on the origin. With 4 sections and BlockSize.x 0.5, sections 0 to 3 get
    // offsets -1.5, -0.5, 0.5 and 1.5, giving x = -0.75, -0.25, 0.25 and 0.75. Top blocks sit at
    // +0.125 and bottom blocks at -0.125 for a MatHeight of 0.5.
    float xOffset = SectionCount / -2.0f + sectionID + 0.5f;
    float yOffset = top ? 0.25f : -0.25f;
    return new Vector3(xOffset * BlockSize.x, yOffset * MatHeight, 0);
  }

  private Vector3 _getBlockSize() {
    // The height is half of MatHeight, so a top block and a bottom block together fill the full
    // mat height.
    return new Vector3(
      BlockSize.x + BlockPadding,
      MatHeight * 0.5f,
      BlockSize.y + BlockPadding
    );
  }

  private void _createBones() {
    for (var v = 0; v < SectionCount; v++) {
      for (var p = 0; p < 2; p++) {
        var aRef = new AlignmentRef();
        aRef.matRB = _getRB(v, p);
        // With the default pattern this gives names such as TOP_0 or BOT_3.
        var rigName = string.Format(RigFinderPattern,
          p == 0 ? "TOP" : "BOT",
          v.ToString()
        );
        // Transform.Find returns null when no child has that name, so every section must have a
        // matching TOP and BOT bone under RigRoot.
        aRef.meshBone = RigRoot.Find(rigName);
        m_Bones.Add(aRef);
      }
    }
  }

  private bool m_IsWinTarget = false;
  public void SetAsWinTarget(ManagerGame gameRef) {
    m_IsWinTarget = true;
  }

  public void NoLongerWinTarget(ManagerGame gameRef) {
    m_IsWinTarget = false;
  }

  public bool IsWinTarget => m_IsWinTarget;

  public LevelData.WinCondition GetWinCondition() {
    return LevelData.WinCondition.LandOnMat;
  }

  public Vector3 GetSpecificWinPoint() {
    // This is the mat's root position, which the simulated child blocks do not move.
    return transform.position;
  }
}
