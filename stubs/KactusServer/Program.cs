// Stand-in for the Kactus app server, started as:
//   dotnet run --project stubs/KactusServer -- <port> <idle seconds> <user>=<password> ...
using System;
using System.Collections.Generic;
using System.Threading;
using KactusServer;

var usuarios = new Dictionary<string, string>();
for (int i = 2; i < args.Length; i++)
{
    string[] par = args[i].Split('=', 2);
    usuarios[par[0]] = par[1];
}
var servidor = new ServidorKactus(int.Parse(args[0]), int.Parse(args[1]), usuarios);
servidor.Iniciar();
Console.WriteLine("Kactus stand-in listening on 127.0.0.1:" + servidor.Puerto);
Thread.Sleep(Timeout.Infinite);
