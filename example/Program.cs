/*
 * Reads a player's commands from standard input and drives the scenes frame by frame. Main points
 * the data path at VN_DATA when it is set, registers the scenes, loads the main menu, runs one
 * simulated second and prints the screen. It then repeats that for each input line: Command acts
 * on the scene, Host.Run advances by the seconds Command returns, and Print shows the result.
 * Print walks the active hierarchy and rebuilds the shared controls list, so the numbers that
 * click and set use always refer to the screen printed just before. Call and Find reach any
 * object's component and method by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Plays Unity's part: loads the main menu, runs the frames and feeds a player's input read from
/// standard input, one command a line:
///   click N | set N VALUE | key K | call OBJECT COMPONENT METHOD [ARGS] | wait SECONDS | quit
/// After each line it runs one simulated second (or the wait) and prints the screen.
/// Saves go to VN_DATA when it is set.
/// </summary>
public static class Program
{
    /// <summary>
    /// Rebuilt by every Print in walk order: entry i holds the control printed as [i+1]. Numbers
    /// from an older print go stale once the next print refills the list.
    /// </summary>
    static readonly List<GameObject> controls = new List<GameObject>();

    public static void Main()
    {
        // The path is set before Register and LoadScene, so every scene built afterwards sees it.
        // If VN_DATA is unset or empty, Host keeps its own path.
        string dataPath = Environment.GetEnvironmentVariable("VN_DATA");
        if (!string.IsNullOrEmpty(dataPath)) Host.persistentDataPath = dataPath;
        Scenes.Register();
        Host.LoadScene(Scenes.MainMenu);
        // Gives the freshly loaded scene one simulated second of frames before the first screen is
        // printed.
        Host.Run(1f);
        Print();
        string line;
        // The loop ends when input runs out, when a "quit" line arrives, or when a script sets
        // Host.quitRequested. That flag is checked before each read.
        while (!Host.quitRequested && (line = Console.ReadLine()) != null)
        {
            // Runs of spaces are dropped, so "click   3" yields ["click", "3"]. A blank line
            // yields no words and is skipped without running any time.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            float seconds = 1f;
            // If the command throws, seconds stays 1, so a bad line still advances one second and
            // prints the screen after the "! message". Typical failures are an unknown word, a
            // missing word, a bad number or a control number out of range.
            try { seconds = Command(words); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Host.Run(seconds);
            Print();
        }
        // Printed only when a script asked to quit. It is not printed when input ran out or "quit"
        // was typed.
        if (Host.quitRequested) Console.WriteLine("Application.Quit");
    }

    /// <summary>
    /// Returns the seconds Main should simulate next: 1 for every action, or the parsed number for
    /// wait. A missing argument word throws IndexOutOfRangeException, which Main reports.
    /// </summary>
    static float Command(string[] words)
    {
        switch (words[0])
        {
            case "click":
                // A click that Host reports as unhandled still costs the usual second.
                if (!Host.Click(Control(words[1]))) Console.WriteLine("! nothing to click");
                return 1f;
            case "set":
                GameObject target = Control(words[1]);
                // The rest of the line is rejoined with single spaces, so "set 4 My first save"
                // sets "My first save". Runs of spaces inside the value collapse to one.
                string value = string.Join(" ", words.Skip(2));
                // The first matching kind wins: input field, then slider, then dropdown. The
                // slider value parses with the invariant culture, so "0.5" works in any locale.
                // The dropdown value is an option index.
                if (target.GetComponent<InputField>() != null) target.GetComponent<InputField>().text = value;
                else if (target.GetComponent<Slider>() != null) target.GetComponent<Slider>().value = float.Parse(value, CultureInfo.InvariantCulture);
                else if (target.GetComponent<Dropdown>() != null) target.GetComponent<Dropdown>().value = int.Parse(value);
                else Console.WriteLine("! not an input, slider or dropdown");
                return 1f;
            case "key":
                Host.PressKey(words[1]);
                return 1f;
            case "call":
                // "call OBJECT COMPONENT METHOD" followed by any number of argument words, which
                // pick the overload by count.
                Call(words[1], words[2], words[3], words.Skip(4).ToArray());
                return 1f;
            case "wait":
                // Parsed with the invariant culture, so "2.5" means two and a half seconds.
                return float.Parse(words[1], CultureInfo.InvariantCulture);
        }
        // Reached only for unrecognised first words, because Main breaks on "quit" before calling
        // here.
        throw new ArgumentException("unknown command: " + words[0]);
    }

    /// <summary>
    /// Numbers are 1-based as printed: "click 1" takes controls[0]. A 0 or a number past the list
    /// throws ArgumentOutOfRangeException, and a non-number throws FormatException.
    /// </summary>
    static GameObject Control(string number) { return controls[int.Parse(number) - 1]; }

    /// <summary>A public method, as a button's OnClick or the inspector calls it.</summary>
    public static object Call(string objectName, string componentName, string methodName, params string[] args)
    {
        // Find returns null when no object has that name, which turns into this exception.
        GameObject go = Find(objectName) ?? throw new ArgumentException("no object " + objectName);
        // Matches the runtime type's simple name without namespace, taking the first such
        // component on the object.
        Component component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == componentName) ?? throw new ArgumentException("no component " + componentName);
        // Takes the first public method from GetMethods with this name and exactly args.Length
        // parameters. Overloads with the same count are not told apart.
        MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length) ?? throw new ArgumentException("no method " + methodName);
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
            values[i] = parameters[i].ParameterType == typeof(GameObject) ? Find(args[i]) : Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
        // Returns the method's result, or null for a void method.
        return method.Invoke(component, values);
    }

    /// <summary>The first object of that name, an active one first.</summary>
    public static GameObject Find(string name)
    {
        GameObject[] named = Host.Objects.Where(o => o.name == name).ToArray();
        // Prefers a copy that is active in the hierarchy, then any inactive one, then null. When
        // an open window and a closed one share a name, the open one is chosen.
        return named.FirstOrDefault(o => o.activeInHierarchy) ?? named.FirstOrDefault();
    }

    static void Print()
    {
        // Cleared first so numbering restarts at [1] and follows this walk.
        controls.Clear();
        // Shows the time with one decimal, e.g. "=== story  t=3.0s ===".
        Console.WriteLine("=== " + SceneManager.GetActiveScene().name + "  t=" + Host.time.ToString("F1", CultureInfo.InvariantCulture) + "s ===");
        // Only root objects start a walk, and Walk recurses into children, so each object is
        // visited once.
        foreach (GameObject root in Host.Objects.Where(o => o.transform.parent == null)) Walk(root, 0);
        // Listed after the tree: each playing source, with its volume to two decimals.
        foreach (AudioSource source in Host.Objects.SelectMany(o => o.GetComponents<AudioSource>()).Where(s => s.isPlaying))
            Console.WriteLine("  ♪ " + source.clip.name + " (volume " + source.volume.ToString("F2", CultureInfo.InvariantCulture) + ")");
    }

    static void Walk(GameObject go, int depth)
    {
        // An inactive object hides its whole subtree: its children are neither printed nor
        // numbered, even if they are active themselves.
        if (!go.activeSelf) return;
        string line = Describe(go);
        // Indents two spaces per level. An object with nothing to show prints no line, but its
        // children still print at their own depth.
        if (line != null) Console.WriteLine(new string(' ', depth * 2) + line);
        foreach (Transform child in go.transform) Walk(child.gameObject, depth + 1);
    }

    /// <summary>
    /// Besides building the line, this assigns control numbers as a side effect. It must therefore
    /// run once per object per print, in walk order.
    /// </summary>
    static string Describe(GameObject go)
    {
        List<string> parts = new List<string>();
        Text text = go.GetComponent<Text>();
        if (text != null && text.text != "") parts.Add("\"" + text.text + "\"");
        Image image = go.GetComponent<Image>();
        // Shows the sprite name, or the texture size such as "64x64" when the sprite has no name.
        if (image != null && image.enabled && image.sprite != null) parts.Add("<" + (image.sprite.name != "" ? image.sprite.name : image.sprite.texture.width + "x" + image.sprite.texture.height) + ">");
        else if (image != null && image.color.a > 0 && go.GetComponent<Button>() == null) parts.Add("<blank, alpha " + image.color.a.ToString("F2", CultureInfo.InvariantCulture) + ">");
        VideoPlayer video = go.GetComponent<VideoPlayer>();
        if (video != null && video.isPlaying && go.GetComponent<RawImage>().enabled) parts.Add("<video " + video.clip.name + ">");
        InputField input = go.GetComponent<InputField>();
        if (input != null) parts.Add("input \"" + input.text + "\"");
        Slider slider = go.GetComponent<Slider>();
        if (slider != null) parts.Add("slider " + slider.value.ToString(CultureInfo.InvariantCulture) + " in " + slider.minValue.ToString(CultureInfo.InvariantCulture) + ".." + slider.maxValue.ToString(CultureInfo.InvariantCulture));
        Dropdown dropdown = go.GetComponent<Dropdown>();
        // Prints the index and, when options exist, its text, e.g. dropdown 0 "Skip all".
        if (dropdown != null) parts.Add("dropdown " + dropdown.value + (dropdown.options.Count > 0 ? " \"" + dropdown.options[dropdown.value].text + "\"" : ""));

        string mark = "";
        if (IsControl(go))
        {
            controls.Add(go);
            // The number is the list count after adding, so the first control found prints as [1].
            mark = "[" + controls.Count + "] ";
        }
        // Null tells Walk to print nothing for this object.
        if (parts.Count == 0 && mark == "") return null;
        return mark + go.name + (parts.Count > 0 ? ": " + string.Join(" ", parts) : "");
    }

    /// <summary>
    /// A control is one of three things: an enabled, interactable button; any input field, slider
    /// or dropdown whatever its state; or an enabled 2D collider on an object whose scripts declare
    /// an instance OnMouseDown, public or not.
    /// </summary>
    static bool IsControl(GameObject go)
    {
        Button button = go.GetComponent<Button>();
        if (button != null && button.enabled && button.interactable) return true;
        if (go.GetComponent<InputField>() != null || go.GetComponent<Slider>() != null || go.GetComponent<Dropdown>() != null) return true;
        Collider2D collider = go.GetComponent<Collider2D>();
        return collider != null && collider.enabled && go.GetComponents<MonoBehaviour>().Any(b => b.GetType().GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
    }
}
