// Stand-in of the Telriro viewer: does the viewer's part of the add-in's live synch and no more.
// Usage: TelriroViewer.exe [--port N]   (default: 7870, the port the add-in uses when its settings hold none)
// Listens on 127.0.0.1 and answers the add-in's BEGIN / SYNCH / END requests (protocol: ResourceCleaner.cs in
// DalnoRo.Framework). Keeps, per file GUID, the objects received (FBX models with an ObjectGUID, by GUID), applies the
// deletions (the objects of each deleted element), and prints one line per synch: objects received, deleted, total.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TelriroViewer
{
	public class Viewer
	{
		public const int DefaultPort = 7870;

		/// <summary>The objects held per file GUID: model name by object GUID.</summary>
		public readonly Dictionary<uint, Dictionary<long, string>> Files = new Dictionary<uint, Dictionary<long, string>>();

		/// <summary>Called with each synch's summary line.</summary>
		public Action<string> Report = Console.WriteLine;

		readonly TcpListener m_listener;

		public Viewer(int port)
		{
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			m_listener.Stop();
		}

		static int Main(string[] args)
		{
			int port = args.Length == 2 && args[0] == "--port" ? int.Parse(args[1]) : DefaultPort;
			new Viewer(port);
			Console.WriteLine("Telriro viewer stand-in listening on 127.0.0.1:" + port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		void Listen()
		{
			try
			{
				while (true)
				{
					TcpClient client = m_listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
				// stopped
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				uint file = 0;
				try
				{
					for (string line; (line = ReadLine(stream)) != null;)
					{
						string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						int value = 0;
						lock (Files)
						{
							if (fields[0] == "BEGIN")
							{
								file = uint.Parse(fields[2]);
								if (fields[3] == "1")
									Files.Remove(file);
								value = Files.ContainsKey(file) ? 0 : 3;
								if (value == 3)
									Files.Add(file, new Dictionary<long, string>());
							}
							else if (fields[0] == "SYNCH")
							{
								int count = int.Parse(fields[3]);
								long[] deletions = fields.Skip(4).Take(count).Select(long.Parse).ToArray();
								string fbx = Encoding.UTF8.GetString(ReadBytes(stream, int.Parse(fields[4 + count])));
								Dictionary<long, string> objects = Files[file];
								// a deletion removes the objects of that Revit element: those whose GUID has its high 32 bits (PackedKeyIndex.Pack)
								int deleted = objects.Keys.Where(guid => deletions.Any(deletion => deletion >> 32 == guid >> 32)).ToList().Count(objects.Remove);
								int received = 0;
								foreach (Match model in Regex.Matches(fbx, "\tModel: \\d+, \"Model::([^\"]*)\".*?\n\t}", RegexOptions.Singleline))
								{
									Match guid = Regex.Match(model.Value, "\"ObjectGUID\", \"KString\", \"\", \"U\", \"(-?\\d+)\"");
									if (guid.Success)
									{
										objects[long.Parse(guid.Groups[1].Value)] = model.Groups[1].Value;
										received++;
									}
								}
								value = received;
								Report(string.Format("synch of file {0}: {1} objects received, {2} deleted, {3} in total", file, value, deleted, objects.Count));
							}
						}
						byte[] answer = Encoding.ASCII.GetBytes("0 " + value + "\n");
						stream.Write(answer, 0, answer.Length);
					}
				}
				catch (IOException)
				{
					// the add-in went away
				}
			}
		}

		static string ReadLine(Stream stream)
		{
			var line = new StringBuilder();
			for (int b; (b = stream.ReadByte()) != '\n'; line.Append((char)b))
			{
				if (b < 0)
					return null;
			}
			return line.ToString();
		}

		static byte[] ReadBytes(Stream stream, int length)
		{
			byte[] bytes = new byte[length];
			for (int read = 0, n; read < length; read += n)
			{
				if ((n = stream.Read(bytes, read, length - read)) == 0)
					throw new IOException("The add-in closed the connection");
			}
			return bytes;
		}
	}
}
