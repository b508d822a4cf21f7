/*
 * Builds every scene of the game in code and registers the scene builders in build order, so
 * Engine.Start can build scene 0 from the list. Each builder creates objects with Make and Box and
 * fills the scripts' serialized fields by name through Set. Set throws MissingFieldException when
 * no class in a script's type chain declares the named field, so renaming a serialized field stops
 * that scene from building. BuildFactory puts every template under one inactive Prefabs root, then
 * hands those templates to the buffers, ConveyPathing, the constructable list and the build
 * system. Belt prefabs take their behaviour, side bars and ports from the last four letters of
 * their names in BeltNames.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Does what the game's scene and prefab files do in the editor: builds each scene's objects in code,
/// sets the serialized fields their scripts read, and registers the scenes in build order.
/// Art is blank: renderers are plain boxes and materials are empty.
/// </summary>
public static class Game
{
    /// <summary>
    /// World size of one grid cell. Grid.cellSize, the floor's extent (20 cells × 8 = 160 units)
    /// and every prefab offset below are derived from it.
    /// </summary>
    public const float CellSize = 8f;
    public const int GridCells = 20;
    /// <summary>
    /// The floor box goes on this layer, and the build system gets the matching mask 1 &lt;&lt; 8 =
    /// 256.
    /// </summary>
    public const int FloorLayer = 8;
    // From this height the 60 degree camera sees 0.2 world units a pixel, so cell (i, j) sits under pixel (580 + 40 i, 160 + 40 j).
    public const float CameraHeight = 108f / 0.57735026f;

    /// <summary>
    /// Each name ends in four side letters for +z, +x, -z, -x, which BuildBelt and AddPorts read.
    /// The whole name is also the ConveyPathing field its prefab is set into, and it is the suffix
    /// of its PreBuild preview, so an entry that is not such a field makes Set throw.
    /// </summary>
    public static readonly string[] BeltNames =
    {
        "SimpleNONI", "CrossOOII", "DeflectOIOI", "Turn1aNNOI", "Turn1bONNI", "Merge3aOIII", "Merge2aIINO",
        "Merge2bIONI", "Merge2cOINI", "Splitter3aOOOI", "Splitter2aOONI", "Splitter2bOINO", "Splitter2cIONO",
    };

    /// <summary>
    /// Registration order gives the build indices 0 to 3, and Engine.Start builds index 0, the
    /// managers scene, first.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("0-Managers", BuildManagers);
        Engine.RegisterScene("1-PersistentUI", BuildPersistentUI);
        Engine.RegisterScene("2-MainMenu", BuildMainMenu);
        Engine.RegisterScene("3-Factory", BuildFactory);
    }

    static void BuildManagers()
    {
        new GameObject("SceneLoader").AddComponent<SceneLoader>();
        new GameObject("GameManager").AddComponent<GameManager>();
        new GameObject("SaveSystem").AddComponent<SaveSystem>();

        // The rig sits over the grid's middle, (80, 0, 80). Its camera child is about 187 units up
        // and pitched 90 degrees, so it looks straight down at the whole floor.
        GameObject rig = Make("CameraRig", null, new Vector3(GridCells * CellSize / 2, 0, GridCells * CellSize / 2));
        GameObject camera = Make("Camera", rig.transform, new Vector3(0, CameraHeight, 0));
        camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
        camera.AddComponent<Camera>();
        // CameraManager lives on the rig and receives only the child camera's transform.
        Set(rig.AddComponent<CameraManager>(), "cameraTransform", camera.transform);
    }

    static void BuildPersistentUI()
    {
        // The options, info and save/load panels are made before the manager because the file row
        // and the manager's fields point into them.
        GameObject ui = Make("UIManager");
        GameObject options = Make("OptionsPanel", ui.transform);
        GameObject gameInfo = Make("GameInfoPanel", ui.transform);
        GameObject saveLoad = Make("SaveLoadPanel", ui.transform);
        TMP_InputField fileName = Make("FileNameInput", saveLoad.transform).AddComponent<TMP_InputField>();
        GameObject content = Make("Content", saveLoad.transform);
        // FileRow is the scroll view's row template (scrollViewItem), and it shares the one file
        // name input with the manager.
        ItemFileName row = Make("FileRow", content.transform).AddComponent<ItemFileName>();
        Set(row, "fileName", Make("FileName", row.transform).AddComponent<TextMeshProUGUI>());
        Set(row, "lastSave", Make("LastSave", row.transform).AddComponent<TextMeshProUGUI>());
        Set(row, "fileNameOutput", fileName);

        UIManager manager = ui.AddComponent<UIManager>();
        Set(manager, "mainMenuUI", Make("MainMenuPanel", ui.transform));
        Set(manager, "inGameMenuUI", Make("InGameMenuPanel", ui.transform));
        Set(manager, "optionsMenuUI", options);
        Set(manager, "gameInfoUI", gameInfo);
        Set(manager, "saveLoadUI", saveLoad);
        Set(manager, "keyMappingsUI", Make("KeyMappingsPanel", ui.transform));
        foreach (string slider in new[] { "MoveSpeed", "RotationSpeed", "ZoomSpeed", "GameSpeed" })
        {
            // The field names are composed here, for example "optionsMoveSpeedSlider", so each
            // slider name must match a UIManager field.
            Set(manager, $"options{slider}Slider", Make(slider + "Slider", options.transform).AddComponent<Slider>());
        }
        Set(manager, "infoPositionText", Make("PositionText", gameInfo.transform).AddComponent<TextMeshProUGUI>());
        Set(manager, "scrollViewContentObject", content);
        Set(manager, "scrollViewItem", row);
        Set(manager, "fileNameOutput", fileName);
    }

    static void BuildMainMenu()
    {
        // MainMenu and PlayButton share one object, so a click sent there with SendMessage reaches
        // OnPlayBtnClick on both.
        GameObject menu = new GameObject("MainMenu");
        menu.AddComponent<MainMenu>();
        menu.AddComponent<PlayButton>();
        new GameObject("MainMenuSceneController").AddComponent<MainMenuSceneController>();
    }

    static void BuildFactory()
    {
        // Templates under this inactive root are never woken or updated. Each template itself
        // stays activeSelf true, so a clone placed under another parent comes out active.
        GameObject prefabs = Make("Prefabs");
        prefabs.SetActive(false);

        // The floor is 1 unit thick and centred at y = -0.5, so its top face is the grid plane y =
        // 0. GridVisual is the same box but is not on the floor layer.
        Vector3 floorCentre = new Vector3(GridCells * CellSize / 2, -0.5f, GridCells * CellSize / 2);
        Vector3 floorSize = new Vector3(GridCells * CellSize, 1, GridCells * CellSize);
        Box("Floor", null, floorCentre, floorSize).gameObject.layer = FloorLayer;
        GameObject gridVisual = Box("GridVisual", null, floorCentre, floorSize).gameObject;
        Grid grid = Make("Grid").AddComponent<Grid>();
        grid.cellSize = Vector3.one * CellSize;

        DirectionalArrow arrow = BuildArrow(prefabs.transform);
        Set(Make("ArrowsBuffer").AddComponent<ArrowsBuffer>(), "arrowPrefab", arrow);
        Set(Make("ItemsBuffer").AddComponent<ItemsBuffer>(), "itemPrefabs", new[] { BuildItem("Ore", prefabs.transform), BuildItem("Plate", prefabs.transform) });
        // Previews are empty objects whose names end in the side letters, and
        // BufferPreBuildConveys matches those last four characters.
        Set(Make("BufferPreBuildConveys").AddComponent<BufferPreBuildConveys>(), "preBuildPrefabs",
            BeltNames.Select(n => Make("PreBuild" + n, prefabs.transform)).ToArray());

        ConveyPathing pathing = Make("ConveyPathing").AddComponent<ConveyPathing>();
        // One prefab per belt name, each set into the ConveyPathing field of the same name.
        Dictionary<string, MachineBase> belts = BeltNames.ToDictionary(n => n, n => BuildBelt(n, prefabs.transform));
        foreach (KeyValuePair<string, MachineBase> belt in belts) Set(pathing, belt.Key, belt.Value);

        ConstructableDataSO data = ScriptableObject.CreateInstance<ConstructableDataSO>();
        // SimpleNONI goes in first with hot key 0. The extractor (hot key 1) and the destroyer
        // (hot key 2) take 2×2 cells. Skip(1) keeps SimpleNONI from being listed twice.
        data.constructableData.Add(Constructable(belts["SimpleNONI"], 0, 1));
        data.constructableData.Add(Constructable(BuildExtractor(prefabs.transform), 1, 2));
        data.constructableData.Add(Constructable(BuildDestroyer(prefabs.transform), 2, 2));
        foreach (string name in BeltNames.Skip(1)) data.constructableData.Add(Constructable(belts[name], 0, 1));

        GameObject cellIndicator = Make("CellIndicator");
        cellIndicator.AddComponent<Renderer>();
        GameObject selection = Make("SelectionIndicator");
        selection.AddComponent<SelectionCell>();
        GameObject sides = Make("Sides", selection.transform);
        foreach (string side in new[] { "top", "right", "bottom", "left" })
        {
            Box(side, sides.transform, new Vector3(CellSize / 2, 0.1f, CellSize / 2), new Vector3(1, 0.2f, 1));
        }
        // A flat one-cell box whose min corner is at its parent's origin: centre (4, 0.05, 4),
        // size 8 × 0.1 × 8.
        GameObject destruction = Box("SelectionIndicatorDestruction", null, new Vector3(CellSize / 2, 0.05f, CellSize / 2), new Vector3(CellSize, 0.1f, CellSize)).gameObject;

        BuildSystemBase buildSystem = Make("BuildSystem").AddComponent<BuildSystemBase>();
        Set(buildSystem, "cellIndicator", cellIndicator);
        Set(buildSystem, "selectionIndicator", selection);
        Set(buildSystem, "selectionIndicatorDestruction", destruction);
        Set(buildSystem, "conveyPathing", pathing);
        Set(buildSystem, "grid", grid);
        Set(buildSystem, "gridVisual", gridVisual);
        Set(buildSystem, "floorLayerMask", (LayerMask)(1 << FloorLayer));
        Set(buildSystem, "constructableData", data);

        GameObject player = Make("Player");
        player.AddComponent<PlayerInput>();
        player.AddComponent<Rigidbody>();
        Set(player.AddComponent<PlayerMovement>(), "buildSystem", buildSystem);

        Make("LoadAndResaveAll").AddComponent<LoadAndResaveAll>();
    }

    // A saved machine is found again by MachineName, so it is the prefab's uniqueName.
    static ConstructableMachineData Constructable(MachineBase prefab, int hotKey, int cells)
    {
        // The footprint is square and one cell high: cells = 2 gives Size (2, 1, 2).
        return new ConstructableMachineData
        {
            MachineName = prefab.uniqueName,
            hotKey = hotKey,
            ItemPrefab = prefab.gameObject,
            Size = new Vector3Int(cells, 1, cells),
        };
    }

    // A belt piece from its side letters (+z, +x, -z, -x): I an input whose forward points into the cell,
    // O an output pointing out of it, N a side bar.
    static MachineBase BuildBelt(string name, Transform prefabs)
    {
        // For example, "Merge2aIINO" gives sides "IINO", with 2 inputs and 1 output. The merger
        // then gets pathsAvailable 2, while "Splitter3aOOOI" gets a splitter with 3 paths.
        string sides = name.Substring(name.Length - 4);
        int inputs = sides.Count(c => c == 'I'), outputs = sides.Count(c => c == 'O');
        MachineBase belt = name.StartsWith("Cross") ? Machine<ConveyCross>(name, prefabs, 2)
            : name.StartsWith("Deflect") ? Machine<ConveyDeflect>(name, prefabs, 2)
            : name.StartsWith("Merge") ? Machine<ConveyMerger>(name, prefabs, inputs)
            : name.StartsWith("Splitter") ? Machine<ConveySplitter>(name, prefabs, outputs)
            : (MachineBase)Machine<ConveySimple>(name, prefabs, 1);
        Transform visual = belt.transform.Find("Visual");
        // The belt slab covers the whole cell from the min-corner pivot: centre (4, 0.25, 4), size
        // 8 × 0.5 × 8.
        Box("belt", visual, new Vector3(CellSize / 2, 0.25f, CellSize / 2), new Vector3(CellSize, 0.5f, CellSize));
        for (int side = 0; side < 4; side++)
        {
            // A side bar sits half a unit inside its edge. For side 0 that is (4, 0.5, 8) minus
            // 0.25 along +z, giving (4, 0.5, 7.75) with size 8 × 1 × 0.5, so it spans z 7.5 to 8.
            if (sides[side] == 'N') Box("side" + side, visual, EdgeMiddle(side, 0.5f) - Outward(side) * 0.25f, side % 2 == 0 ? new Vector3(CellSize, 1, 0.5f) : new Vector3(0.5f, 1, CellSize));
        }
        AddPorts(belt, sides, 0.25f);
        return belt;
    }

    static MachineBase BuildExtractor(Transform prefabs)
    {
        MachineBase extractor = Machine<MachineResourceExtractor>("Extractor", prefabs, 0);
        // The body spans both cells, 16 × 2 × 16 centred at (8, 1, 8). Both outputs sit on the +z
        // edge (z = 16) over each cell's middle and face +z, out of the machine.
        Box("Body", extractor.transform.Find("Visual"), new Vector3(CellSize, 1, CellSize), new Vector3(2 * CellSize, 2, 2 * CellSize));
        Port("Output0", extractor.transform, new Vector3(CellSize / 2, 1.25f, 2 * CellSize), 0);
        Port("Output1", extractor.transform, new Vector3(CellSize * 1.5f, 1.25f, 2 * CellSize), 0);
        return extractor;
    }

    static MachineBase BuildDestroyer(Transform prefabs)
    {
        MachineBase destroyer = Machine<MachineResourceDestroyer>("Destroyer", prefabs, 0);
        Box("Body", destroyer.transform.Find("Visual"), new Vector3(CellSize, 1, CellSize), new Vector3(2 * CellSize, 2, 2 * CellSize));
        // The piston is a separate box above the body, not under Visual, and is handed to the
        // destroyer as movingPiston.
        Set(destroyer, "movingPiston", Box("Piston", destroyer.transform, new Vector3(CellSize, 5, CellSize), new Vector3(2, 1, 2)).gameObject);
        // These inputs lie on the -z edge with yaw 0, so their forward (+z) points into the
        // machine, as belt inputs do.
        Port("Input0", destroyer.transform, new Vector3(CellSize / 2, 1.25f, 0), 0);
        Port("Input1", destroyer.transform, new Vector3(CellSize * 1.5f, 1.25f, 0), 0);
        return destroyer;
    }

    // A machine root with its pivot at the footprint's min corner, a Visual child and a construction effect.
    static T Machine<T>(string name, Transform prefabs, int paths) where T : MachineBase
    {
        GameObject root = Make(name, prefabs);
        T machine = root.AddComponent<T>();
        machine.uniqueName = name;
        // pathsAvailable is set by name through Set. Set walks the base types, so a field declared
        // in MachineBase is found too.
        Set(machine, "pathsAvailable", paths);
        // Visual is the empty child that the builders fill, found again with
        // transform.Find("Visual").
        Make("Visual", root.transform);
        GameObject effect = Make("ConstructEffect", root.transform);
        Set(effect.AddComponent<ConstructEffect>(), "constructEffectMaterial", new Material { name = "ConstructEffect" });
        return machine;
    }

    static void AddPorts(MachineBase machine, string sides, float height)
    {
        int inputs = 0, outputs = 0;
        for (int side = 0; side < 4; side++)
        {
            // Ports are numbered in side order, so "Merge3aOIII" gets Output0 on +z and Input0,
            // Input1, Input2 on +x, -z, -x. An input on side s faces s × 90 + 180 degrees, back
            // into the cell.
            if (sides[side] == 'I') Port("Input" + inputs++, machine.transform, EdgeMiddle(side, height), side * 90 + 180);
            if (sides[side] == 'O') Port("Output" + outputs++, machine.transform, EdgeMiddle(side, height), side * 90);
        }
    }

    static void Port(string name, Transform machine, Vector3 position, float yaw)
    {
        // The modulo keeps yaw under 360: a side 3 input asks for 450 and gets 90.
        Make(name, machine, position).transform.localRotation = Quaternion.Euler(0, yaw % 360, 0);
    }

    // Middle of a one-cell footprint's edge; sides 0..3 are +z, +x, -z, -x.
    static Vector3 EdgeMiddle(int side, float height) => new Vector3(CellSize / 2, height, CellSize / 2) + Outward(side) * (CellSize / 2);

    /// <summary>
    /// Unit vector out of the given side. Any value other than 0, 1 or 2 gives -x.
    /// </summary>
    static Vector3 Outward(int side) => side == 0 ? Vector3.forward : side == 1 ? Vector3.right : side == 2 ? -Vector3.forward : -Vector3.right;

    static Item BuildItem(string name, Transform prefabs)
    {
        GameObject item = Make(name, prefabs);
        // The item's box is centred on its own origin, unlike the machines, which pivot at a
        // corner.
        Box("Body", item.transform, Vector3.zero, new Vector3(2, 1, 2));
        return item.AddComponent<Item>();
    }

    static DirectionalArrow BuildArrow(Transform prefabs)
    {
        GameObject arrow = Make("DirectionalArrow", prefabs);
        DirectionalArrow script = arrow.AddComponent<DirectionalArrow>();
        // The rod's length is its y, which DirectionalArrow scales; turned to lie along z.
        Renderer rod = Box("Rod", arrow.transform, Vector3.zero, new Vector3(0.3f, 3, 0.3f));
        rod.transform.localRotation = Quaternion.Euler(90, 0, 0);
        Set(script, "rod", rod.gameObject);
        // The sides bar is 1.5 units along x, across the rod, which lies along z.
        Set(script, "sides", Box("Sides", arrow.transform, Vector3.zero, new Vector3(1.5f, 0.3f, 0.3f)).gameObject);
        return script;
    }

    static GameObject Make(string name, Transform parent = null, Vector3? localPosition = null)
    {
        GameObject g = new GameObject(name);
        // worldPositionStays is false, so the position written next is taken relative to the new
        // parent.
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = localPosition ?? Vector3.zero;
        return g;
    }

    static Renderer Box(string name, Transform parent, Vector3 localPosition, Vector3 size)
    {
        GameObject g = Make(name, parent, localPosition);
        // The box's size is carried by the object's scale, so anything parented under a box would
        // be scaled with it.
        g.transform.localScale = size;
        return g.AddComponent<Renderer>();
    }

    // Sets a serialized field, as the editor's inspector does.
    static void Set(object target, string field, object value)
    {
        // Walks from the runtime type up through its base types with DeclaredOnly, because
        // GetField on a derived type does not return private fields declared in a base class.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            // The value is stored as given. SetValue throws ArgumentException when its type does
            // not fit the field.
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }
}

/// <summary>
/// The Play button's second listener: besides MainMenu.OnPlayBtnClick, pressing Play closes the menu state.
/// </summary>
public class PlayButton : MonoBehaviour
{
    public void OnPlayBtnClick() => UIManager.Instance.OnReturnFromUI();
}
