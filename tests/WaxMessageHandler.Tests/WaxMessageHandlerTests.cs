using System;
using System.IO;
using System.Xml;
using Sony.Vegas;
using Xunit;

namespace TelreRel.WAX.Tests
{
	/// <summary>
	/// Sends commands to a handler attached to a project built in code. One class, so that the tests,
	/// which share the temp files, run one at a time.
	/// </summary>
	public class WaxMessageHandlerTests
	{
		private const string Wax = "WAX Plugin";
		private const string Transition = "WAX Transition";

		private static Timecode T(long frames)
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

		private static Fade Fade(long length, Effect transition)
		{
			return new Fade { Length = T(length), Transition = transition };
		}

		private static VideoEvent Event(long start, long length, params Effect[] effects)
		{
			VideoEvent videoEvent = new VideoEvent { Start = T(start), Length = T(length) };
			videoEvent.Effects.AddRange(effects);
			return videoEvent;
		}

		private static Vegas Project(params Track[] tracks)
		{
			Vegas vegas = new Vegas { Project = new Project { Length = T(600) }, Cursor = T(42) };
			vegas.Project.Tracks.AddRange(tracks);
			return vegas;
		}

		private static Track Video(params VideoEvent[] events)
		{
			Track track = new Track { Video = true, Length = T(500) };
			track.Events.AddRange(events);
			return track;
		}

		private static IntPtr Send(WaxMessageHandler handler, string command)
		{
			return handler.MessageReceived(new XmlDocument().CreateElement(command));
		}

		/// <summary>
		/// Attaches a handler to the project, sends the command and returns the lines of the file.
		/// </summary>
		private static string Run(Vegas vegas, string command, string file)
		{
			string path = Path.Combine(Path.GetTempPath(), file);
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
			faded.FadeIn = Fade(10, Fx(Transition));
			faded.FadeOut = Fade(10, Fx(Transition + " 2"));
			Track video = Video(faded, Event(100, 50, Fx(Wax)));
			video.Effects.Add(Fx(Wax));
			Track audio = new Track { Length = T(500) };
			audio.Effects.Add(Fx(Wax));
			Assert.Equal("5", Run(Project(video, audio), "FindNumWaxPlugins", "numwax.txt"));
		}

		[Fact]
		public void FindEventLengthReportsTheRangeOfTheRightInstance()
		{
			// No instance: the whole project, and the cursor on the third line.
			Assert.Equal("0 600 42", Run(Project(Video(Event(0, 100))), "FindEventLength", "frames.txt"));

			// One instance without keyframes: its own range.
			VideoEvent faded = Event(100, 100);
			faded.FadeIn = Fade(30, Fx(Transition));
			Assert.Equal("100 30 42", Run(Project(Video(faded)), "FindEventLength", "frames.txt"));

			// Several: the last keyframed one wins over earlier ones and over later unkeyframed ones.
			Track first = Video(Event(0, 50, Fx(Wax, 2)));
			first.Effects.Add(Fx(Wax, 2));
			Track second = Video(Event(60, 70, Fx(Wax, 3)), Event(200, 10, Fx(Wax, 1)));
			Assert.Equal("60 70 42", Run(Project(first, second), "FindEventLength", "frames.txt"));

			// A zero length becomes 300 frames.
			Assert.Equal("5 300 42", Run(Project(Video(Event(5, 0, Fx(Wax)))), "FindEventLength", "frames.txt"));
		}

		[Fact]
		public void MessageReceivedAnswersZeroUnattachedOrOnFailure()
		{
			WaxMessageHandler handler = new WaxMessageHandler();
			Assert.Equal((IntPtr)0, Send(handler, "FindNumWaxPlugins"));
			DomainManager manager = new DomainManager(Project(Video(Event(0, 10, new Effect { PlugIn = new PlugIn() }))));
			handler.Attach(manager);
			Assert.Equal((IntPtr)1, Send(handler, "Unknown"));
			Assert.Equal((IntPtr)0, Send(handler, "FindNumWaxPlugins"));
			handler.Detach(manager);
			Assert.Equal((IntPtr)0, Send(handler, "Unknown"));
		}
	}
}
