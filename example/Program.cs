/*
 * Main builds the farm and runs one frame. It then feeds console lines to Run until input ends or
 * a quit command sets Engine.quitRequested. Run maps the first word to an input action, a timed
 * wait, a reflected method call or a description, and steps one Engine.Frame after most actions so
 * the scripts see them. An exception from one line is printed, and the loop carries on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start: builds the farm scene and plays it on typed commands, one per line (see README).
/// </summary>
public static class Program {
    public static void Main() {
        FarmScene.Build();
        Engine.Frame();
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null) {
            Run(line);
        }
        Engine.Quit();
    }

    public static void Run(string line) {
        // Empty entries are dropped, so a blank line gives no words and lands in case null.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try {
            switch (words.FirstOrDefault()) {
                case null:
                    break;
                // press spans two frames, key down in one and released in the next; hold and
                // release split these into separate commands.
                case "press":
                    Input.Press(Key(words[1]));
                    Engine.Frame();
                    Input.Release(Key(words[1]));
                    Engine.Frame();
                    break;
                case "hold":
                    Input.Press(Key(words[1]));
                    Engine.Frame();
                    break;
                case "release":
                    Input.Release(Key(words[1]));
                    Engine.Frame();
                    break;
                case "mouse":
                    Input.MoveMouse(Number(words[1]), Number(words[2]));
                    Engine.Frame();
                    break;
                case "click":
                    Input.Click();
                    Engine.Frame();
                    break;
                case "wait":
                    Engine.Run(Number(words[1]));
                    break;
                case "do":
                    // The command form is do OBJECT METHOD ARGS..., and words from the fourth on
                    // become the method's arguments.
                    Do(Engine.Find(words[1]), words[2], words.Skip(3).ToArray());
                    Engine.Frame();
                    break;
                case "show":
                    Engine.Out.WriteLine(Engine.Describe(Engine.Find(words[1])));
                    break;
                case "quit":
                    Engine.quitRequested = true;
                    break;
                default:
                    Engine.Out.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) {
            // A missing word (IndexOutOfRangeException), an unknown key, a malformed number or an
            // object with no such method ends up here as one printed line.
            Engine.Out.WriteLine($"cannot run \"{line}\": {e.Message}");
        }
    }

    /// <summary>
    /// Parsing ignores case, so "space" gives KeyCode.Space.
    /// </summary>
    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);
    /// <summary>
    /// Invariant culture, so the decimal separator is always a dot, as in "0.5".
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>What a UI button or slider does: calls a public method of a component of the object.</summary>
    static void Do(GameObject target, string methodName, string[] args) {
        foreach (var component in target.GetComponents<Component>()) {
            var method = component.GetType().GetMethod(methodName);
            if (method == null) continue;
            // Each argument is converted to its parameter type with invariant culture, and
            // parameters past the given arguments take their DefaultValue.
            var values = method.GetParameters().Select((p, i) => i < args.Length
                ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
            try {
                method.Invoke(component, values);
            }
            catch (TargetInvocationException e) {
                // An exception thrown inside the called method arrives wrapped and is reported
                // with its inner exception instead of reaching Run.
                Engine.Report(component, e.InnerException);
            }
            // Only the first component that has a public method of that name is called.
            return;
        }
        throw new ArgumentException("no method " + methodName + " on " + target.name);
    }
}
