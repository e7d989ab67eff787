// The engine's part, on the stand-ins in stubs/: builds the Title, Game and Rebinding scenes and the prefabs as the
// editor would hold them, and plays frames from scripted input, printing a line each second for the screen.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SinputSystems;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Everything here is static and shared with the Engine in the stubs, so one scene runs at a time
/// and a later Start replaces it on the next frame.
/// </summary>
public static class Host
{
    /// <summary>The Rebinding screen's button: a click calls QuitRebind.</summary>
    public static System.Action click;

    /// <summary>
    /// Two arguments set Screen.width and height. Each input line is either click or a frame count
    /// followed by controls: 30 keyboard:Horizontal=1 gamepad1:Fire plays 30 frames with both held.
    /// A first word that is neither click nor a number makes int.Parse throw. The loop ends at end
    /// of input or once a scene calls Application.Quit.
    /// </summary>
    static void Main(string[] args){
        if (args.Length == 2){
            Screen.width = int.Parse(args[0]);
            Screen.height = int.Parse(args[1]);
        }
        Start("Title");
        string line;
        while (!Engine.quit && (line = System.Console.ReadLine()) != null){
            string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0){
                continue;
            }
            if (words[0] == "click"){
                click?.Invoke();
            } else {
                Play(int.Parse(words[0]), words.Skip(1).ToArray());
            }
        }
    }

    /// <summary>
    /// LoadScene only records the name, so Build makes the scene inside the next Engine.Frame, and
    /// nothing exists until Play runs a frame. Clearing quit lets a new scene play after an earlier
    /// one quit.
    /// </summary>
    public static void Start(string scene){
        Engine.buildScene = Build;
        Engine.quit = false;
        SceneManager.LoadScene(scene);
    }

    /// <summary>Holds the SLOT:CONTROL[=VALUE] controls for that many frames and releases the rest.</summary>
    public static void Play(int frames, params string[] controls){
        var held = new Dictionary<(InputDeviceSlot, string), float>();
        foreach (string c in controls){
            // keyboard:Horizontal=0.5 splits into slot keyboard, control Horizontal and value 0.5;
            // without a value the control holds 1. An unknown slot name makes Enum.Parse throw.
            string[] p = c.Split(':', '=');
            held[(System.Enum.Parse<InputDeviceSlot>(p[0]), p[1])] = p.Length > 2 ? float.Parse(p[2], CultureInfo.InvariantCulture) : 1;
        }
        for (int i = 0; i < frames && !Engine.quit; i++){
            int second = (int)Time.time;
            // The same dictionary goes in every frame, so Sinput sees a press only on the first
            // frame of this call, and only if the previous call did not hold that control.
            Sinput.Hold(held);
            Engine.Frame();
            // At 1/60 s a frame, a whole second is crossed about every 60 frames, and each
            // crossing prints one line.
            if ((int)Time.time > second){
                Show();
            }
        }
    }

    static void Show(){
        var shown = new List<string>{ "t=" + (int)Time.time };
        // Texts that drifted past the 15-unit radius are off screen.
        foreach (TextMeshPro t in Object.FindObjectsOfType<TextMeshPro>().Where(t => t.transform.position.magnitude < 15)){
            shown.Add($"'{t.text.Replace("\n", " / ")}' at {t.transform.position}");
        }
        foreach (MedicController m in Object.FindObjectsOfType<MedicController>()){
            shown.Add($"ship {m.slot} {m.material?.name} at {m.transform.position} shards {m.shards.Count(s => s.activeSelf)}");
        }
        Camera cam = Object.FindObjectOfType<Camera>();
        SpinGround ground = Object.FindObjectOfType<SpinGround>();
        // The camera and the ground exist only in the Game scene, so the camera check also guards
        // the ground lookup.
        if (cam){
            shown.Add($"view {cam.rect} ground {ground.transform.rotation.eulerAngles.y.ToString("F2", CultureInfo.InvariantCulture)}");
            shown.Add($"bullets {Object.FindObjectsOfType<Bullet>().Length} heals {Object.FindObjectsOfType<HealBullet>().Length}");
        }
        // A line holding only the time is dropped.
        if (shown.Count > 1){
            System.Console.WriteLine(string.Join(" | ", shown));
        }
    }

    public static void Build(string scene){
        // Cleared first, so the button does nothing outside the Rebinding scene.
        click = null;
        if (scene == "Title"){
            new GameObject("title").AddComponent<Title>();
        } else if (scene == "Rebinding"){
            click = new GameObject("rebinding").AddComponent<RebindQuit>().QuitRebind;
        } else if (scene == "Game"){
            var cam = new GameObject("camera");
            cam.AddComponent<Camera>();
            cam.AddComponent<Letterbox>();
            new GameObject("ground").AddComponent<SpinGround>();
            new GameObject("debug").AddComponent<DebugControls>();

            // Inactive, so the prefabs under it stay out of the running scene.
            var prefabs = new GameObject("prefabs");
            prefabs.SetActive(false);

            // Instantiate gives a copy the prefab's own activeSelf and no parent, so a copy runs
            // although its prefab, under the inactive root, does not.
            GameObject heal = Body(prefabs, "heal shot", 0.2f);
            heal.AddComponent<HealBullet>();
            Child(heal, "heal mesh").AddComponent<Renderer>();

            GameObject ship = Body(prefabs, "ship", 0.5f);
            ship.AddComponent<Renderer>();
            MedicController medic = ship.AddComponent<MedicController>();
            // The heal prefab lies outside the ship's tree, so every ship copy points at this one
            // prefab, while the shards array is remapped to each copy's own children.
            medic.healBulletPrefab = heal;
            medic.material = new Material{ name = "white" };
            medic.shards = new GameObject[5];
            for (int i = 0; i < 5; i++){
                medic.shards[i] = Child(ship, "shard" + i);
                medic.shards[i].AddComponent<Renderer>();
            }
            GameObject burst = Child(ship, "burst");
            burst.AddComponent<ParticleSystem>();
            burst.AddComponent<AudioSource>();
            medic.damaged = new AudioClip{ name = "damaged" };
            medic.explode = new AudioClip{ name = "explode" };

            GameObject bullet = Body(prefabs, "bullet", 0.15f);
            bullet.AddComponent<Renderer>();
            bullet.AddComponent<Bullet>();

            MedicSpawner spawner = new GameObject("medic spawner").AddComponent<MedicSpawner>();
            spawner.medicPrefab = ship;
            // The tests expect joining ships to take the first free material of these, in this
            // order.
            spawner.materials = new[]{ "red", "blue", "green", "yellow" }.Select(n => new Material{ name = n }).ToArray();

            var level = new GameObject("bullet spawner");
            level.AddComponent<AudioSource>();
            BulletSpawner bullets = level.AddComponent<BulletSpawner>();
            bullets.bulletPrefab = bullet;
            bullets.levelnamePrefab = Text(prefabs, "level name", "");
            bullets.joinTextPrefab = Text(prefabs, "join text", "fire to join");
            bullets.musicTracks = new[]{ "track1", "track2", "track3" }.Select(n => new AudioClip{ name = n }).ToArray();
        }
    }

    static GameObject Child(GameObject parent, string name){
        var g = new GameObject(name);
        g.transform.parent = parent.transform;
        return g;
    }

    /// <summary>
    /// A sphere of this radius plus a Rigidbody, so the physics step both moves the object and
    /// reports its overlaps.
    /// </summary>
    static GameObject Body(GameObject parent, string name, float radius){
        GameObject g = Child(parent, name);
        g.AddComponent<Rigidbody>();
        g.AddComponent<Collider>().radius = radius;
        return g;
    }

    /// <summary>
    /// A Rigidbody but no Collider: the physics step moves the text by its velocity, yet it never
    /// takes part in a collision.
    /// </summary>
    static GameObject Text(GameObject parent, string name, string text){
        GameObject g = Child(parent, name);
        g.AddComponent<Rigidbody>();
        g.AddComponent<TextMeshPro>().text = text;
        return g;
    }
}
