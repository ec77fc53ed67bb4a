/*
 * Shows timed, colored messages on screen through static calls that write to the TextMeshProUGUI
 * on this object. Inform wraps each message in a color tag and appends it to two parallel queues:
 * one holds the texts and the other their expiry times, and both are kept in the same length and
 * order. Every change rebuilds the whole shown text from the text queue. Each frame, Update drops
 * the front entry once its time has passed. Awake sets the static text reference, so it must run
 * before Inform or Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using TMPro;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

[RequireComponent (typeof(TextMeshProUGUI))]
public class DebugTexter : MonoBehaviour {

    private static DebugTexter _this;
    private RectTransform _rect_transform;
    private static TextMeshProUGUI _text_mesh;
    private static Queue<float> _text_expiration_times = new Queue<float>();
    private static Queue<string> _text_messages = new Queue<string>();

    // in seconds
    private static float default_msg_duration = 7f;

    void Awake() {
        _this = this;
        _text_mesh = GetComponent<TextMeshProUGUI>();
        _text_mesh.text = string.Empty;
        _rect_transform = GetComponent<RectTransform>();
        // The size is set to the screen only here, so later resolution changes are not followed.
        _rect_transform.sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    void Update() {
        _RenderDebugTexts();
    }

    // Frames = number of stack traces to print
    public static void LogStackTrace(string header_msg, int num_frames = 8, string headline_color = "fuchsia", string stacktrace_color = "lime") {
        var st = new StackTrace(true);
        // Frame 0 is this method itself, so the default of 8 shows it plus up to 7 callers.
        int n = Mathf.Min(st.FrameCount, num_frames);
        string trace_msg = "\n";
        for (int i=0; i<n; i++) {
            var f = st.GetFrame(i);
            trace_msg += $"<color={stacktrace_color}>Frame {i}: {f.ToString()}" + "</color>\n";
        }
        Debug.Log($"<color={headline_color}><b>{header_msg} Click here for Stack Trace:</b></color>{trace_msg}");
    }

    static void _RenderDebugTexts() {
        if (_text_expiration_times.Count == 0) {
            return;
        }

        // Peek at the top message expiration
        if (Time.time < _text_expiration_times.Peek()) {
            // Not expired yet, do nothing
            return;
        }

        _text_expiration_times.Dequeue();
        _text_messages.Dequeue();

        _ReconstructText();
    }

    public static void Clear() {
        _text_expiration_times.Clear();
        _text_messages.Clear();
        _text_mesh.text = string.Empty;
    }

    /// <summary>
    /// Rotates both queues once through their full length and re-enqueues the kept pairs, so the
    /// survivors keep their order. Matching uses the color-wrapped string, so the same text in
    /// another color is kept.
    /// </summary>
    private static void _PruneOutAllCopies(string msg_to_prune) {
        int count = _text_messages.Count;
        for (int i=0; i<count; i++) {
            if (_text_messages.Count > 0) {
                string msg = _text_messages.Dequeue();
                float expr = _text_expiration_times.Dequeue();
                if (msg != msg_to_prune) {
                    _text_messages.Enqueue(msg);
                    _text_expiration_times.Enqueue(expr);
                }
            }
        }

    }

    public static void Log(string exp) {
        Debug.Log(exp);
    }

    // msg_duration specified in seconds.
    public static void Inform(
        string msg,
        string hex_color = "ffffff",
        bool ignore_duplicates = false,
        bool ignore_director_mandate = false,
        float msg_duration = -1f,
        int filter_code = 0
    ) {
        // Code 1 throws, and any other nonzero code drops the message silently.
        if (filter_code == 1) {
            throw new Exception("Clean up these stray Inform calls!");
        }

        if (filter_code != 0) {
            // Don't label messages with filter codes higher than zero
            return;
        }

        string useful_msg = $"<color={hex_color}>{msg}</color>";

        // IMPORTANT FOR ORDERING:
        // Don't jump the gun and enqueue the message now, first check & remove existing copies
        if (ignore_duplicates) {
            // Pruning first leaves the new copy, enqueued below, as the only one, at the back with
            // a fresh expiry time.
            _PruneOutAllCopies(useful_msg);
        }

        // -1 stands for the 7-second default, so a message posted at Time.time 10 expires at 17.
        bool use_default_msg_duration = (msg_duration == -1f);
        if (use_default_msg_duration) {
            msg_duration = default_msg_duration;
        }

        _text_messages.Enqueue(useful_msg);
        _text_expiration_times.Enqueue(Time.time + msg_duration);
        _ReconstructText();
    }

    static void _ReconstructText() {
        var sb = new StringBuilder();
        foreach (string x in _text_messages) {
            sb.Append(x);
            sb.Append("\n");
        }
        _text_mesh.text = sb.ToString();
    }
}
