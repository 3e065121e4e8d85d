// Plays the host's part, and no more: loads the handler plug-in, gives it a project read from an XML
// file and sends it the commands named on the command line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Sony.Vegas;

/// <summary>
/// Usage: WaxHost PROJECT.xml COMMAND...
/// </summary>
internal static class WaxHost
{
	private static void Main(string[] args)
	{
		Vegas vegas;
		using (FileStream file = File.OpenRead(args[0]))
			vegas = (Vegas)new XmlSerializer(typeof(Vegas)).Deserialize(file);

		Type type = Assembly.Load("WaxMessageHandler").GetTypes().First(t => typeof(IXmlMessageHandler).IsAssignableFrom(t));
		IXmlMessageHandler handler = (IXmlMessageHandler)Activator.CreateInstance(type);

		string[] files = { "numwax.txt", "frames.txt" };
		foreach (string name in files)
			File.Delete(Path.Combine(Path.GetTempPath(), name));

		DomainManager manager = new DomainManager(vegas);
		handler.Attach(manager);
		XmlDocument document = new XmlDocument();
		foreach (string command in args.Skip(1))
			Console.WriteLine(command + " returned " + handler.MessageReceived(document.CreateElement(command)));
		handler.Detach(manager);

		foreach (string name in files)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			if (File.Exists(path))
				Console.WriteLine(name + ": " + string.Join(" ", File.ReadAllLines(path)));
		}
	}
}
