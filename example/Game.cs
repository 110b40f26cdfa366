// The game's part and no more: it builds the world that the mod looks up, loads the mod through
// the stand-in loader, and turns a player's commands, one a line from standard input, into what
// the game would do: the hand, the physics triggers, the mouse, frames, saving and the settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using MSCLoader;
using UnityEngine;

/// <summary>
/// Holds the world and the state that commands share between input lines; Do is the entry point for
/// each line, and Start rebuilds everything on reload.
/// </summary>
public class Game
{
    /// <summary>
    /// Printed by the default case, which catches unknown commands and known ones given the wrong
    /// words.
    /// </summary>
    const string Usage = "usage: hold|touch|look rear|front|middle, drop, leave, click, both, at X Y Z, cowl on|off, wait N, save, reset, reload, show";

    /// <summary>
    /// Each stand's name, and the paths on the bike of its anchor and its swing collider.
    /// </summary>
    static readonly Dictionary<string, string[]> Stands = new Dictionary<string, string[]>
    {
        ["rear"] = new[] { "maintenance stand Rear(itemx)", "LOD/Suspension/ForkRear/Pivot/fork/pivot/maintenance_stand_rear", "LOD/Suspension/ForkRear/Pivot/fork/pivot/stand_coll_R(Clone)" },
        ["front"] = new[] { "maintenance stand Front(itemx)", "MESH/frame/pivot/maintenance_stand_front", "MESH/frame/pivot/stand_coll_F(Clone)" },
        ["middle"] = new[] { "maintenance stand Middle(itemx)", "MESH/frame/pivot2/maintenance_stand_front3", "MESH/frame/pivot2/stand_coll_F3(Clone)" },
    };

    /// <summary>
    /// Kept so that a reload rebuilds the same world as the first start.
    /// </summary>
    readonly bool withBike;
    public GameObject Player, Camera, Bike;
    public Hand Hand;
    /// <summary>
    /// Set by touch and read by leave, so OnTriggerExit goes to the same item with the same
    /// collider even if the hand has dropped it since.
    /// </summary>
    GameObject toucher;
    Collider touched;

    public Game(bool withBike, string modsFolder)
    {
        this.withBike = withBike;
        // LoadAssets and SaveLoad resolve their paths under this folder, so it must be set before
        // Start loads the mod.
        ModLoader.ModsFolder = modsFolder;
        Start();
    }

    public static void Main(string[] args)
    {
        // The bike is present unless the flag is given, and the loop ends when standard input ends
        // and ReadLine returns null.
        var game = new Game(!args.Contains("--without-nsr50"), Directory.GetCurrentDirectory());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            game.Do(line);
        }
    }

    /// <summary>
    /// Starts the game as a new process would, with the mod's static fields cleared: a new world,
    /// then the mods loaded.
    /// </summary>
    void Start()
    {
        // Resets every static field in the mod's assembly to its default: value types get a zeroed
        // instance and references get null, so a reload starts as a new process would.
        foreach (FieldInfo f in typeof(maintenance_stand.maintenance_stand).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        }
        // Reset also clears the layer names, so Parts and Wheel must be added after it; Unload
        // drops the loaded mods and their settings buttons.
        Engine.Reset();
        ModLoader.Unload();
        Engine.Layers["Parts"] = 19;
        Engine.Layers["Wheel"] = 20;
        // The globals are cleared before being added again, so a reload leaves no duplicates; the
        // bools start false and the strings empty.
        List<NamedVariable> globals = PlayMakerGlobals.Instance.Variables.All;
        globals.Clear();
        globals.AddRange(new[] { "GUIuse", "GUIassemble", "GUIdisassemble" }.Select(n => new FsmBool { Name = n }));
        globals.AddRange(new[] { "GUIinteraction", "PickedPart" }.Select(n => new FsmString { Name = n }));

        Player = new GameObject("PLAYER");
        Player.transform.localPosition = new Vector3(-23.35f, 0.4f, 5.45f);
        // Path creates the whole chain of children under the player and returns the deepest one,
        // and the MainCamera tag lets Camera.main find it.
        Camera = Path(Player, "Pivot/AnimPivot/Camera/FPSCamera");
        Camera.AddComponent<Camera>();
        Camera.tag = "MainCamera";
        Hand = Path(Camera, "1Hand_Assemble/ItemPivot").AddComponent<Hand>();

        ModLoader.InstalledMods.Clear();
        if (withBike)
        {
            // Listing this ID makes IsModPresent true only in a world that has the bike.
            ModLoader.InstalledMods.Add("g_NSR50_SA");
            Bike = new GameObject("NSR50(Clone)");
            Bike.transform.localPosition = new Vector3(-23.4f, 0f, 5.6f);
            Bike.transform.localEulerAngles = new Vector3(0f, 0f, 10f);
            // These calls only create empty objects at those paths; the stands' swing colliders
            // are not made here.
            Path(Bike, "LOD/Suspension/ForkRear/Pivot/fork");
            Path(Bike, "MESH/frame/lower_cowl(Clone)");
        }
        var mod = new maintenance_stand.maintenance_stand();
        // LoadMod runs ModSettings and then OnLoad, and hooks each loaded mod's Update into every
        // later frame.
        ModLoader.LoadMod(mod);
        Console.WriteLine($"Loaded mods: {mod.Name} {mod.Version} by {mod.Author}");
    }

    /// <summary>
    /// Walks the path one name at a time, reusing a child of that name or creating one. For
    /// example, "MESH/frame/lower_cowl(Clone)" on a fresh bike makes three objects. The local
    /// position is zeroed because SetParent keeps the world position.
    /// </summary>
    static GameObject Path(GameObject root, string path)
    {
        Transform t = root.transform;
        foreach (string name in path.Split('/'))
        {
            Transform child = t.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(t);
                child.localPosition = Vector3.zero;
            }
            t = child;
        }
        return t.gameObject;
    }

    /// <summary>
    /// Runs one command; every one but show and wait lets one frame pass after it.
    /// </summary>
    public void Do(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A stand is chosen only when there are exactly two words and the second is a key of
        // Stands.
        string[] stand = w.Length == 2 && Stands.ContainsKey(w[1]) ? Stands[w[1]] : null;
        GameObject item = stand == null ? null : GameObject.Find(stand[0]);
        // Every word after the first is parsed, and a word that does not parse becomes NaN, so "at
        // 1 2 x" gives [1, 2, NaN] and is rejected.
        float[] at = w.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        // Defaults to one frame; the wait case overwrites it through TryParse, so "wait 0" runs no
        // frame.
        int frames = 1;
        // GameObject.Find searches only active objects, so a stand under an inactive parent also
        // counts as not there.
        if (stand != null && item == null)
        {
            Console.WriteLine(stand[0] + " is not there");
            return;
        }
        if ((w.FirstOrDefault() == "touch" || w.FirstOrDefault() == "cowl") && Bike == null)
        {
            Console.WriteLine("There is no bike");
            return;
        }
        switch (w.FirstOrDefault())
        {
            case "hold" when stand != null:
                Hand.Hold(item);
                break;
            case "drop" when w.Length == 1:
                Hand.Drop();
                break;
            case "touch" when stand != null:
                // The held item is kept as the toucher, and the Collider of the stand's anchor
                // path on the bike, or null, goes with both trigger messages.
                if (Hand.held == null)
                {
                    Console.WriteLine("The hand holds nothing");
                    return;
                }
                toucher = Hand.held;
                touched = Bike.transform.Find(stand[1]).GetComponent<Collider>();
                toucher.SendMessage("OnTriggerEnter", touched);
                break;
            // Needs an earlier touch, and clearing toucher makes a second leave print the usage.
            case "leave" when w.Length == 1 && toucher != null:
                toucher.SendMessage("OnTriggerExit", touched);
                toucher = null;
                break;
            case "click" when w.Length == 1:
                // Press queues the button, and the frame run below is the one in which
                // GetMouseButtonDown sees it.
                Engine.Press(0);
                break;
            case "both" when w.Length == 1:
                Engine.Press(0);
                Engine.Press(1);
                break;
            case "at" when at.Length == 3 && !at.Any(float.IsNaN):
                Player.transform.localPosition = new Vector3(at[0], at[1], at[2]);
                break;
            case "look" when stand != null:
                // Turns the camera toward the item: d is normalised, pitch is asin(-d.y) and yaw
                // is atan2(d.x, d.z), in degrees. For d = (1, 0, 0) this gives pitch 0 and yaw 90.
                // A zero-length d would divide by zero, so it is skipped.
                Vector3 d = item.transform.position - Camera.transform.position;
                float length = Vector3.Distance(d, Vector3.zero);
                if (length > 0f)
                {
                    d = d * (1f / length);
                    Camera.transform.localEulerAngles = new Vector3((float)(Math.Asin(-d.y) * 180 / Math.PI), (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0f);
                }
                break;
            case "cowl" when w.Length == 2 && (w[1] == "on" || w[1] == "off"):
                // An inactive cowl drops out of GameObject.Find and out of frames, but
                // Transform.Find still reaches it.
                Bike.transform.Find("MESH/frame/lower_cowl(Clone)").gameObject.SetActive(w[1] == "on");
                break;
            case "wait" when w.Length == 2 && int.TryParse(w[1], out frames):
                break;
            case "save" when w.Length == 1:
                ModLoader.Save();
                break;
            case "reset" when w.Length == 1:
                // Clicks the settings button named Reset if a mod added one; a frame passes either
                // way.
                Settings.Buttons.FirstOrDefault(b => b.Name == "Reset")?.DoAction();
                break;
            case "reload" when w.Length == 1:
                Start();
                break;
            case "show" when w.Length == 1:
                // Show and an empty line return before the frame loop, so nothing advances.
                Show();
                return;
            case null:
                return;
            default:
                Console.WriteLine(Usage);
                return;
        }
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame();
        }
    }

    void Show()
    {
        foreach (KeyValuePair<string, string[]> s in Stands)
        {
            GameObject g = GameObject.Find(s.Value[0]);
            Transform t = g?.transform;
            // Reports each stand's fitted flag from gPart, if it has one, along with its parent,
            // local pose, tag and kinematic state.
            Console.WriteLine(g == null ? s.Key + ": not there" : $"{s.Key}: fitted {g.GetComponent<maintenance_stand.gPart>()?.Fitted}, parent {t.parent?.gameObject.name ?? "none"}, "
                + $"position {t.localPosition}, angles {t.localEulerAngles}, tag {g.tag}, kinematic {g.GetComponent<Rigidbody>().isKinematic}");
        }
        if (Bike == null)
        {
            Console.WriteLine("There is no bike");
        }
        else
        {
            // Index 2 of each entry is the swing collider's path on the bike.
            foreach (string path in Stands.Values.Select(v => v[2]))
            {
                Transform coll = Bike.transform.Find(path);
                Console.WriteLine(coll == null ? path + ": not there" : $"{coll.gameObject.name}: active {coll.gameObject.activeSelf}, angles {coll.localEulerAngles}");
            }
            Console.WriteLine($"bike: position {Bike.transform.localPosition}, angles {Bike.transform.localEulerAngles}");
        }
        Console.WriteLine("front stand's collider mesh: " + (GameObject.Find(Stands["front"][0])?.GetComponent<MeshCollider>().sharedMesh?.name ?? "none"));
        FsmVariables v = PlayMakerGlobals.Instance.Variables;
        Console.WriteLine($"GUIassemble {v.FindFsmBool("GUIassemble").Value}, GUIdisassemble {v.FindFsmBool("GUIdisassemble").Value}, PickedPart \"{v.FindFsmString("PickedPart").Value}\"");
    }
}

/// <summary>
/// The game's hand: it holds one item under ItemPivot at its local zero, on the Wheel layer, and
/// gives the item back the layer it had once the item leaves the hand.
/// </summary>
public class Hand : MonoBehaviour
{
    public GameObject held;
    /// <summary>
    /// The item's layer from before Hold, restored once it leaves the hand.
    /// </summary>
    int layer;

    public void Hold(GameObject item)
    {
        // Dropping first gives any earlier item its layer back before this one replaces it.
        Drop();
        held = item;
        layer = item.layer;
        // SetParent keeps the world position, so the local pose is zeroed afterwards to seat the
        // item at ItemPivot.
        item.transform.SetParent(transform);
        item.transform.localPosition = Vector3.zero;
        item.transform.localEulerAngles = Vector3.zero;
        item.layer = LayerMask.NameToLayer("Wheel");
    }

    public void Drop()
    {
        // Only unparents an item still under the hand; one that was moved elsewhere is left where
        // it is.
        if (held != null && held.transform.parent == transform)
        {
            held.transform.SetParent(null);
        }
        Update();
    }

    /// <summary>
    /// Engine.Frame also calls this each frame, so once anything takes the item out of the hand,
    /// its layer comes back and held is cleared.
    /// </summary>
    void Update()
    {
        if (held != null && held.transform.parent != transform)
        {
            held.layer = layer;
            held = null;
        }
    }
}
