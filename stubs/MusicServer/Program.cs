// Stand-in for the PC-side music server: dotnet run --project stubs/MusicServer -- [library file] [port]
using System;
using System.IO;
using zaltania.MusicServer;

int port = args.Length > 1 ? int.Parse(args[1]) : 8732;
var service = new WmpService(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "library.txt"), port);
service.Start();
Console.WriteLine("Music server stand-in on http://localhost:{0}/MusicServer/WmpService/ (Shutdown from the app, or Ctrl+C, stops it)", port);
service.Stopped.WaitOne();
