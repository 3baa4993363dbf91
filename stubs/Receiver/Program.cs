// Stand-in for the computer-side receiver of the app's transfers. Usage: Receiver PORT FOLDER.
// It listens on 127.0.0.1:PORT; each connection's bytes, read to the end, go into a new file in
// FOLDER, and it prints the byte count and the file's name.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

int port = int.Parse(args[0]);
string folder = args[1];
Directory.CreateDirectory(folder);
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("Listening on 127.0.0.1:" + port);
while (true)
{
    using (TcpClient client = listener.AcceptTcpClient())
    {
        string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".wav");
        using (FileStream file = File.Create(path))
        {
            client.GetStream().CopyTo(file);
        }
        Console.WriteLine(new FileInfo(path).Length + " bytes: " + path);
    }
}
