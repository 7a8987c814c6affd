// Host: starts the game at scene `menus` and runs the typed commands (the engine's input device and screen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Drives the game from text commands. Start registers the two scene builders once, resets the
    /// engine and input, loads the menus scene and runs one frame. Execute then takes one line at a
    /// time and returns an empty string, the screen text or an error line. Commands that act like a
    /// user (press, click, type, choose, slide) run a frame afterwards, while hold, release, axis,
    /// move, turn and push only change state and leave stepping to the frames command. Every object
    /// name a command takes is resolved by Find as NAME or NAME#k in hierarchy order, and Label
    /// prints names in that same form, so names shown by screen can be typed back.
    /// </summary>
    public static class HostApp
    {
        /// <summary>
        /// Screen reads this array by build index: 0 prints menus, 1 prints game, and any other
        /// index prints the bare number.
        /// </summary>
        static readonly string[] Scenes = { "menus", "game" };
        /// <summary>
        /// Run rejects any first word not in this list before it does anything else.
        /// </summary>
        public static readonly string[] Commands = { "frames", "press", "hold", "release", "axis", "click", "type", "choose", "slide", "move", "turn", "push", "screen", "quit" };
        /// <summary>
        /// Stops repeated Start calls from registering the scene builders a second time; the resets
        /// and the load below still run on every call.
        /// </summary>
        static bool s_Registered;

        public static void Start()
        {
            if (!s_Registered)
            {
                SceneManager.RegisterScene(Scenes[0], MenusScene.Build);
                SceneManager.RegisterScene(Scenes[1], GameScene.Build);
                s_Registered = true;
            }
            Engine.Reset();
            ReInput.ResetInput();

            // One frame runs right after the load, so the first command meets a scene that has
            // already been stepped once.
            SceneManager.LoadScene(Scenes[0]);
            Engine.RunFrame();
        }

        public static string Execute(string line)
        {
            // Splits on whitespace into at most three parts and keeps the remainder whole. "type
            // Field My first level" gives type, Field and "My first level".
            string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            try
            {
                // A missing second word becomes null, which Run uses to demand an argument. A
                // missing third word becomes an empty string.
                return Run(words[0], words.Length > 1 ? words[1] : null, words.Length > 2 ? words[2] : "");
            }
            catch (Exception e)
            {
                // An exception thrown by a command, or by a frame it runs, comes back as an error
                // line naming the exception type and does not reach the caller.
                return "error: " + e.GetType().Name + ": " + e.Message;
            }
        }

        static string Run(string command, string name, string rest)
        {
            if (Array.IndexOf(Commands, command) < 0)
                return "error: unknown command " + command;
            // Only screen and quit may come without a name.
            if (command != "screen" && command != "quit" && name == null)
                return "error: " + command + " needs an argument";
            switch (command)
            {
                case "frames":
                    // A negative or non-numeric count is refused, and "frames 0" runs nothing and
                    // succeeds.
                    if (!int.TryParse(name, out int count) || count < 0)
                        return "error: not a frame count: " + name;
                    for (int i = 0; i < count; i++)
                        Engine.RunFrame();
                    return "";
                case "press":
                case "hold":
                case "release":
                case "axis":
                    // All four commands need the action to exist in the input mapping, and this
                    // check happens before any input is touched.
                    if (ReInput.mapping.GetAction(name) == null)
                        return "error: no input action named " + name;
                    // press sets the action and runs one frame itself. hold and release change
                    // state without a frame, so a later frames command is what lets the game see
                    // them. axis reads its value from the third word, as in "axis NAME -0.5".
                    if (command == "press")
                    {
                        ReInput.Press(name);
                        Engine.RunFrame();
                    }
                    else if (command == "hold")
                        ReInput.Hold(name);
                    else if (command == "release")
                        ReInput.Release(name);
                    else if (TryNumber(rest, out float axis))
                        ReInput.SetAxis(name, axis);
                    else
                        return "error: not a number: " + rest;
                    return "";
                case "click":
                    return Click(name);
                case "type":
                    return Control<TMP_InputField>(name, "input field", field =>
                    {
                        // Selects the field before setting its text. If selecting gave it focus,
                        // deactivating it ends the edit. Otherwise the end-of-edit event is raised
                        // by hand with the typed text.
                        field.Select();
                        field.text = rest;
                        if (field.isFocused)
                            field.DeactivateInputField();
                        else
                            field.onEndEdit.Invoke(rest);
                        return "";
                    });
                case "choose":
                    return Control<TMP_Dropdown>(name, "dropdown", dropdown =>
                    {
                        // The option is given by zero-based index, so a dropdown with three
                        // options accepts only 0, 1 and 2.
                        if (!int.TryParse(rest, out int index) || index < 0 || index >= dropdown.options.Count)
                            return "error: " + name + " has no option " + rest;
                        dropdown.value = index;
                        return "";
                    });
                case "slide":
                    return Control<Slider>(name, "slider", slider =>
                    {
                        if (!TryNumber(rest, out float value))
                            return "error: not a number: " + rest;
                        slider.value = value;
                        return "";
                    });
                case "move":
                    return Move(name, rest);
                case "turn":
                    return Turn(name, rest);
                case "push":
                    return Push(name, rest);
                case "screen":
                    return Screen();
                // quit has no case of its own and returns an empty string here.
                default:
                    return "";
            }
        }

        static bool TryNumber(string s, out float value)
        {
            // Invariant culture makes "0.5" parse the same on every locale, and NumberStyles.Float
            // also accepts signs, exponents and surrounding spaces.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // A user's click: selects the button (or toggle), presses it, then a frame runs.
        static string Click(string name)
        {
            // Only buttons and toggles count, and the first interactable one wins, so a pair where
            // only the second is enabled still clicks the second. No match gives the not-found
            // error, and matches that are all non-interactable give the disabled error.
            List<Selectable> found = Find<Selectable>(name).Where(s => s is Button || s is Toggle).ToList();
            if (found.Count == 0)
                return "error: no active button named " + name;
            Selectable target = found.FirstOrDefault(s => s.interactable);
            if (target == null)
                return "error: button " + name + " is disabled";
            target.Select();
            // A toggle is flipped through isOn, which raises its change event as a real click
            // would.
            if (target is Button button)
                button.onClick.Invoke();
            else
                ((Toggle)target).isOn = !((Toggle)target).isOn;
            Engine.RunFrame();
            return "";
        }

        static string Control<T>(string name, string kind, Func<T, string> act) where T : Selectable
        {
            // Finds by Selectable and then narrows to T, so NAME#k counts every control with that
            // name, not only those of kind T.
            T control = Find<Selectable>(name).OfType<T>().FirstOrDefault(c => c.interactable);
            if (control == null)
                return "error: no active " + kind + " named " + name;
            string error = act(control);
            // A frame runs only when the action succeeded; an error leaves the game unstepped.
            if (error.Length == 0)
                Engine.RunFrame();
            return error;
        }

        // Places an object as physics or a drag would; no frame runs.
        static string Move(string name, string rest)
        {
            string[] nums = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // The object lookup comes before the argument check, so an unknown name is reported
            // even when the numbers are wrong too.
            Transform t = Find<Transform>(name).FirstOrDefault();
            if (t == null)
                return "error: no active object named " + name;
            float[] v = new float[3];
            // Z defaults to the object's current depth, so "move NAME 1 2" keeps z while "move
            // NAME 1 2 0" sets it.
            v[2] = t.position.z;
            if (nums.Length < 2 || nums.Length > 3)
                return "error: move NAME X Y [Z]";
            for (int i = 0; i < nums.Length; i++)
                if (!TryNumber(nums[i], out v[i]))
                    return "error: not a number: " + nums[i];
            Vector3 pos = new Vector3(v[0], v[1], v[2]);
            t.position = pos;
            Rigidbody body = t.GetComponent<Rigidbody>();
            // Setting the body position as well keeps the physics state in step with the moved
            // transform.
            if (body != null)
                body.position = pos;
            return "";
        }

        // Turns an object about the view axis as physics would; no frame runs.
        static string Turn(string name, string rest)
        {
            Transform t = Find<Transform>(name).FirstOrDefault();
            if (t == null)
                return "error: no active object named " + name;
            if (!TryNumber(rest, out float degrees))
                return "error: turn NAME DEGREES";
            // The rotation is absolute and only about z. "turn NAME 90" gives a z angle of 90
            // whatever the earlier rotation was, and any x or y rotation is cleared.
            t.rotation = Quaternion.Euler(0f, 0f, degrees);
            return "";
        }

        // Gives an object's bodies (its own and those under it) a velocity as physics would; no frame runs.
        static string Push(string name, string rest)
        {
            Transform t = Find<Transform>(name).FirstOrDefault();
            // Collects the object's own body and those of its active descendants. A missing object
            // and an object with no bodies give the same error.
            Rigidbody[] bodies = t != null ? t.GetComponentsInChildren<Rigidbody>() : new Rigidbody[0];
            if (bodies.Length == 0)
                return "error: no active body named " + name;
            string[] nums = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (nums.Length != 2 || !TryNumber(nums[0], out float vx) || !TryNumber(nums[1], out float vy))
                return "error: push NAME VX VY";
            // Every body gets the same velocity with z set to 0, and angular velocity is left as
            // it is.
            foreach (Rigidbody body in bodies)
                body.velocity = new Vector3(vx, vy, 0f);
            return "";
        }

        // Every live object in hierarchy order (roots in creation order, then children depth first).
        static IEnumerable<GameObject> Walk()
        {
            Stack<Transform> stack = new Stack<Transform>();
            // Roots are pushed in reverse so the first root pops first, and children are pushed in
            // reverse so child 0 pops first. Roots A and B, with A holding a1 and a2, yield A, a1,
            // a2, B. Inactive objects are included here, and callers filter them out.
            foreach (GameObject root in Engine.AllObjects.Where(o => o.transform.parent == null).Reverse())
                stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--)
                    stack.Push(t.GetChild(i));
            }
        }

        static bool NameIs(GameObject go, string name)
        {
            // Matches the bare name, or that name with the "(Clone)" suffix that instantiated
            // copies carry.
            return go.name == name || go.name == name + "(Clone)";
        }

        // NAME or NAME#k (the k-th active object of that name holding a T, in hierarchy order).
        static List<T> Find<T>(string spec) where T : Component
        {
            int hash = spec.LastIndexOf('#');
            int k = 0;
            // Reads an index only from a # after the first character that is followed by an
            // integer. "Retry#2" becomes Retry and 2, while "#2" and "A#b" stay literal names.
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out k))
                spec = spec.Substring(0, hash);
            // Numbering counts only active objects that hold a T, so the same NAME#k can point at
            // different objects for Find<Selectable> and Find<Transform>.
            List<T> all = Walk().Where(o => o.activeInHierarchy && NameIs(o, spec))
                .Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();
            // An index of 0 or less returns every match, so "Retry#0" acts like "Retry". An index
            // past the end returns an empty list, which callers report as not found.
            if (k <= 0)
                return all;
            return k <= all.Count ? new List<T> { all[k - 1] } : new List<T>();
        }

        /// <summary>
        /// One output group: a heading line followed by its items, each printed indented by two
        /// spaces.
        /// </summary>
        class Block
        {
            public string Head;
            public List<string> Items = new List<string>();
        }

        // The shown menus (and other active UI) with their texts, controls and the selected object.
        static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            int index = SceneManager.GetActiveScene().buildIndex;
            sb.AppendLine("scene: " + (index >= 0 && index < Scenes.Length ? Scenes[index] : index.ToString()));
            List<GameObject> active = Walk().Where(o => o.activeInHierarchy).ToList();
            List<Block> blocks = new List<Block>();
            // Each active root opens a panel block, but a block is printed only once something in
            // it produces an item.
            foreach (GameObject root in active.Where(o => o.transform.parent == null))
                Describe(root.transform, new Block { Head = "panel " + root.name }, blocks, active);
            foreach (Block block in blocks)
            {
                sb.AppendLine(block.Head);
                foreach (string item in block.Items)
                    sb.AppendLine("  " + item);
            }
            // the editor's cursor as the view shows it: where it is, the highlighted prop under it, the held prop
            EditorCursor cursor = UnityEngine.Object.FindObjectOfType<EditorCursor>();
            if (cursor != null && cursor.enabled)
            {
                Vector3 p = cursor.transform.position;
                PlaceableObject held = cursor.ActiveObject;
                // The hovered prop is printed only while nothing is held; while a prop is held,
                // the over field reads none.
                string Prop(PlaceableObject o) => o != null ? Label(o.gameObject, active) : "none";
                // Math.Round plus 0.0 turns negative zero into plain zero, so a cursor at x -0.001
                // prints 0 rather than -0.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "cursor: {0:0.##} {1:0.##} angle {2:0.#} over {3} holding {4}",
                    Math.Round(p.x, 2) + 0.0, Math.Round(p.y, 2) + 0.0, cursor.transform.eulerAngles.z, Prop(held == null ? cursor.PendingObject : null), Prop(held)));
            }
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            sb.Append("selected: " + (selected != null ? Label(selected, active) : "none"));
            return sb.ToString();
        }

        // Adds go's item to the block of the nearest shown menu (or of its root); a hidden menu hides its tree.
        static void Describe(Transform t, Block block, List<Block> blocks, List<GameObject> active)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy)
                return;
            BaseMenu menu = go.GetComponent<BaseMenu>();
            if (menu != null)
            {
                // A menu that is active but not showing hides its whole subtree.
                if (!menu.IsShowing)
                    return;
                // A showing menu starts a new block, and its descendants add to that block instead
                // of the panel's.
                block = new Block { Head = "menu " + go.name };
                blocks.Add(block);
            }
            string item = Item(go, active);
            if (item != null)
            {
                // The panel block is added on its first item, so if a menu is met before the
                // panel's own first item, the menu's block prints above the panel's.
                if (!blocks.Contains(block))
                    blocks.Add(block);
                block.Items.Add(item);
                // A control stops the descent, because Item already folds the control's own texts
                // and images into its line.
                if (go.GetComponent<Selectable>() != null)
                    return;
            }
            for (int i = 0; i < t.childCount; i++)
                Describe(t.GetChild(i), block, blocks, active);
        }

        static string Item(GameObject go, List<GameObject> active)
        {
            // Checks run in a fixed order: non-empty text first, then a bare image, then each
            // control kind. Any other Selectable is reported as a button.
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (text != null && text.enabled && text.text.Length > 0)
                return "text " + go.name + ": \"" + text.text + "\"";
            Selectable sel = go.GetComponent<Selectable>();
            Image image = go.GetComponent<Image>();
            // An image only becomes its own item when the object holds no Selectable.
            if (image != null && image.enabled && sel == null)
                return "image " + Label(go, active);
            if (sel == null)
                return null;
            string label = Label(go, active);
            string state = sel.interactable ? "" : " [disabled]";
            if (sel is TMP_InputField field)
                return "input " + label + ": \"" + field.text + "\"" + state;
            if (sel is TMP_Dropdown dd)
                return "dropdown " + label + ": " + dd.value + " (" + string.Join(", ", dd.options.Select((o, i) => i + " " + o.text)) + ")" + state;
            if (sel is Slider slider)
                return "slider " + label + ": " + slider.value.ToString(CultureInfo.InvariantCulture) + " [" + slider.minValue.ToString(CultureInfo.InvariantCulture) + ".." + slider.maxValue.ToString(CultureInfo.InvariantCulture) + "]" + state;
            if (sel is Toggle toggle)
                return "toggle " + label + ": " + (toggle.isOn ? "on" : "off") + state;
            // a button shows the texts and images on it
            List<string> inside = new List<string>();
            // Gathers non-empty texts and enabled images from active descendants, so a button
            // built by Kit prints as button Resume: "Resume".
            foreach (Transform child in go.GetComponentsInChildren<Transform>())
            {
                if (child == go.transform || !child.gameObject.activeInHierarchy)
                    continue;
                TMP_Text t = child.GetComponent<TMP_Text>();
                if (t != null && t.enabled && t.text.Length > 0)
                    inside.Add("\"" + t.text + "\"");
                Image i = child.GetComponent<Image>();
                if (i != null && i.enabled)
                    inside.Add("[" + child.name + "]");
            }
            return "button " + label + (inside.Count > 0 ? ": " + string.Join(" ", inside) : "") + state;
        }

        // The name a command takes for go: NAME, or NAME#k when several active objects share the name.
        static string Label(GameObject go, List<GameObject> active)
        {
            // Strips the seven-character "(Clone)" suffix, so the printed name is one that NameIs
            // matches.
            string name = go.name.EndsWith("(Clone)") ? go.name.Substring(0, go.name.Length - 7) : go.name;
            bool control = go.GetComponent<Selectable>() != null;
            // A control is numbered among same-named controls, and any other object among all
            // same-named active objects, both in Walk order. This matches Find<Selectable> as used
            // by click, type, choose and slide, and Find<Transform> as used by move, turn and
            // push.
            List<GameObject> same = active.Where(o => NameIs(o, name) && (!control || o.GetComponent<Selectable>() != null)).ToList();
            // A lone match prints the plain name. With two Retry buttons showing, the second in
            // hierarchy order prints as Retry#2.
            return same.Count > 1 ? name + "#" + (same.IndexOf(go) + 1) : name;
        }
    }
}
