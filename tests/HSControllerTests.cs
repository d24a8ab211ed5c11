using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so every test stays in this one class.
public class HSControllerTests
{
    private static readonly string server = StartServer();

    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string StartServer()
    {
        int port = FreePort();
        ScoreServer.Start(port);
        return "http://127.0.0.1:" + port + "/";
    }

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
        menu.GetComponent<MainController>().multiPlayerMenu.SetActive(false);
        HSController controller = menu.AddComponent<HSController>();
        controller.addScoreURL = url + "addscore?";
        controller.highscoreURL = url + "highscore";
        controller.getNameURL = url + "getname";
        controller.setNameURL = url + "setname";
        controller.PlayerDataControlURL = url + "playerdata";
        controller.CheckCarIdURL = url + "checkcar";
        controller.leaderboards = new[] { Widget<UILabel>(), Widget<UILabel>(), Widget<UILabel>(), Widget<UILabel>() };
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

    [Fact]
    public void PostedScoresFillTheLeaderboardsBestFirst()
    {
        HSController controller = Scene(server);
        controller.StartCoroutine(controller.PostScores("Ann", 5.5f, 12f, 30f, 200f, 1, 0, 1));
        controller.StartCoroutine(controller.PostScores("Bob", 4.25f, 13f, 31f, 190f, 0, 1, 1));
        controller.StartCoroutine(controller.PostScores("Cy", 0f, 0f, 0f, 0f, 0, 1, 1));
        Run();
        controller = Scene(server);
        Assert.Equal("Bob\nAnn\n", Text(controller.leaderboards[0]));
        Assert.Equal("4.25s\n5.50s", Text(controller.leaderboards[1]));
        Assert.Equal("Ann\nBob\n", Text(controller.leaderboards[2]));
        Assert.Equal("12.00s\n13.00s", Text(controller.leaderboards[3]));
    }

    [Fact]
    public void AFreeNicknameIsTakenAndABusyOneIsRefused()
    {
        HSController controller = Scene(server);
        controller.inputText.GetComponent<UIInput>().value = "Dan";
        controller.CheckName();
        Run();
        Assert.Equal("Dan", Values.PlayerName);
        Assert.True(controller.GetComponent<MainController>().multiPlayerMenu.activeSelf);
        Assert.Equal(1, Values.PlayerID); // the only nickname these tests register on the server
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerID", 0));
        controller.inputText.GetComponent<UIInput>().value = "DAN";
        controller.CheckName();
        Run();
        Assert.Equal("it is busy! Enter another nickname.", Text(controller.LabelState));
    }

    [Fact]
    public void WithTheServerDownTheNicknameIsTakenAfterSixSeconds()
    {
        HSController controller = Scene("http://127.0.0.1:" + FreePort() + "/");
        controller.inputText.GetComponent<UIInput>().value = "Eve";
        controller.CheckName();
        MonoBehaviour.Frame();
        Assert.NotEqual("Eve", Values.PlayerName);
        Run();
        Assert.Equal("Eve", Values.PlayerName);
        Assert.InRange(Values.PlayerID, 1000000, 1999999);
    }

    [Fact]
    public void InteriorOfCarsAboveFortyComesFromTheServer()
    {
        HSController controller = Scene(server);
        controller.CheckInterier2(41, Values.car2);
        Run();
        Assert.Equal(200f, PlayerPrefs.GetFloat("TachoOffset41"));
        Assert.Equal(2f, PlayerPrefs.GetFloat("wheelData41"));
        Assert.True(Values.car2.GetComponent<MultiPlayerPosControl>().isReadyInterior);
        controller.CheckInterier2(99, Values.car2);
        Run();
        Assert.False(Values.car2.GetComponent<MultiPlayerPosControl>().isReadyInterior);
    }

    [Fact]
    public void TheServerHoldsThePlayersRoom()
    {
        HSController controller = Scene(server);
        Values.PlayerID = 77;
        controller.SetPlayerCurrentRoom("Room 5");
        Run();
        Assert.Equal("Room 5", ScoreServer.rooms["77"]);
    }

    [Fact]
    public void MoneySentToAFriendIsReceivedOnce()
    {
        HSController controller = Scene(server);
        int money = Values.Money;
        controller.SendMoneyToFriend(79, 300);
        Run();
        Assert.Equal(money - 300, Values.Money);
        Values.PlayerID = 79;
        controller.CheckMoneyToRecieve();
        Run();
        Assert.Equal(money, Values.Money);
        controller.CheckMoneyToRecieve();
        Run();
        Assert.Equal(money, Values.Money);
    }
}
