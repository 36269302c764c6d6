// Stand-in of the mouse and keyboard on the UI: typed lines (click, hover, leave, type, press,
// release, screen, wait, quit) run one a frame at its start; DescribeScreen stands in for the renderer.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TypedInput
    {
        static readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        static float waitUntil;
        static bool readingConsole;

        public static void Enqueue(string line) => queue.Enqueue(line ?? "");

        /// <summary>Reads Console.In lines into the queue on a background thread; at the end of
        /// the input it queues "quit".</summary>
        public static void StartReadingConsole()
        {
            if (readingConsole) return;
            readingConsole = true;
            var thread = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) Enqueue(line);
                Enqueue("quit");
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Runs the next queued command (blank and # lines are skipped), unless a wait is
        /// still running.</summary>
        internal static void ProcessFrameStart()
        {
            if (Time.realtimeSinceStartup < waitUntil) return;
            while (queue.TryDequeue(out string line))
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Run(line); }
                catch (Exception e) { Debug.LogException(e); }
                return;
            }
        }

        /// <summary>Waits for the next typed line and takes it, as a modal dialog reads its answer.</summary>
        public static string TakeLine()
        {
            string line;
            while (!queue.TryDequeue(out line)) Thread.Sleep(10);
            return line;
        }

        internal static void Clear()
        {
            while (queue.TryDequeue(out _)) { }
            waitUntil = 0;
        }

        static void Run(string line)
        {
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "click": Click(Unquote(rest)); break;
                case "hover": Hover(Unquote(rest), true); break;
                case "leave": Hover(Unquote(rest), false); break;
                case "type": Type(rest); break;
                case "press":
                case "release": Mouse(command == "press", rest); break;
                case "screen": EngineLoop.Print(DescribeScreen()); break;
                case "quit": Application.Quit(); break;
                case "wait":
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    {
                        EngineLoop.Print("[Input] wait needs seconds: " + line);
                        break;
                    }
                    waitUntil = Time.realtimeSinceStartup + seconds;
                    EngineLoop.Print("[Input] Waiting " + seconds.ToString(CultureInfo.InvariantCulture) + " s");
                    break;
                default: EngineLoop.Print("[Input] Unknown command: " + line); break;
            }
        }

        /// <summary>Presses and releases on the object: as Unity's event system does, the down and
        /// the click go to the nearest object, from it upwards, that handles them.</summary>
        static void Click(string name)
        {
            GameObject go = Find(name);
            if (go == null) return;
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go };
            // Down events go only to the nearest handlers, and no pointer-up is ever sent. In
            // Unity, releasing the pointer sends OnPointerUp before the click.
            foreach (var handler in Handlers<IPointerDownHandler>(go)) handler.OnPointerDown(data);
            var clickHandlers = Handlers<IPointerClickHandler>(go);
            var selectable = clickHandlers.OfType<Selectable>().FirstOrDefault();
            // A selectable that is not interactable stops the click here, before any click handler
            // runs. In Unity the click still reaches the handlers, and each one checks for itself.
            if (selectable != null && !selectable.IsInteractable())
            {
                EngineLoop.Print("[Input] " + name + " is not interactable");
                return;
            }
            EngineLoop.Print("[Input] Clicked " + name);
            foreach (var handler in clickHandlers) handler.OnPointerClick(data);
        }

        static void Hover(string name, bool enter)
        {
            GameObject go = Find(name);
            if (go == null) return;
            EngineLoop.Print("[Input] " + (enter ? "Hovered " : "Left ") + name);
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go };
            // Only the object itself gets the enter or exit. Unity also sends it to each ancestor,
            // up to the one shared with the previous target.
            if (enter) foreach (var handler in Enabled<IPointerEnterHandler>(go)) handler.OnPointerEnter(data);
            else foreach (var handler in Enabled<IPointerExitHandler>(go)) handler.OnPointerExit(data);
        }

        static T[] Enabled<T>(GameObject go) => go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.enabled).ToArray();

        static T[] Handlers<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T[] found = Enabled<T>(t.gameObject);
                if (found.Length > 0) return found;
            }
            return new T[0];
        }

        static void Type(string rest)
        {
            string name, text;
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                name = end < 0 ? rest.Substring(1) : rest.Substring(1, end - 1);
                text = end < 0 ? "" : rest.Substring(end + 1);
            }
            else
            {
                int space = rest.IndexOf(' ');
                name = space < 0 ? rest : rest.Substring(0, space);
                text = space < 0 ? "" : rest.Substring(space + 1);
            }
            if (text.StartsWith(" ")) text = text.Substring(1);
            GameObject go = Find(name);
            if (go == null) return;
            var field = go.GetComponent<InputField>();
            if (field == null) { EngineLoop.Print("[Input] " + name + " has no input field"); return; }
            if (!field.IsInteractable()) { EngineLoop.Print("[Input] " + name + " is not interactable"); return; }
            EngineLoop.Print("[Input] Typed \"" + text + "\" into " + name);
            // The text is set directly and onEndEdit is raised at once, with no focus or key
            // events. In Unity's InputField, onEndEdit comes when the field loses focus.
            field.text = text;
            field.onEndEdit.Invoke(field.text);
        }

        static void Mouse(bool press, string rest)
        {
            string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2
                || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                EngineLoop.Print("[Input] " + (press ? "press" : "release") + " needs X Y: " + rest);
                return;
            }
            EngineLoop.Print("[Input] " + (press ? "Pressed" : "Released") + " at " + parts[0] + " " + parts[1]);
            Input.SimulateMouse(press, x, y);
        }

        static string Unquote(string s) => s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;

        /// <summary>The first object active in the scene with that name; "A/B" names B under A.
        /// Objects under a canvas group that blocks no raycasts cannot be reached by the pointer, so
        /// one that can be reached is preferred, and none is used otherwise.</summary>
        static GameObject Find(string name)
        {
            int nth = 1, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            else nth = 1;
            var found = EngineLoop.SceneObjects().Where(go => go.activeInHierarchy && Matches(go, name)).ToList();
            if (found.Count == 0)
            {
                EngineLoop.Print("[Input] No active object named " + name);
                return null;
            }
            GameObject reachable = found.Where(BlocksRaycasts).Skip(nth - 1).FirstOrDefault();
            if (reachable == null) EngineLoop.Print("[Input] " + name + " cannot be reached: a canvas group above it blocks no raycasts");
            return reachable;
        }

        static bool Matches(GameObject go, string path)
        {
            string[] parts = path.Split('/');
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.gameObject.name != parts[i]) return false;
                t = t.parent;
            }
            return true;
        }

        static bool BlocksRaycasts(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return false;
                }
            }
            return true;
        }

        /// <summary>What the screen shows: the visible objects depth first, indented two spaces a
        /// level, each with its texts, buttons, toggles, images and input fields. Objects under a
        /// canvas group with alpha 0 are invisible and left out.</summary>
        public static string DescribeScreen()
        {
            var sb = new StringBuilder();
            foreach (GameObject root in EngineLoop.roots.ToList()) Describe(root, 0, sb);
            return sb.ToString().TrimEnd('\n');
        }

        static void Describe(GameObject go, int depth, StringBuilder sb)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0) return;
            // A panel shown by its animator's "Show" bool is hidden while that bool is off.
            var animator = go.GetComponent<Animator>();
            if (animator != null && animator.shown.HasValue && !animator.shown.Value) return;
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (Component c in go.GetComponents<Component>())
            {
                string part = DescribeComponent(c);
                if (part != null) sb.Append(' ').Append(part);
            }
            sb.Append('\n');
            foreach (Transform child in go.transform.children.ToList()) Describe(child.gameObject, depth + 1, sb);
        }

        static string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);

        static string DescribeComponent(Component c)
        {
            if (c is Behaviour b && !b.enabled) return null;
            string faded = c is Graphic g && g.color.a < 1 ? " (alpha " + F(g.color.a) + ")" : "";
            switch (c)
            {
                case Text text: return "\"" + text.text.Replace("\r", "").Replace("\n", "\\n") + "\"" + faded;
                case Image image:
                    return "[image " + (image.sprite == null ? "none" : image.sprite.name)
                        + (image.fillAmount < 1 ? " fill " + F(image.fillAmount) : "") + "]" + faded;
                case RawImage raw: return "[raw image " + (raw.texture == null ? "none" : raw.texture.name) + "]" + faded;
                case Button button: return button.IsInteractable() ? "[button]" : "[button, not interactable]";
                case Toggle toggle: return "[toggle " + (toggle.isOn ? "on" : "off") + (toggle.IsInteractable() ? "" : ", not interactable") + "]";
                case InputField field: return "[input \"" + field.text.Replace("\n", "\\n") + "\"" + (field.IsInteractable() ? "" : ", not interactable") + "]";
                case CanvasGroup canvasGroup: return canvasGroup.alpha < 1 ? "(alpha " + F(canvasGroup.alpha) + ")" : null;
                default: return null;
            }
        }
    }
}
