// A plain stand-in for the video editor host's Sony.Vegas API, which no registry serves: only the
// members that the handler calls, as settable classes so that a project can be built in code or read
// from XML with XmlSerializer. It is not the host and does none of its work.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Sony.Vegas
{
	/// <summary>
	/// A plug-in that the host sends XML command elements to.
	/// </summary>
	public interface IXmlMessageHandler
	{
		void Attach(DomainManager manager);
		void Detach(DomainManager manager);
		IntPtr MessageReceived(XmlElement cmdElt);
	}

	/// <summary>
	/// Hands the running host to a plug-in.
	/// </summary>
	public class DomainManager
	{
		private readonly Vegas vegas;

		public DomainManager(Vegas vegas)
		{
			this.vegas = vegas;
		}

		public Vegas GetVegas()
		{
			return vegas;
		}
	}

	/// <summary>
	/// The host: its open project and the cursor.
	/// </summary>
	public class Vegas
	{
		public Project Project { get; set; }
		public Timecode Cursor { get; set; }
	}

	public class Project
	{
		public List<Track> Tracks { get; set; } = new List<Track>();
		public Timecode Length { get; set; }
	}

	public class Track
	{
		[XmlAttribute]
		public bool Video { get; set; }
		public Timecode Length { get; set; }
		public List<Effect> Effects { get; set; } = new List<Effect>();
		public List<VideoEvent> Events { get; set; } = new List<VideoEvent>();

		public bool IsVideo()
		{
			return Video;
		}
	}

	public class VideoEvent
	{
		public Timecode Start { get; set; }
		public Timecode Length { get; set; }
		public List<Effect> Effects { get; set; } = new List<Effect>();
		public Fade FadeIn { get; set; }
		public Fade FadeOut { get; set; }

		/// <summary>
		/// The first frame after the event: Start + Length.
		/// </summary>
		public Timecode End
		{
			get { return new Timecode { FrameCount = Start.FrameCount + Length.FrameCount }; }
		}
	}

	public class Fade
	{
		public Timecode Length { get; set; }
		public Effect Transition { get; set; }
	}

	public class Effect
	{
		public PlugIn PlugIn { get; set; }
		public List<Keyframe> Keyframes { get; set; } = new List<Keyframe>();
	}

	public class PlugIn
	{
		[XmlAttribute]
		public string Name { get; set; }
	}

	public class Keyframe
	{
	}

	public class Timecode
	{
		[XmlAttribute]
		public long FrameCount { get; set; }
	}
}
