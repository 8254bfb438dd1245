// Stand-in for the Unity engine's player loop: the host (stubs/Player) loads scenes through it,
// runs frames, feeds input and reads the lines that stand for what a player would see or hear.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool building;
        private static int pendingScene = -1;

        // Builds the objects of scene i, as the scene file would hold them.
        public static Action<int> SceneBuilder;
        public static Action<string> Log = Console.WriteLine;
        public static int Scene { get; private set; } = -1;
        public static bool Quitting { get; set; }

        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed && o.activeInHierarchy); } }

        internal static void RequestScene(int i) { pendingScene = i; }

        public static void LoadScene(int i)
        {
            foreach (GameObject o in objects.ToList())
                Remove(o);
            objects.Clear();
            destroyQueue.Clear();
            Scene = i;
            Log("[scene] " + i);
            building = true;
            try
            {
                SceneBuilder(i);
            }
            finally
            {
                building = false;
            }
            foreach (GameObject o in objects.ToList())
                if (o.transform.parent == null && o.activeInHierarchy)
                    Activate(o);
        }

        internal static void Activate(GameObject o)
        {
            foreach (Component c in o.components.ToList())
                if (o.activeInHierarchy && !o.destroyed)
                    c.Activate();
            foreach (Transform child in o.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    Activate(child.gameObject);
        }

        // One frame: Start for new behaviours, Update, the engine's own parts, then destroys and a scene load.
        public static void Frame(float step)
        {
            // deltaTime comes from the fixed step passed in, not from measured time as in Unity.
            Time.deltaTime = step * Time.timeScale;
            foreach (MonoBehaviour b in Running().Where(b => !b.started).ToList())
            {
                b.started = true;
                b.Message("Start");
            }
            // Only Start and Update are sent; LateUpdate and FixedUpdate are not, unlike Unity's
            // player loop.
            foreach (MonoBehaviour b in Running().Where(b => b.started).ToList())
                if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                    b.Message("Update");
            foreach (Component c in Objects.SelectMany(o => o.components).ToList())
                c.Tick(step);
            Input.EndFrame();
            foreach (Object o in destroyQueue.ToList())
                Remove(o);
            destroyQueue.Clear();
            if (pendingScene >= 0)
            {
                int i = pendingScene;
                pendingScene = -1;
                LoadScene(i);
            }
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            return Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled);
        }

        /// <summary>
        /// Removal sends no OnDestroy or OnDisable message, unlike Unity.
        /// </summary>
        private static void Remove(Object o)
        {
            GameObject g = o as GameObject;
            if (g is null)
            {
                (o as Component)?.gameObject.components.Remove((Component)o);
                o.destroyed = true;
                return;
            }
            foreach (Transform child in g.transform.children.ToList())
                Remove(child.gameObject);
            g.transform.SetParent(null);
            foreach (Component c in g.components)
                c.destroyed = true;
            g.destroyed = true;
            objects.Remove(g);
        }

        // An exception in a script's callback is printed and the game goes on, as Unity's console does.
        internal static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Log("[exception] " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
            }
        }

        public static void Tap(Vector3 screenPoint) { Input.Press(screenPoint); }
        public static void Key(KeyCode key) { Input.keysDown.Add(key); }
    }
}
