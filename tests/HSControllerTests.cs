using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so all tests stay in this one class.
public class HSControllerTests
{
    private static readonly string server = StartServer();

    private static int FreePort()
    {
        // Port 0 makes the OS pick a free port, and stopping the listener releases it for the next
        // bind.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string StartServer()
    {
        // Removes any prefs file left in the working directory, and File.Delete does nothing when
        // the file is absent.
        File.Delete("PlayerPrefs.txt");
        int port = FreePort();
        ScoreServer.Start(port);
        return "http://127.0.0.1:" + port + "/";
    }

    [Fact]
    public void TuningSlidersSetTheCarAndTheirLabels()
    {
        HSController controller = Example.Scene(string.Empty);
        controller.koffs[0].GetComponent<UISlider>().value = 0.5f;
        controller.koffs[2].GetComponent<UISlider>().value = 0.25f;
        controller.tempKoff();
        controller.tempKoff2();
        Assert.Equal(10f, Values.car2.GetComponent<MultiPlayerPosControl>().koff);
        Assert.Equal("10", Example.Text(controller.koffs[1]));
        Assert.Equal(5f, Values.car2.GetComponent<MultiPlayerPosControl>().koff2);
        Assert.Equal("5", Example.Text(controller.koffs[3]));
    }

    [Fact]
    public void InteriorOfCarsUpToFortyComesFromTheDefaults()
    {
        HSController controller = Example.Scene(string.Empty);
        // An empty base URL makes any request here fail, so these values cannot come from a
        // server.
        controller.CheckInterier2(4, Values.car2);
        controller.CheckInterier2(12, Values.car2);
        Example.Run();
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
        HSController controller = Example.Scene(string.Empty);
        // This is expected to lose the outer spaces, the underscore, the percent sign and the
        // accented letter, so "  Ann_%é-1! " becomes "Ann-1!".
        controller.inputText.GetComponent<UIInput>().value = "  Ann_%é-1! ";
        controller.filterName();
        Assert.Equal("Ann-1!", controller.inputText.GetComponent<UIInput>().value);
        controller.inputText.GetComponent<UIInput>().value = string.Empty;
        controller.CheckName();
        Assert.Equal("Type something...", Example.Text(controller.LabelState));
    }

    [Fact]
    public void StartTakesThePlayerIdFromPlayerPrefs()
    {
        // Stored before Scene, since the controller's Start runs in the frames Scene plays.
        PlayerPrefs.SetInt("PlayerID", 4321);
        Example.Scene(string.Empty);
        Assert.Equal(4321, Values.PlayerID);
    }

    [Fact]
    public void PostedScoresFillTheLeaderboardsBestFirst()
    {
        HSController controller = Example.Scene(server);
        controller.StartCoroutine(controller.PostScores("Ann", 5.5f, 12f, 30f, 200f, 1, 0, 1));
        controller.StartCoroutine(controller.PostScores("Bob", 4.25f, 13f, 31f, 190f, 0, 1, 1));
        // The server drops times not above 0 and sorts the rest ascending, so Cy is on neither
        // board, Bob's 4.25 leads the first board and Ann's 12 leads the second.
        controller.StartCoroutine(controller.PostScores("Cy", 0f, 0f, 0f, 0f, 0, 1, 1));
        Example.Run();
        // A new scene is read because the boards are filled during the frames that Scene plays.
        controller = Example.Scene(server);
        Assert.Equal("Bob\nAnn\n", Example.Text(controller.leaderboards[0]));
        Assert.Equal("4.25s\n5.50s", Example.Text(controller.leaderboards[1]));
        Assert.Equal("Ann\nBob\n", Example.Text(controller.leaderboards[2]));
        Assert.Equal("12.00s\n13.00s", Example.Text(controller.leaderboards[3]));
    }

    [Fact]
    public void AFreeNicknameIsTakenAndABusyOneIsRefused()
    {
        HSController controller = Example.Scene(server);
        controller.inputText.GetComponent<UIInput>().value = "Dan";
        controller.CheckName();
        Example.Run();
        Assert.Equal("Dan", Values.PlayerName);
        Assert.True(controller.GetComponent<MainController>().multiPlayerMenu.activeSelf);
        Assert.Equal(1, Values.PlayerID); // the only nickname these tests register on the server
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerID", 0));
        // The server's getname compares names in lower case, so "DAN" matches the "Dan" just
        // taken.
        controller.inputText.GetComponent<UIInput>().value = "DAN";
        controller.CheckName();
        Example.Run();
        Assert.Equal("it is busy! Enter another nickname.", Example.Text(controller.LabelState));
    }

    [Fact]
    public void WithTheServerSlowTheNicknameIsTakenOnceAfterSixSeconds()
    {
        int port = FreePort();
        HSController controller = Example.Scene("http://127.0.0.1:" + port + "/");
        // A bare TcpListener queues the connections and answers only when the test writes to them,
        // which holds both requests open.
        TcpListener slowServer = new TcpListener(IPAddress.Loopback, port);
        slowServer.Start();
        controller.inputText.GetComponent<UIInput>().value = "Eve";
        controller.CheckName();
        MonoBehaviour.Frame();
        Assert.NotEqual("Eve", Values.PlayerName);
        // After six seconds without a reply, the name is expected to be taken anyway.
        Thread.Sleep(6100);
        MonoBehaviour.Frame();
        Assert.Equal("Eve", Values.PlayerName);
        // Connections are accepted in the order they were made: the first gets a 200 with body
        // "Eve" and the second a 500, which the stub WWW turns into an error.
        Socket nameCheck = slowServer.AcceptSocket();
        nameCheck.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: 3\r\n\r\nEve"));
        Socket nameAdd = slowServer.AcceptSocket();
        nameAdd.Send(Encoding.ASCII.GetBytes("HTTP/1.1 500 Error\r\nContent-Length: 0\r\n\r\n"));
        Example.Run();
        Assert.Equal("Checking the nickname...", Example.Text(controller.LabelState));
        Assert.InRange(Values.PlayerID, 1000000, 1999999);
    }

    [Fact]
    public void InteriorOfCarsAboveFortyComesFromTheServer()
    {
        HSController controller = Example.Scene(server);
        // The server answers from interiors.txt, and an id with no line there gets an empty
        // answer, so car 99 is expected to leave isReadyInterior false.
        controller.CheckInterier2(41, Values.car2);
        Example.Run();
        Assert.Equal(200f, PlayerPrefs.GetFloat("TachoOffset41"));
        Assert.Equal(2f, PlayerPrefs.GetFloat("wheelData41"));
        Assert.True(Values.car2.GetComponent<MultiPlayerPosControl>().isReadyInterior);
        controller.CheckInterier2(99, Values.car2);
        Example.Run();
        Assert.False(Values.car2.GetComponent<MultiPlayerPosControl>().isReadyInterior);
    }

    [Fact]
    public void TheServerHoldsThePlayersRoom()
    {
        HSController controller = Example.Scene(server);
        // Set after Scene so that the id Start takes from PlayerPrefs does not replace it.
        Values.PlayerID = 77;
        controller.SetPlayerCurrentRoom("Room 5");
        Example.Run();
        Assert.Equal("Room 5", ScoreServer.rooms["77"]);
    }

    [Fact]
    public void MoneySentToAFriendIsReceivedOnce()
    {
        HSController controller = Example.Scene(server);
        // Read first, because Values.Money is static and carries the balance over from other
        // tests.
        int money = Values.Money;
        controller.SendMoneyToFriend(79, 300);
        Example.Run();
        Assert.Equal(money - 300, Values.Money);
        // Index 4 answers the sum held for the id and then removes it, so the second check
        // receives 0 and the balance stays put.
        Values.PlayerID = 79;
        controller.CheckMoneyToRecieve();
        Example.Run();
        Assert.Equal(money, Values.Money);
        controller.CheckMoneyToRecieve();
        Example.Run();
        Assert.Equal(money, Values.Money);
    }
}
