using System;
using System.IO;
using System.Xml;
using Sony.Vegas;
using Xunit;

namespace TelreRel.WAX.Tests
{
	/// <summary>
	/// One class, so that the tests, which share the temp files, run one at a time.
	/// </summary>
	public class WaxMessageHandlerTests
	{
		private const string Wax = "WAX Plugin";
		private const string Transition = "WAX Transition";

		private static Timecode Frames(long frames)
		{
			return new Timecode { FrameCount = frames };
		}

		private static Effect Fx(string name, int keyframes = 0)
		{
			Effect effect = new Effect { PlugIn = new PlugIn { Name = name } };
			for (int i = 0; i < keyframes; i++)
				effect.Keyframes.Add(new Keyframe());
			return effect;
		}

		private static VideoEvent Event(long start, long length, params Effect[] effects)
		{
			VideoEvent videoEvent = new VideoEvent { Start = Frames(start), Length = Frames(length) };
			videoEvent.Effects.AddRange(effects);
			return videoEvent;
		}

		private static Vegas Project(params VideoEvent[] events)
		{
			Track track = new Track { Video = true, Length = Frames(500) };
			track.Events.AddRange(events);
			return new Vegas { Project = new Project { Length = Frames(600), Tracks = { track } }, Cursor = Frames(42) };
		}

		private static IntPtr Send(WaxMessageHandler handler, string command)
		{
			return handler.MessageReceived(new XmlDocument().CreateElement(command));
		}

		/// <summary>
		/// Attaches a handler to the project, sends the command and returns the file's lines joined by spaces.
		/// </summary>
		private static string Run(Vegas vegas, string command)
		{
			string path = Path.Combine(Path.GetTempPath(), command == "FindEventLength" ? "frames.txt" : "numwax.txt");
			File.Delete(path);
			WaxMessageHandler handler = new WaxMessageHandler();
			handler.Attach(new DomainManager(vegas));
			Assert.Equal((IntPtr)1, Send(handler, command));
			return string.Join(" ", File.ReadAllLines(path));
		}

		[Fact]
		public void FindNumWaxPluginsCountsInstancesAndTransitionsOnVideoTracks()
		{
			VideoEvent faded = Event(0, 100, Fx(Wax + " 2"), Fx("Blur"), Fx("My " + Wax));
			faded.FadeIn = new Fade { Transition = Fx(Transition) };
			faded.FadeOut = new Fade { Transition = Fx(Transition + " 2") };
			Vegas vegas = Project(faded, Event(100, 50, Fx(Wax)));
			vegas.Project.Tracks[0].Effects.Add(Fx(Wax));
			vegas.Project.Tracks.Add(new Track { Effects = { Fx(Wax) } });
			Assert.Equal("5", Run(vegas, "FindNumWaxPlugins"));
		}

		[Fact]
		public void FindEventLengthReportsTheRangeOfTheRightInstance()
		{
			// No instance: the whole project, and the cursor on the third line.
			Assert.Equal("0 600 42", Run(Project(Event(0, 100)), "FindEventLength"));

			// One instance without keyframes: its own range.
			VideoEvent faded = Event(100, 100);
			faded.FadeIn = new Fade { Length = Frames(30), Transition = Fx(Transition) };
			Assert.Equal("100 30 42", Run(Project(faded), "FindEventLength"));

			// A keyframed fade-out beside another instance: it ends where the event ends.
			faded.FadeOut = new Fade { Length = Frames(30), Transition = Fx(Transition, 2) };
			Assert.Equal("170 30 42", Run(Project(faded), "FindEventLength"));

			// Several: the last keyframed one wins over earlier ones and over later unkeyframed ones.
			Vegas several = Project(Event(0, 50, Fx(Wax, 2)), Event(60, 70, Fx(Wax, 3)), Event(200, 10, Fx(Wax, 1)));
			several.Project.Tracks[0].Effects.Add(Fx(Wax, 2));
			Assert.Equal("60 70 42", Run(several, "FindEventLength"));

			// A zero length becomes 300 frames.
			Assert.Equal("5 300 42", Run(Project(Event(5, 0, Fx(Wax))), "FindEventLength"));
		}

		[Fact]
		public void MessageReceivedAnswersZeroUnattachedOrOnFailure()
		{
			WaxMessageHandler handler = new WaxMessageHandler();
			Assert.Equal(IntPtr.Zero, Send(handler, "FindNumWaxPlugins"));
			DomainManager manager = new DomainManager(Project(Event(0, 10, new Effect { PlugIn = new PlugIn() })));
			handler.Attach(manager);
			Assert.Equal((IntPtr)1, Send(handler, "Unknown"));
			Assert.Equal(IntPtr.Zero, Send(handler, "FindNumWaxPlugins"));
			handler.Detach(manager);
			Assert.Equal(IntPtr.Zero, Send(handler, "Unknown"));
		}
	}
}
