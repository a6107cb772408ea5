/*
 * Builds each scene of the game in code and registers the builders with Host under their scene
 * names; Register also hands Host two microphone device names with the samples and rate to feed
 * them. The builders create GameObjects and attach components through Add, which reuses a
 * component already on the object and writes its fields by name with Host.Set. BuildBattle makes
 * the terrain, the clip sets, one soldier prefab, the HUD and cameras, and five companies, and
 * only then the input, camera and ending objects that point at them, so every object exists before
 * a component is given a reference to it. Clips and the animator controller are cached in static
 * fields and shared by every scene built in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

// The scenes of the game, built in code as Unity's scene files would hold them (Unity's scenes are not written):
// Battle, BattleResultVictory, BattleResultDefeat and Tools. Clips are blank placeholders.
public static class Scenes
{
    /// <summary>
    /// Read each time BuildBattle runs and written into VR_Support's inVR field, so a change takes
    /// effect with the next Battle scene built.
    /// </summary>
    public static bool vr;
    /// <summary>
    /// Handed to Host.SetMicrophone only inside Register, so this and microphoneFrequency must be
    /// set before Register is called; null is passed on as an empty array.
    /// </summary>
    public static float[] microphoneSamples;
    public static int microphoneFrequency = 16000;

    /// <summary>
    /// The soldier prefab is put on layer 8 and the terrain on layer 9.
    /// </summary>
    const int footSoldierLayer = 8, terrainLayer = 9;
    /// <summary>
    /// Loaded from its file by the first SoldierPrefab call and reused by every later one.
    /// </summary>
    static RuntimeAnimatorController controller;

    public static void Register()
    {
        Host.RegisterScene("Battle", BuildBattle);
        // The two result scenes share one builder and differ only in the text shown.
        Host.RegisterScene("BattleResultVictory", () => BuildResult("Victory"));
        Host.RegisterScene("BattleResultDefeat", () => BuildResult("Defeat"));
        Host.RegisterScene("Tools", BuildTools);
        Host.SetMicrophone(new[] { "Built-in Microphone", "Headset Microphone" }, microphoneSamples ?? new float[0], microphoneFrequency);
    }

    /// <summary>
    /// Keyed by name only, so the first request fixes a clip's length: Clip("tune", 2f) followed by
    /// Clip("tune", 16f) returns the 2-second clip both times.
    /// </summary>
    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    // a blank placeholder clip of the given length (an asset: the same clip in every scene)
    public static AudioClip Clip(string name, float seconds = 1f)
    {
        if (!clips.TryGetValue(name, out var clip))
            clips[name] = clip = AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);
        return clip;
    }

    static AudioClip[] Clips(string name, int count)
    {
        var list = new AudioClip[count];
        // Names are numbered from 1, so Clips("hit", 3) asks for hit_1, hit_2 and hit_3; through
        // the cache every company and scene gets the same clip objects.
        for (int i = 0; i < count; i++) list[i] = Clip(name + "_" + (i + 1));
        return list;
    }

    static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        // Reuses a component of type T already on the object, such as one a prefab brings, and
        // adds one otherwise; the pairs are then written by field name through Host.Set in the
        // order given, so a repeated field ends with its last value.
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        foreach (var (field, value) in fields) Host.Set(c, field, value);
        return c;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        // Passing false keeps the local transform, so the next line places the child relative to
        // its parent rather than in world space.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static AudioSource Source(GameObject parent, string name, AudioClip clip = null, bool loop = false)
    {
        // Each source gets a child object of its own at the parent's origin, so a company's
        // several sources stay separate objects.
        var source = Add<AudioSource>(Child(parent, name, Vector3.zero));
        source.clip = clip;
        source.loop = loop;
        return source;
    }

    // the soldiers' height above the terrain: a gentle rolling field
    public static float TerrainHeight(float x, float z) => 1.5f * (float)(Math.Sin(x / 60.0) * Math.Cos(z / 80.0));

    public static void BuildBattle()
    {
        // The height function is TerrainHeight, a product of a sine and a cosine, so the ground
        // rises and falls by at most 1.5 units.
        var terrain = new GameObject("Terrain") { layer = terrainLayer };
        Host.SetTerrainHeight(Add<Terrain>(terrain), TerrainHeight);
        Add<TerrainCollider>(terrain);

        var loader = new GameObject("AudioClipLoader");
        // Three variants for hits and shots, two for impacts and two for each spoken command,
        // written into the AudioClipLoader fields named here.
        Add<AudioClipLoader>(loader,
            ("hit", Clips("hit", 3)), ("firing_shot", Clips("shot", 3)), ("firing_impact", Clips("impact", 2)),
            ("commands_makeReady", Clips("make_ready", 2)), ("commands_present", Clips("present", 2)), ("commands_fire", Clips("fire", 2)),
            ("commands_forward", Clips("forward", 2)), ("commands_halt", Clips("halt", 2)), ("commands_charge", Clips("charge", 2)),
            ("commands_leftWheel", Clips("left_wheel", 2)), ("commands_rightWheel", Clips("right_wheel", 2)), ("commands_march", Clips("march", 2)),
            ("commands_shoulderArms", Clips("shoulder_arms", 2)), ("commands_fix", Clips("fix", 2)), ("commands_bayonets", Clips("bayonets", 2)),
            ("commands_unfix", Clips("unfix_bayonets", 2)), ("commands_reload", Clips("reload", 2)), ("commands_chargeBayonet", Clips("charge_bayonet", 2)));

        var vrSupport = Add<VR_Support>(new GameObject("VR_Support"), ("inVR", vr));
        // Built once per battle and given to every company as its soldierPrefab.
        var soldierPrefab = SoldierPrefab();

        // the HUD
        var canvas = Host.CreateUI("Canvas");
        Add<Canvas>(canvas);
        var moraleBar = Add<Slider>(Child(canvas, "Morale", Vector3.zero), ("maxValue", 100f));
        var energyBar = Add<Slider>(Child(canvas, "Energy", Vector3.zero), ("maxValue", 100f));
        var countText = Add<Text>(Child(canvas, "SoldierCount", Vector3.zero));

        // the cameras: the rig follows its reference, its first child is the camera; the VR camera is off until VR turns it on
        var rig = new GameObject("CameraRig");
        // As the rig's first child, the camera sits 1.8 units up and 6 behind the rig's origin.
        var camera = Child(rig, "Main Camera", new Vector3(0, 1.8f, -6f));
        Add<Camera>(camera);
        Add<AudioListener>(camera);
        var cameraVR = new GameObject("VR Camera");
        Add<Camera>(cameraVR);
        cameraVR.SetActive(false);
        var vrHands = new GameObject("VR Hands");
        var crosshair = new GameObject("Crosshair");

        // Only the three faction-0 companies are stored here and given to GeneralInput; the two
        // enemy companies exist only as scene objects.
        var companies = new Company[3];
        companies[0] = BuildCompany("Company 1", 0, new Vector3(0, 0, 0), 0, soldierPrefab, RectangleFormation.WidthDepthRatioType.widthOnly, 8f, false);
        companies[1] = BuildCompany("Company 2", 0, new Vector3(-45, 0, -5), 0, soldierPrefab, RectangleFormation.WidthDepthRatioType.depthOnly, 4f, false);
        // Company 3 has 22 soldiers; the other player companies take the default of 24.
        companies[2] = BuildCompany("Company 3", 0, new Vector3(45, 0, -5), 0, soldierPrefab, RectangleFormation.WidthDepthRatioType.widthOnly, 8f, false, 22);
        // A heading of 180 degrees turns Enemy 1 to face along negative z, back toward the player
        // companies near z 0; it has 34 soldiers and its commander at the front right.
        BuildCompany("Enemy 1", 1, new Vector3(0, 0, 80), 180, soldierPrefab, RectangleFormation.WidthDepthRatioType.widthOnly, 12f, true, 34, RectangleFormation.CommanderPos.front_right);
        // Enemy 2 stands further off at (110, 0, 230), turned 200 degrees, and uses the ratio
        // formation type with 2 as its value.
        BuildCompany("Enemy 2", 1, new Vector3(110, 0, 230), 200, soldierPrefab, RectangleFormation.WidthDepthRatioType.ratio, 2f, true);

        var input = new GameObject("GeneralInput");
        // GeneralInput gets both cameras, the VR and non-VR object sets, the HUD pieces and the
        // companies array, whose first entry is also the one the camera rig follows and
        // BattleEnder is given.
        var general = Add<GeneralInput>(input,
            ("vr_support", vrSupport), ("cameraVR", cameraVR), ("cameraNonVR", camera),
            ("gameObjectVR", new[] { vrHands }), ("gameObjectNonVR", new[] { crosshair }), ("companies", companies),
            ("morale", moraleBar), ("energy", energyBar), ("soldierCount", countText), ("canvas", canvas));
        Add<canvasRenderer>(canvas, ("vrsupport", vrSupport), ("vrcamera", cameraVR.transform));
        // CameraFollow needs the first company and GeneralInput needs CameraFollow, so the follow
        // script is made after GeneralInput and assigned to it in the next step.
        var follow = Add<CameraFollow>(rig, ("reference", companies[0].transform));
        Host.Set(general, "cameraFollowScript", follow);
        // Both cameras get an AssignCamera, the inactive VR one included.
        Add<AssignCamera>(camera);
        Add<AssignCamera>(cameraVR);
        // Voice recognition and keyboard forwarding both feed the same GeneralInput.
        Add<voice_recognition>(new GameObject("VoiceRecognition"), ("input", general));
        Add<InputForwarding>(new GameObject("PlayerInput"), ("input", general));
        Add<BattleEnder>(new GameObject("BattleEnder"), ("playerCompany", companies[0]), ("vrsupport", vrSupport));
    }

    /// <summary>
    /// Builds one company object at the given position, turned heading degrees about the vertical
    /// axis, with its audio sources as children; faction, soldier count and commander position go
    /// to Company, and only companies with ai set get CompanyAI.
    /// </summary>
    static Company BuildCompany(string name, int faction, Vector3 position, float heading, GameObject soldierPrefab,
        RectangleFormation.WidthDepthRatioType type, float widthDepth, bool ai, int soldiers = 24,
        RectangleFormation.CommanderPos commander = RectangleFormation.CommanderPos.front_left)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0, heading, 0);
        var song = Source(go, "MarchingSong", Clip("marching_song", 16f));
        var drum = Source(go, "Drum");
        var company = Add<Company>(go,
            ("commanderPosition", commander), ("widthDepthRatioType", type), ("widthDepthRatio", widthDepth),
            ("soldierPrefab", soldierPrefab), ("initialSoldierCount", soldiers), ("baseMorale", 100f), ("faction", faction),
            ("marchingSongAudio", song));
        var charge = Source(go, "ChargeAmbience", Clip("charge_ambience", 20f), true);
        var retreat = Source(go, "RetreatAmbience", Clip("retreat_ambience", 20f), true);
        // Both ambience loops start playing at once at volume 0, so they are silent until
        // something raises their volume, with no further Play call needed.
        charge.volume = retreat.volume = 0f;
        charge.Play();
        retreat.Play();
        Add<CompanyCommands>(go, ("source", Source(go, "Commands")), ("chargeSound", charge), ("retreatSound", retreat));
        // The drum's step sounds are drum_1 and drum_2, played through the company's Drum source.
        var drumSteps = Add<SoundDelegator>(go, ("audioToTrigger", Clips("drum", 2)), ("source", drum));
        // The synchronizer gets the marching song, 32 beats and 4 steps after the end, and two
        // delegators: the AnimationDelegator found on this object at this moment, null if there is
        // none yet, and the drum's SoundDelegator.
        Add<Magical_marching_synchronizer_script>(go, ("marchingSong", song), ("stepsAfterEnd", 4), ("totalBeats", 32),
            ("delegators", new Delegator[] { go.GetComponent<AnimationDelegator>(), drumSteps }));
        if (ai) Add<CompanyAI>(go);
        return company;
    }

    // the soldier prefab: RedCoat with its musket, sounds, collider, constraints and the project's animator controller
    static GameObject SoldierPrefab()
    {
        // The controller file is looked up beside the program's own files; the ?? keeps the first
        // one loaded for every later battle.
        controller = controller ?? Host.LoadAnimatorController(Path.Combine(AppContext.BaseDirectory, "NewAnimatorController.json"));
        // Each call makes a new bullet prefab together with new hit indicator and impact prefabs.
        var bulletPrefab = BulletPrefab();
        var soldier = Host.Prefab("RedCoat");
        soldier.layer = footSoldierLayer;
        // The capsule is 4.5 high and centred 2.25 up, so it spans from the soldier's feet at 0 to
        // a height of 4.5.
        Add<CapsuleCollider>(soldier, ("center", new Vector3(0, 2.25f, 0)), ("radius", 0.6f), ("height", 4.5f));
        var redCoat = Add<RedCoat>(soldier);
        // No Animator is added here, so the object from Host.Prefab must already carry one, or
        // this line throws.
        soldier.GetComponent<Animator>().runtimeAnimatorController = controller;
        var voice = Add<AudioSource>(soldier);
        Add<RedCoatSounds>(soldier, ("source", voice));

        // The musket starts at the same local point as RestHand, the first of the parenter's two
        // parents.
        var musket = Child(soldier, "Musket", new Vector3(0.4f, 2.5f, 0.3f));
        var muzzle = Child(musket, "Shot_Source", new Vector3(0, 1f, 1.2f));
        var shotSource = Add<Shot_Source>(muzzle, ("shot", bulletPrefab));
        var restHand = Child(soldier, "RestHand", new Vector3(0.4f, 2.5f, 0.3f));
        var aimHand = Child(soldier, "AimHand", new Vector3(0.2f, 3.4f, 0.6f));
        var aimTarget = Child(soldier, "AimTarget", new Vector3(0, 3.4f, 20f));
        // These two constraints get no sources and are not activated here; they are only handed to
        // Aim_Musket.
        var musketConstraint = Add<ParentConstraint>(musket);
        var aimConstraint = Add<ParentConstraint>(aimHand);
        var parenter = Add<object_parenter>(soldier, ("obj", musket), ("parent", new[] { restHand.transform, aimHand.transform }));
        Add<Aim_Musket>(soldier, ("aim_target", aimTarget.transform), ("constraints", new[] { musketConstraint }),
            ("weightedConstraints", new[] { aimConstraint }), ("parenter", parenter));

        var ramrod = Child(soldier, "Ramrod", new Vector3(0.4f, 2f, 0.4f));
        var ramrodConstraint = Add<ParentConstraint>(ramrod);
        ramrodConstraint.constraintActive = true;
        var bayonet = Child(soldier, "Bayonet", new Vector3(-0.3f, 1.5f, 0));
        var bayonetConstraint = Add<ParentConstraint>(bayonet);
        // Weights of 1 on the holder and 0 on the muzzle keep the bayonet at its holder until the
        // weights change.
        bayonetConstraint.AddSource(new ConstraintSource { sourceTransform = Child(soldier, "BayonetHolder", new Vector3(-0.3f, 1.5f, 0)).transform, weight = 1 });
        bayonetConstraint.AddSource(new ConstraintSource { sourceTransform = muzzle.transform, weight = 0 });
        bayonetConstraint.constraintActive = true;
        var hat = Child(soldier, "Hat", new Vector3(0, 4.4f, 0));
        var hatConstraint = Add<ParentConstraint>(hat);
        hatConstraint.constraintActive = true;

        // The dummy target and the target point both sit 100 units ahead at height 3.4, five times
        // as far out as the aim target at 20.
        var dummy = Child(soldier, "DummyTarget", new Vector3(0, 3.4f, 100f));
        var dummyTarget = Add<DummyTarget>(dummy);
        var aimPoint = Child(soldier, "TargetPoint", new Vector3(0, 3.4f, 100f));
        var marker1 = Add<SpriteRenderer>(Child(soldier, "Marker", new Vector3(0, 5f, 0)));
        var marker2 = Add<SpriteRenderer>(Child(soldier, "MapMarker", new Vector3(0, 20f, 0)));
        var particles = Add<ParticleSystem>(muzzle);
        // redcoat_constraints gets all four parent constraints, with 120 as the distance in front
        // and 30 behind.
        Add<redcoat_constraints>(soldier, ("distanceInFront", 120f), ("distanceBehind", 30f),
            ("constraints", new Behaviour[] { musketConstraint, aimConstraint, bayonetConstraint, hatConstraint }));

        // These references are written last because they need the children and components built
        // above; Host.Set writes each by field name.
        Host.Set(redCoat, "shot_particle", particles);
        Host.Set(redCoat, "ramrod", ramrod);
        Host.Set(redCoat, "shot_source", shotSource);
        Host.Set(redCoat, "sprite1", marker1);
        Host.Set(redCoat, "sprite2", marker2);
        Host.Set(redCoat, "death_sprite", new Sprite { name = "death" });
        Host.Set(redCoat, "redCoatSounds", soldier.GetComponent<RedCoatSounds>());
        Host.Set(redCoat, "bayonetParentConstraint", bayonetConstraint);
        Host.Set(redCoat, "hatParentConstraint", hatConstraint);
        Host.Set(redCoat, "dummyTarget", dummyTarget);
        Host.Set(redCoat, "targetTransform", aimPoint);
        return soldier;
    }

    static GameObject BulletPrefab()
    {
        var hitIndicator = Host.Prefab("HitIndicator");
        Add<DestroyAfterTime>(hitIndicator, ("secondsUntilDeath", 5f));
        var impact = Host.Prefab("ImpactSound");
        Add<ImpactSoundSeeder>(impact, ("source", Add<AudioSource>(impact)));
        var bullet = Host.Prefab("Musket_Shot");
        Add<Rigidbody>(bullet);
        // The bullet gets a Rigidbody and references to the hit indicator and impact prefabs made
        // above.
        Add<Musket_Shot>(bullet, ("hitIndicator", hitIndicator), ("impactSoundPrefab", impact));
        return bullet;
    }

    /// <summary>
    /// Builds a result screen: one canvas with the result text and the Replay and Exit buttons.
    /// </summary>
    static void BuildResult(string result)
    {
        var canvas = Host.CreateUI("Canvas");
        Add<Canvas>(canvas);
        Add<Text>(Child(canvas, "Result", Vector3.zero)).text = result;
        Add<ButtonReplay>(Child(canvas, "Replay", Vector3.zero));
        Add<ButtonExit>(Child(canvas, "Exit", Vector3.zero));
    }

    /// <summary>
    /// Builds a scene of separate test objects: dictation output, microphone control, an audio
    /// loopback plot, a moving plotted body, an object with DestroyAfterTime, a tune played on a
    /// key and a level bar.
    /// </summary>
    static void BuildTools()
    {
        var canvas = Host.CreateUI("Canvas");
        Add<Canvas>(canvas);
        var recognitions = Add<Text>(Child(canvas, "Recognitions", Vector3.zero));
        var hypotheses = Add<Text>(Child(canvas, "Hypotheses", Vector3.zero));
        Add<dictation_recognizer>(new GameObject("Dictation"), ("m_Recognitions", recognitions), ("m_Hypotheses", hypotheses));

        var mic = new GameObject("MicControl");
        // 480000 samples at 48000 per second make a 10-second mono clip.
        Add<AudioSource>(mic).clip = AudioClip.Create("playback", 480000, 1, 48000, false);
        Add<MicControlC>(mic);

        var marker = Host.Prefab("Marker");
        var plotCanvas = new GameObject("PlotCanvas");
        var loopback = new GameObject("AudioLoopback");
        Add<AudioSource>(loopback);
        // The loopback gets the mic object as its second audio source, the Marker prefab and
        // PlotCanvas.
        Add<Audio_Loopback>(loopback, ("marker", marker), ("canvas", plotCanvas), ("secondAudio", mic));

        var plotted = new GameObject("Plotted");
        // Gravity is off, so unless something else pushes it, the body keeps its starting velocity
        // of (0, 1, 2).
        Add<Rigidbody>(plotted, ("velocity", new Vector3(0, 1f, 2f)), ("useGravity", false));
        Add<PlotCurve>(plotted, ("marker", marker), ("canvas", Child(plotCanvas, "Curve", Vector3.zero)));

        Add<DestroyAfterTime>(new GameObject("Ephemeral"), ("secondsUntilDeath", 3f));
        var player = new GameObject("PlayOnKey");
        Add<AudioSource>(player).clip = Clip("tune", 2f);
        Add<PlayOnKey>(player);
        var bar = Child(canvas, "LevelBar", Vector3.zero);
        Add<Slider>(bar, ("maxValue", 100f));
        Add<UIBarUpdater>(bar);
    }
}
