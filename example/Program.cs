/*
 * Runs the game without a screen or a player at the keys: it signs in a Steam user, builds the
 * scene, runs one frame, then reads commands from standard input one line at a time. Each accepted
 * command presses a button, drives an input control, waits, or acts as a remote Steam friend, and
 * one frame follows it. After every line, valid or not, Show prints how the canvas changed, using
 * the dictionary of the last printed state that Main keeps and passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The start: signs in the Steam user, loads the scene and runs frames, one user act a line from standard input.
public static class Program
{
    /// <summary>
    /// Printed after any line that Act rejects, so a bad command leaves the game untouched except
    /// that Show still runs.
    /// </summary>
    private const string Usage = "usage: click <button> | press|hold|release <control path> | set <control path> <x> <y> | wait <seconds> | "
        + "invite <steam id> | friend join|leave|invite|accept <steam id> <name>";

    /// <summary>
    /// Expects exactly two arguments, a numeric Steam id and a display name, and returns 1 without
    /// starting anything when the count or the id is wrong.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length != 2 || !ulong.TryParse(args[0], out ulong steamId))
        {
            Console.WriteLine("usage: dotnet run --project example -- <steam id> <name>");
            return 1;
        }
        // Sign-in comes before Load because SignIn removes every listener from the Steam API
        // events, and it would drop any listeners that the scene's components add.
        SteamHost.SignIn(steamId, args[1]);
        Scene.Load();
        // One frame runs before the first Show, so the first print lists the canvas as it stands
        // after that frame.
        Host.Frame();
        var shown = new Dictionary<string, string>();
        Show(shown);
        // Show sits in the loop's step clause, so it runs after every line, rejected ones
        // included, and the loop ends only at end of input.
        for (string line; (line = Console.ReadLine()) != null; Show(shown))
            if (!Act(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                Console.WriteLine(Usage);
        return 0;
    }

    private static bool Act(string[] words)
    {
        // An empty or all-space line gives null here and falls to default, which rejects it.
        switch (words.FirstOrDefault())
        {
            case "click":
                // The rest of the words is joined back with spaces because button names such as
                // "Start Game" contain one. GameObject.Find returns only active objects, so a
                // button in a hidden menu is not found and the line is rejected.
                Button button = GameObject.Find(string.Join(" ", words.Skip(1)))?.GetComponent<Button>();
                if (button == null) return false;
                button.onClick.Invoke();
                break;
            case "press" when words.Length == 2:
                InputSystem.Press(words[1]);
                break;
            case "hold" when words.Length == 2:
                InputSystem.Hold(words[1]);
                break;
            case "release" when words.Length == 2:
                InputSystem.Release(words[1]);
                break;
            // Each guard also checks the argument count and parses, so a malformed command fails
            // the guard, drops to default and prints the usage text.
            case "set" when words.Length == 4 && float.TryParse(words[2], out float x) && float.TryParse(words[3], out float y):
                InputSystem.Set(words[1], new Vector2(x, y));
                break;
            case "wait" when words.Length == 2 && float.TryParse(words[1], out float seconds) && seconds > 0f:
                // Host.Frame after the switch runs one more frame, so one fixed step is taken off
                // here. For example, "wait 1" runs Host.Run(1 - fixedDeltaTime) and then that
                // frame.
                Host.Run(seconds - Time.fixedDeltaTime);
                break;
            case "invite" when words.Length == 2 && ulong.TryParse(words[1], out ulong id):
                UnityEngine.Object.FindFirstObjectByType<InviteManager>().Invite(UserData.Get(id));
                break;
            // The friend's name is recorded before the sub-verb is checked, so it stays registered
            // even when that sub-verb is rejected.
            case "friend" when words.Length == 4 && ulong.TryParse(words[2], out ulong friendId):
                UserData friend = SteamHost.Friend(friendId, words[3]);
                Action<UserData> act = words[1] switch
                {
                    "join" => SteamHost.JoinLobby,
                    "leave" => SteamHost.LeaveLobby,
                    "invite" => SteamHost.InviteUser,
                    "accept" => SteamHost.AcceptInvite,
                    _ => null,
                };
                if (act == null) return false;
                act(friend);
                break;
            default:
                return false;
        }
        // Only accepted commands reach this frame, so a rejected line advances no time.
        Host.Frame();
        return true;
    }

    // Prints what the screen shows that changed: "+" for what appeared or changed, "-" for what went.
    private static void Show(Dictionary<string, string> shown)
    {
        // Keys carry a kind prefix, so one object can give several entries. For example, a button
        // named "Create" that also holds text would give both "button Create" and "text Create".
        var screen = new Dictionary<string, string>();
        foreach (Transform t in GameObject.Find("Canvas").GetComponentsInChildren<Transform>())
        {
            if (t.name.EndsWith("Menu")) screen["menu " + t.name] = "";
            if (t.TryGetComponent(out Button _)) screen["button " + t.name] = "";
            // Newlines become " | " so each printed entry stays on one line, and empty texts are
            // left out altogether.
            if (t.TryGetComponent(out TextMeshProUGUI text) && text.text != "") screen["text " + t.name] = ": " + text.text.Trim().Replace("\n", " | ");
            if (t.TryGetComponent(out LobbyMemberSlot slot) && slot.Member.HasValue) screen["slot " + t.name] = ": " + slot.Member.Value.user.Name;
        }
        // Entries that went are printed before the new or changed ones. An entry whose value
        // changed prints only a "+" line with its new value.
        foreach (string gone in shown.Keys.Except(screen.Keys)) Console.WriteLine("- " + gone);
        foreach (KeyValuePair<string, string> item in screen)
            if (!shown.TryGetValue(item.Key, out string value) || value != item.Value) Console.WriteLine("+ " + item.Key + item.Value);
        // The last printed state is replaced by this screen's state, so the next call compares
        // against what was just printed.
        shown.Clear();
        foreach (KeyValuePair<string, string> item in screen) shown.Add(item.Key, item.Value);
    }
}
