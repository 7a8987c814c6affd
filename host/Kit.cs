// Host: small builders for the scenes' blank objects: UI panels, labels, controls, colliders, bodies and curves.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Provides the one-line builders the scene code uses. The object builders create a new object
    /// through Wiring.Make, add the component asked for, set a few fields and return it, while the
    /// physics builders add a component to an object the caller passes in. UI builders add a
    /// RectTransform first, so the Rect casts work on anything they made, and Button calls Label so
    /// that every button gets a child text named Label. Curve and Slope turn flat lists of numbers
    /// into straight-line animation curves.
    /// </summary>
    static class Kit
    {
        // A UI object (RectTransform) under parent.
        public static GameObject Ui(string name, Transform parent, bool active = true)
        {
            GameObject go = Wiring.Make(name, parent);
            // Adding a RectTransform replaces the plain Transform, which the Rect casts rely on.
            go.AddComponent<RectTransform>();
            // The active flag is applied last, after the component is added. Pass false for panels
            // that should start hidden.
            go.SetActive(active);
            return go;
        }

        public static T Ui<T>(string name, Transform parent) where T : Component
        {
            // Always builds an active object; callers hide it afterwards where needed.
            return Ui(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// The cast throws InvalidCastException on an object that was not built as UI.
        /// </summary>
        public static RectTransform Rect(Component c)
        {
            return (RectTransform)c.transform;
        }

        public static RectTransform Rect(GameObject go)
        {
            return (RectTransform)go.transform;
        }

        public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
        {
            TextMeshProUGUI label = Ui<TextMeshProUGUI>(name, parent);
            // The default empty text keeps a label out of HostApp's screen dump until text is set.
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, string label, UnityAction onClick = null)
        {
            Button button = Ui<Button>(name, parent);
            // The caption is a child named Label, and HostApp's screen folds it into the button's
            // own line.
            Label("Label", button.transform, label);
            // With no onClick given, no listener is added and the button does nothing when
            // clicked.
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        public static TMP_InputField Field(string name, Transform parent)
        {
            TMP_InputField field = Ui<TMP_InputField>(name, parent);
            field.gameObject.AddComponent<InputFieldFocusHelper>();
            return field;
        }

        public static TMP_Dropdown Dropdown(string name, Transform parent)
        {
            TMP_Dropdown dropdown = Ui<TMP_Dropdown>(name, parent);
            // The auto-scroll helper is handed the dropdown it sits beside.
            dropdown.gameObject.AddComponent<DropdownAutoScroll>().DropdownRef = dropdown;
            return dropdown;
        }

        public static Image Image(string name, Transform parent)
        {
            return Ui<Image>(name, parent);
        }

        // A curve through (time, value) pairs, straight between keys.
        public static AnimationCurve Curve(params float[] tv)
        {
            // Reads pairs as (time, value). An odd trailing number is ignored, and no arguments
            // give an empty curve.
            Keyframe[] keys = new Keyframe[tv.Length / 2];
            for (int i = 0; i < keys.Length; i++)
            {
                float slopeIn = i > 0 ? Slope(tv, i - 1) : 0f;
                // Each key's in-tangent is the slope of the segment before it and its out-tangent
                // the slope of the segment after. Both ends of every segment therefore share that
                // segment's slope, so it draws as a straight line, and the first and last keys get
                // flat outer tangents.
                float slopeOut = i < keys.Length - 1 ? Slope(tv, i) : 0f;
                keys[i] = new Keyframe(tv[i * 2], tv[i * 2 + 1], slopeIn, slopeOut);
            }
            return new AnimationCurve(keys);
        }

        static float Slope(float[] tv, int i)
        {
            // Gives the slope from pair i to pair i+1: for Curve(0, 1, 1, 1.5) it is (1.5 − 1) /
            // (1 − 0) = 0.5. Neighbouring times must differ, or the slope comes out infinite or
            // NaN.
            return (tv[i * 2 + 3] - tv[i * 2 + 1]) / (tv[i * 2 + 2] - tv[i * 2]);
        }

        public static Gradient Gradient(Color from, Color to)
        {
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            return g;
        }

        // A plain object at a local position (and z-angle) under parent.
        public static GameObject Node(string name, Transform parent, float x, float y, float z = 0f, float angle = 0f)
        {
            GameObject go = Wiring.Make(name, parent);
            go.transform.localPosition = new Vector3(x, y, z);
            go.transform.localEulerAngles = new Vector3(0f, 0f, angle);
            return go;
        }

        public static Rigidbody Body(GameObject go, float mass = 1f, bool kinematic = false)
        {
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.mass = mass;
            rb.isKinematic = kinematic;
            return rb;
        }

        public static BoxCollider Box(GameObject go, float x, float y, float z, bool trigger = false)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(x, y, z);
            box.isTrigger = trigger;
            return box;
        }

        public static SphereCollider Sphere(GameObject go, float radius, bool trigger = false)
        {
            SphereCollider sphere = go.AddComponent<SphereCollider>();
            sphere.radius = radius;
            sphere.isTrigger = trigger;
            return sphere;
        }

        // direction: 0 x, 1 y, 2 z (a bar seen end-on lies along z).
        public static CapsuleCollider Capsule(GameObject go, float radius, float height, int direction)
        {
            CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = radius;
            capsule.height = height;
            capsule.direction = direction;
            return capsule;
        }
    }
}
