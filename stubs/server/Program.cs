// Starts the stand-in for the game's web server on the port given (8080 when none) and serves until it is stopped.
using System;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
ScoreServer.Start(port);
Console.WriteLine("Serving on http://127.0.0.1:" + port + "/");
Thread.Sleep(Timeout.Infinite);
