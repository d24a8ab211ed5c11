using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so every test stays in this one class.
public class HSControllerTests
{
    private static GameObject Widget<T>() where T : MonoBehaviour, new()
    {
        GameObject widget = new GameObject();
        widget.AddComponent<T>();
        return widget;
    }

    private static HSController Scene(string url)
    {
        GameObject menu = new GameObject();
        menu.AddComponent<MainController>().multiPlayerMenu = new GameObject();
        HSController controller = menu.AddComponent<HSController>();
        controller.inputText = Widget<UIInput>();
        controller.LabelState = Widget<UILabel>();
        controller.koffs = new[] { Widget<UISlider>(), Widget<UILabel>(), Widget<UISlider>(), Widget<UILabel>() };
        Values.car2 = Widget<MultiPlayerPosControl>();
        Run();
        return controller;
    }

    private static void Run()
    {
        while (MonoBehaviour.Frame())
        {
        }
    }

    private static string Text(GameObject label)
    {
        return label.GetComponent<UILabel>().text;
    }

    [Fact]
    public void TuningSlidersSetTheCarAndTheirLabels()
    {
        HSController controller = Scene(string.Empty);
        controller.koffs[0].GetComponent<UISlider>().value = 0.5f;
        controller.koffs[2].GetComponent<UISlider>().value = 0.25f;
        controller.tempKoff();
        controller.tempKoff2();
        Assert.Equal(10f, Values.car2.GetComponent<MultiPlayerPosControl>().koff);
        Assert.Equal("10", Text(controller.koffs[1]));
        Assert.Equal(5f, Values.car2.GetComponent<MultiPlayerPosControl>().koff2);
        Assert.Equal("5", Text(controller.koffs[3]));
    }

    [Fact]
    public void InteriorOfCarsUpToFortyComesFromTheDefaults()
    {
        HSController controller = Scene(string.Empty);
        controller.CheckInterier2(4, Values.car2);
        controller.CheckInterier2(12, Values.car2);
        Run();
        Assert.Equal(-7f, PlayerPrefs.GetFloat("TachoOffset4"));
        Assert.Equal(-63f, PlayerPrefs.GetFloat("SpeedoOffset4"));
        Assert.Equal(195f, PlayerPrefs.GetFloat("TachoOffset12"));
        Assert.Equal(115f, PlayerPrefs.GetFloat("SpeedoOffset12"));
        Assert.Equal(3f, PlayerPrefs.GetFloat("wheelData12"));
        Assert.True(Values.car2.GetComponent<MultiPlayerPosControl>().isReadyInterior);
    }

    [Fact]
    public void NicknameIsFilteredAndAnEmptyOneIsRefused()
    {
        HSController controller = Scene(string.Empty);
        controller.inputText.GetComponent<UIInput>().value = "  Ann_%é-1! ";
        controller.filterName();
        Assert.Equal("Ann-1!", controller.inputText.GetComponent<UIInput>().value);
        controller.inputText.GetComponent<UIInput>().value = string.Empty;
        controller.CheckName();
        Assert.Equal("Type something...", Text(controller.LabelState));
    }

    [Fact]
    public void StartTakesThePlayerIdFromPlayerPrefs()
    {
        PlayerPrefs.SetInt("PlayerID", 4321);
        Scene(string.Empty);
        Assert.Equal(4321, Values.PlayerID);
    }

    [Fact]
    public void Md5SumGivesLowercaseHex()
    {
        Assert.Equal("5d41402abc4b2a76b9719d911017c592", Values.Md5Sum("hello"));
    }
}
