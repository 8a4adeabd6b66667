/*
 * Shows an on-screen debug panel of named values grouped by topic. Any code can call the static
 * Set overloads, which format the value as a string and store it by group and key. LateUpdate then
 * rebuilds the whole panel text every frame from that shared static state. The component also
 * feeds its own System and Network metrics once per second from frame timings and the networking
 * TimeManager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Helping;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using FishySteamworks;
using UnityEngine.Experimental.Rendering;

public class DebugUI : SingletonMonobehaviour<DebugUI>
{
    [SerializeField]
    private TextMeshProUGUI debugUI;
    [SerializeField]
    private int monospaceWidth = 16;

    private TimeManager timeManager;

    /// <summary>
    /// Maps each group name to its keys and formatted values; entries stay until they are
    /// overwritten, and none are removed.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> _linesByGroup = new();

    private static readonly Dictionary<string, StringBuilder> _lineBuildersByGroup = new();
    /// <summary>
    /// Longest key seen in each group, used to pad keys into a column; it only grows.
    /// </summary>
    private static readonly Dictionary<string, int> _maxKeyLengthsByGroup = new();
    private const string _groupIndent = "    ";
    /// <summary>
    /// Per-frame FPS samples, summed by Update, then averaged and reset by BaseMetrics.
    /// </summary>
    private static float cumulativeFPS = 0.0f;
    private static int frameCount = 0;

    void Awake()
    {
        EnsureSingleton();

        Set("System", "ScreenRefreshRate", Screen.currentResolution.refreshRateRatio.value, "0.000");

        // Requires a FishySteamworks transport in the scene, whose network manager supplies the
        // round-trip time and tick rate.
        timeManager = FindFirstObjectByType<FishySteamworks.FishySteamworks>().NetworkManager.TimeManager;

        InvokeRepeating(nameof(BaseMetrics), 1.0f, 1.0f);
    }

    private void Update()
    {
        cumulativeFPS += 1.0f / Time.unscaledDeltaTime;
        frameCount++;
    }

    void LateUpdate()
    {
        var stringBuilder = new StringBuilder();

        // The TextMeshPro mspace tag gives every character the same width, so PadRight lines up
        // the values.
        stringBuilder.Append($"<mspace={monospaceWidth}>");

        stringBuilder.AppendLine("[DEBUG]");
        stringBuilder.AppendLine();

        foreach (var group in _linesByGroup.Keys.OrderBy(group => group))
        {
            stringBuilder.AppendLine($"[{group}]");

            if (_linesByGroup[group].Count > 0)
            {
                var lines = _linesByGroup[group]
                    .OrderBy(line => line.Key);

                foreach (var line in lines)
                {
                    // With the keys FPS and ScreenRefreshRate in a group, FPS is padded to 17
                    // characters so both colons align.
                    var paddedKey = line.Key.PadRight(_maxKeyLengthsByGroup[group]);
                    stringBuilder.AppendLine($"  {paddedKey} : {line.Value}");
                }
            }
            else
            {
                stringBuilder.AppendLine(_groupIndent);
                stringBuilder.Append("(No lines)");
            }

            stringBuilder.AppendLine();
        }

        debugUI.text = stringBuilder.ToString();
    }

    public static void Set(string group, string key, float value, string format = "0.000")
    {
        Set(group, key, value.ToString(format));
    }

    public static void Set(string group, string key, double value, string format = "0.000")
    {
        Set(group, key, value.ToString(format));
    }

    public static void Set(string group, string key, Vector2 value, string format = "0.000")
    {
        Set(group, key, $"({value.x.ToString(format)}, {value.y.ToString(format)})");
    }

    public static void Set(string group, string key, Vector3 value, string format = "0.000")
    {
        Set(group, key, $"({value.x.ToString(format)}, {value.y.ToString(format)}, {value.z.ToString(format)})");
    }

    public static void Set(string group, string key, int value)
    {
        Set(group, key, value.ToString());
    }

    public static void Set(string group, string key, Vector2Int value)
    {
        Set(group, key, $"({value.x}, {value.y})");
    }

    public static void Set(string group, string key, bool value)
    {
        Set(group, key, value.ToString());
    }

    /// <summary>
    /// All overloads end here; the first value for a new group creates its line, builder and
    /// key-length entries, and a repeated key replaces its old value.
    /// </summary>
    public static void Set(string group, string key, string value)
    {
        if (!_linesByGroup.ContainsKey(group))
        {
            _linesByGroup[group] = new Dictionary<string, string>();
            _lineBuildersByGroup[group] = new StringBuilder();
            _maxKeyLengthsByGroup[group] = 0;
        }

        _linesByGroup[group][key] = value;

        if (key.Length > _maxKeyLengthsByGroup[group])
            _maxKeyLengthsByGroup[group] = key.Length;

        Cache(group);
    }

    /// <summary>
    /// Rebuilds the group's sorted, padded lines into its StringBuilder on every Set.
    /// </summary>
    private static void Cache(string group)
    {
        _lineBuildersByGroup[group].Clear();

        var sortedLines = new SortedDictionary<string, string>(_linesByGroup[group]);

        foreach (var line in sortedLines)
        {
            var paddedKey = line.Key.PadRight(_maxKeyLengthsByGroup[group]);
            _lineBuildersByGroup[group].AppendLine($"  {paddedKey} : {line.Value}");
        }
    }

    void BaseMetrics()
    {
        // Mean of the per-frame rates over the last second: 60 frames at 1/60 s each sum to 3600,
        // giving 60.
        var meanFPS = Mathf.FloorToInt(cumulativeFPS / frameCount);
        cumulativeFPS = 0.0f;
        frameCount = 0;

        Set("System", "FPS", meanFPS.ToString());

        Set("Network", "RoundTripTime", timeManager.RoundTripTime, "0 ms");
        // Subtracts one tick's duration in milliseconds and clamps at zero: a 50 ms round trip at
        // 30 ticks per second gives 50 - 33.3, shown as 17 ms.
        Set("Network", "Latency", Mathf.Max(timeManager.RoundTripTime - (1000.0f / timeManager.TickRate), 0.0f), "0 ms");
    }
}
