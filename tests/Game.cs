/*
 * Test helpers that bring the game up either to the main menu or into a running match and feed it
 * input. Start releases the move stick and shift key, signs Bob in as user 1, loads the scene and
 * runs one frame. Match then creates a lobby, waits a second, clicks Start Game and returns the
 * spawned player. Click and Press each run one frame after the input, and Turn runs two.
 */
using System.Reflection;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Drives the game as the start does: signs in, loads the scene, clicks and runs frames.
public static class Game
{
    public const string Fire = "<Mouse>/leftButton", Move = "<Gamepad>/leftStick", Look = "<Mouse>/delta", Interact = "<Keyboard>/e";

    public static void Start()
    {
        InputSystem.Release(Move);
        InputSystem.Release("<Keyboard>/leftShift");
        SteamHost.SignIn(1, "Bob");
        Scene.Load();
        Host.Frame();
    }

    public static PlayerController Match()
    {
        Start();
        Click("Create");
        Host.Run(1f);
        Click("Start Game");
        Host.Run(0.1f);
        return Find<PlayerController>();
    }

    public static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

    public static void Click(string button)
    {
        GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        Host.Frame();
    }

    public static void Press(string path)
    {
        InputSystem.Press(path);
        Host.Frame();
    }

    public static void Turn(float degrees)
    {
        InputSystem.Set(Look, new Vector2(degrees * 10f, 0f));
        Host.Frame();
        Host.Frame();
    }

    public static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// The walk goes from the runtime type up through its base types because GetField, even with
    /// NonPublic, does not return private fields declared on a base class. A name that no type has
    /// ends in a NullReferenceException once BaseType runs out.
    /// </summary>
    public static T Field<T>(object target, string name)
    {
        for (System.Type type = target.GetType(); ; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null) return (T)field.GetValue(target);
        }
    }
}
