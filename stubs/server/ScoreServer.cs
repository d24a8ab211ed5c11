// Plain stand-in for the game's web server: keeps scores, nicknames, rooms and money in memory and answers HSController's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public static class ScoreServer
{
    private static readonly List<(string name, float time100, float time200)> scores = new List<(string, float, float)>();
    private static readonly List<string> names = new List<string>();
    public static readonly Dictionary<string, string> rooms = new Dictionary<string, string>();
    private static readonly Dictionary<string, int> moneyToReceive = new Dictionary<string, int>();
    private static readonly Dictionary<string, string> interiors = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "interiors.txt"))
        .Select(line => line.Split(' ')).ToDictionary(pair => pair[0], pair => pair[1]);

    public static void Start(int port)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                Answer(listener.GetContext());
            }
        }) { IsBackground = true }.Start();
    }

    private static void Answer(HttpListenerContext context)
    {
        NameValueCollection query = context.Request.QueryString;
        string answer = string.Empty;
        switch (context.Request.Url.AbsolutePath)
        {
            case "/addscore":
                scores.Add((query["name"], float.Parse(query["time100"]), float.Parse(query["time200"])));
                break;
            case "/highscore":
                answer = string.Join("?", scores.Select(score => (score.name, time: query["index"] == "0" ? score.time100 : score.time200))
                    .Where(score => score.time > 0).OrderBy(score => score.time).Take(10).Select(score => score.name + "?" + score.time));
                break;
            case "/getname":
                answer = names.FirstOrDefault(name => name.ToLower() == query["name"].ToLower()) ?? string.Empty;
                break;
            case "/setname":
                names.Add(query["name"]);
                answer = names.Count.ToString();
                break;
            case "/playerdata":
                string id = query["id"];
                if (query["Index"] == "2")
                {
                    rooms[id] = query["PlayerCurrentRoom"];
                }
                else if (query["Index"] == "3")
                {
                    moneyToReceive[id] = moneyToReceive.GetValueOrDefault(id) + int.Parse(query["money"]);
                }
                else if (query["Index"] == "4")
                {
                    answer = moneyToReceive.GetValueOrDefault(id).ToString();
                    moneyToReceive.Remove(id);
                }
                break;
            case "/checkcar":
                answer = interiors.GetValueOrDefault(query["isInterierReady"], string.Empty);
                break;
        }
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
        context.Response.Close();
    }
}
