using System;
using System.Xml;
using System.IO;
using Sony.Vegas;

namespace TelreRel.WAX
{
	/// <summary>
	/// Answers XML commands by writing counts and frame ranges to text files in the temp folder.
	/// </summary>
	internal class WaxMessageHandler : IXmlMessageHandler
	{
		private string tempDir = null;
		private int numWaxPlugs = 0;
		private Vegas myVegas = null;

		public WaxMessageHandler()
		{
		}

		private const string WaxPluginName   = "WAX Plugin";
		private const string WaxTransitionName = "WAX Transition";

		public void Attach(DomainManager manager)
		{
			myVegas = manager.GetVegas();
			tempDir = Path.GetTempPath();
		}

		public void Detach(DomainManager manager)
		{
			myVegas = null;
		}

		public IntPtr MessageReceived(XmlElement cmdElt)
		{
			// Returns 0 before Attach or after Detach; any exception while handling a command also
			// returns 0.
			if (myVegas == null)
				return IntPtr.Zero;

			try
			{
				// Unknown command names fall through and still return 1.
				switch (cmdElt.Name)
				{
					case "FindNumWaxPlugins":
						FindNumWaxPlugins();
						break;
					case "FindEventLength":
						FindEventLength();
						break;
				}
			}
			catch (Exception)
			{
				return IntPtr.Zero;
			}
			return (IntPtr)1;
		}

		private void FindNumWaxPlugins()
		{
			string numFilename = Path.Combine(tempDir, "numwax.txt");
			numWaxPlugs = 0;

			foreach (Track track in myVegas.Project.Tracks)
			{
				if (!track.IsVideo())
					continue;

				// Look for plugins placed on the whole track:
				foreach (Effect e in track.Effects)
				{
					// IndexOf == 0 is a prefix match, so any plug-in whose name starts with this
					// text is counted.
					if (e.PlugIn.Name.IndexOf(WaxPluginName) == 0)
						numWaxPlugs++;
				}

				// Look for plugins placed on track events:
				foreach (VideoEvent trackEvent in track.Events)
				{
					foreach (Effect e in trackEvent.Effects)
					{
						if (e.PlugIn.Name.IndexOf(WaxPluginName) == 0)
							numWaxPlugs++;
					}
					// Also look for transitions:
					if (trackEvent.FadeIn != null)
					{
						Effect transition = trackEvent.FadeIn.Transition as Effect;
						if (transition != null && transition.PlugIn.Name.IndexOf(WaxTransitionName) == 0)
							numWaxPlugs++;
					}
					if (trackEvent.FadeOut != null)
					{
						Effect transition = trackEvent.FadeOut.Transition as Effect;
						if (transition != null && transition.PlugIn.Name.IndexOf(WaxTransitionName) == 0)
							numWaxPlugs++;
					}
				}
			}

			// The count file is overwritten on each request, including when the count is 0.
			using (StreamWriter sw = File.CreateText(numFilename))
			{
				sw.WriteLine(numWaxPlugs.ToString());
				sw.Close();
			}
		}

		private void FindEventLength()
		{
			long lastEventStart = 0;
			long lastEventLength = -1;

			long tmpEventStart = 0;
			long tmpEventLength = -1;

			numWaxPlugs = 0;

			string frameFilename = Path.Combine(tempDir, "frames.txt");
			foreach (Track track in myVegas.Project.Tracks)
			{
				if (!track.IsVideo())
					continue;

				// Find the last WAX plugin applied to the whole track:
				foreach (Effect e in track.Effects)
				{
					if (e.PlugIn.Name.IndexOf(WaxPluginName) == 0)
					{
						tmpEventStart = 0;
						tmpEventLength = track.Length.FrameCount;
						numWaxPlugs++;
						// Only an instance with more than one keyframe becomes the reported range,
						// and a later match on a later track or event overrides an earlier one.
						if (e.Keyframes.Count > 1)
						{
							lastEventStart = tmpEventStart;
							lastEventLength = tmpEventLength;
						}
					}
				}

				// Find the last track event with the WAX plugin applied.
				// Also look for transitions, which are displayed in the
				// event bar.
				foreach (VideoEvent trackEvent in track.Events)
				{
					foreach (Effect e in trackEvent.Effects)
					{
						if (e.PlugIn.Name.IndexOf(WaxPluginName) == 0)
						{
							tmpEventStart = trackEvent.Start.FrameCount;
							tmpEventLength = trackEvent.Length.FrameCount;
							numWaxPlugs++;
							if (e.Keyframes.Count > 1)
							{
								lastEventStart = tmpEventStart;
								lastEventLength = tmpEventLength;
							}
						}
					}
					if (trackEvent.FadeIn != null)
					{
						Effect transition = trackEvent.FadeIn.Transition as Effect;
						if (transition != null && transition.PlugIn.Name.IndexOf(WaxTransitionName) == 0)
						{
							tmpEventLength = trackEvent.FadeIn.Length.FrameCount;
							tmpEventStart  = trackEvent.Start.FrameCount;
							numWaxPlugs++;
							if (transition.Keyframes.Count > 1)
							{
								lastEventStart = tmpEventStart;
								lastEventLength = tmpEventLength;
							}
						}
					}
					if (trackEvent.FadeOut != null)
					{
						Effect transition = trackEvent.FadeOut.Transition as Effect;
						if (transition != null && transition.PlugIn.Name.IndexOf(WaxTransitionName) == 0)
						{
							tmpEventLength = trackEvent.FadeOut.Length.FrameCount;
							// A fade-out ends where the event ends, so its start is End minus
							// length; for End 200 and a 30-frame fade that gives 170.
							tmpEventStart  = trackEvent.End.FrameCount - tmpEventLength;
							numWaxPlugs++;
							if (transition.Keyframes.Count > 1)
							{
								lastEventStart = tmpEventStart;
								lastEventLength = tmpEventLength;
							}
						}
					}
				}
			}

			// With exactly one instance the tmp values hold its range even when it has fewer than
			// two keyframes; with several, only instances with two or more keyframes are reported.
			if (numWaxPlugs == 1)
			{
				//
				// If only one WAX plug-in instance is found, we have
				// to use that as the default event start/length
				// because no keyframes will be found.
				//
				lastEventStart = tmpEventStart;
				lastEventLength = tmpEventLength;
			}

			// -1 means no keyframed instance was found, so the whole project length is used with
			// start 0.
			if (lastEventLength == -1)
			{
				// Use entire project.
				lastEventLength = myVegas.Project.Length.FrameCount;
			}

			// A zero length from an empty event or project is replaced by 300 frames so the reader
			// never gets a zero range.
			if (lastEventLength == 0)
			{
				// If last event length is zero, use 300 frames - this shouldn't happen,
				// but just in case...
				lastEventLength = 300;
			}

			// The file holds three lines in fixed order: start frame, length in frames, then the
			// cursor frame.
			using (StreamWriter sw = File.CreateText(frameFilename))
			{
				sw.WriteLine(lastEventStart.ToString());
				sw.WriteLine(lastEventLength.ToString());
				sw.WriteLine(myVegas.Cursor.FrameCount.ToString());
				sw.Close();
			}

		}

	}

}
