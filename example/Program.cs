// Does the host's part: the game loads its level, Unity Mod Manager reads Info.json, calls the
// entry method and toggles the mod on; then a short fixed run of keys and throttle.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Rewired;
using UnityEngine;
using UnityModManagerNet;

Game.LoadLevel(0);
Joystick joystick = new Joystick(0, "Example Radio", Guid.NewGuid(), 6);
ReInput.Connect(joystick);

string folder = AppContext.BaseDirectory;
UnityModManager.ModInfo info = JsonSerializer.Deserialize<UnityModManager.ModInfo>(File.ReadAllText(Path.Combine(folder, "Info.json")), new JsonSerializerOptions { IncludeFields = true });
Assembly mod = Assembly.LoadFrom(Path.Combine(folder, info.AssemblyName));
int split = info.EntryMethod.LastIndexOf('.');
MethodInfo entry = mod.GetType(info.EntryMethod.Substring(0, split)).GetMethod(info.EntryMethod.Substring(split + 1));
UnityModManager.ModEntry modEntry = new UnityModManager.ModEntry(info);
entry.Invoke(null, new object[] { modEntry });
modEntry.OnToggle(modEntry, true);
Engine.Frame();
Console.WriteLine("Mod on: " + info.Id);

Transform camera = UnityEngine.Object.FindObjectOfType<CameraController>()._actualCam;
Press(KeyCode.Space);
Rigidbody drone = UnityEngine.Object.FindObjectOfType<Rigidbody>();
Console.WriteLine("Space: drone spawned at " + drone.transform.position + ", camera at " + camera.position);

// Axis 0 is throttle: full stick for two seconds.
joystick.SetAxis(0, 1f);
Engine.Frame(100);
Console.WriteLine("Throttle 2 s: drone height " + drone.transform.position.y.ToString("F2") + " m, camera at " + camera.position);
joystick.SetAxis(0, -1f);

Press(KeyCode.F1);
Console.WriteLine("F1: overlay shown, cursor visible " + Cursor.visible);

Press(KeyCode.Space);
Console.WriteLine("Space: drone removed " + (drone == null) + ", camera back at " + camera.position);

modEntry.OnToggle(modEntry, false);
Engine.Frame();
Console.WriteLine("Mod off: controller removed " + (UnityEngine.Object.FindObjectOfType<QuadMod.QuadModController>() == null));

// A key held for one frame.
static void Press(KeyCode key)
{
    Input.Press(key);
    Engine.Frame();
    Input.Release(key);
}
