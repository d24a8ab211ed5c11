// The start: does the engine's and the scene's part for HSController, then takes the player's actions from standard input:
// `type TEXT`, `slide N VALUE` or `METHOD ARG...` (a public method of HSController), a line each.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Stands in for the engine and the scene: Scene builds the objects HSController reads, Run plays
/// frames until nothing is pending, and Main turns input lines into calls and prints the state
/// after each.
/// </summary>
public static class Example
{
    /// <summary>
    /// Returns the object, not the component, since the controller's widget fields hold objects.
    /// </summary>
    private static GameObject Widget<T>() where T : MonoBehaviour, new()
    {
        GameObject widget = new GameObject();
        widget.AddComponent<T>();
        return widget;
    }

    public static HSController Scene(string url)
    {
        GameObject menu = new GameObject();
        menu.AddComponent<MainController>().multiPlayerMenu = new GameObject();
        menu.GetComponent<MainController>().multiPlayerMenu.SetActive(false);
        HSController controller = menu.AddComponent<HSController>();
        controller.addScoreURL = url + "addscore?";
        controller.highscoreURL = url + "highscore";
        controller.getNameURL = url + "getname";
        controller.setNameURL = url + "setname";
        controller.PlayerDataControlURL = url + "playerdata";
        controller.CheckCarIdURL = url + "checkcar";
        controller.inputText = Widget<UIInput>();
        controller.LabelState = Widget<UILabel>();
        controller.leaderboards = new[] { Widget<UILabel>(), Widget<UILabel>(), Widget<UILabel>(), Widget<UILabel>() };
        // Slots 0 and 2 are sliders and 1 and 3 their labels, an order that `slide` and Show rely
        // on.
        controller.koffs = new[] { Widget<UISlider>(), Widget<UILabel>(), Widget<UISlider>(), Widget<UILabel>() };
        Values.car2 = Widget<MultiPlayerPosControl>();
        Run();
        return controller;
    }

    public static void Run()
    {
        // Frame returns false only when no Start, coroutine or Invoke is left, so this blocks
        // until every request has answered or failed.
        while (MonoBehaviour.Frame())
        {
        }
    }

    public static string Text(GameObject label)
    {
        return label.GetComponent<UILabel>().text;
    }

    public static void Main(string[] args)
    {
        HSController controller = Scene(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
        Show(controller);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Split keeps empty words, so the join below gives back the text after `type `
            // exactly, double spaces included.
            string[] words = line.Split(' ');
            if (words[0] == "type")
            {
                controller.inputText.GetComponent<UIInput>().value = string.Join(" ", words.Skip(1));
            }
            else if (words[0] == "slide")
            {
                // N must be 0 or 2, because slots 1 and 3 hold labels, whose
                // GetComponent<UISlider> is null.
                controller.koffs[int.Parse(words[1])].GetComponent<UISlider>().value = float.Parse(words[2]);
            }
            else
            {
                MethodInfo method = typeof(HSController).GetMethod(words[0]);
                // A GameObject parameter takes car2 and reads no word, while any other parameter
                // reads the word at its own position, so too few words throw.
                object[] arguments = method.GetParameters().Select((parameter, i) => parameter.ParameterType == typeof(GameObject)
                    ? Values.car2 : Convert.ChangeType(words[i + 1], parameter.ParameterType)).ToArray();
                if (method.Invoke(controller, arguments) is IEnumerator routine)
                {
                    controller.StartCoroutine(routine);
                }
            }
            Run();
            Show(controller);
        }
    }

    private static void Show(HSController controller)
    {
        Console.WriteLine("LabelState: " + Text(controller.LabelState));
        Console.WriteLine("leaderboards: " + string.Join(" | ", controller.leaderboards.Select(label => Text(label).Replace("\n", ", "))));
        Console.WriteLine("koffs: " + Text(controller.koffs[1]) + " / " + Text(controller.koffs[3]));
        Console.WriteLine("PlayerName: " + Values.PlayerName + ", PlayerID: " + Values.PlayerID + ", Money: " + Values.Money);
        Console.WriteLine("multiPlayerMenu active: " + controller.GetComponent<MainController>().multiPlayerMenu.activeSelf
            + ", isReadyInterior: " + Values.car2.GetComponent<MultiPlayerPosControl>().isReadyInterior);
    }
}
