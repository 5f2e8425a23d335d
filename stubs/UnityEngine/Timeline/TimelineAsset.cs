// Stand-in for the Unity engine: Timeline.TimelineAsset, a timeline of tracks of clips, read from
// its text asset (Resources/<path>.playable, the stand-in's own format):
//   <Timeline Duration="2">                                   (seconds)
//     <Track Type="FTrackMakeNonInteractive">                 (a TrackAsset class, any loaded assembly)
//       <Clip Type="FPlayableClipMakeNonInteractive" Start="0" Duration="1.5">   (a PlayableAsset class)
//         <Field name="AnimName" value="Wave"/>               (public fields of the clip's asset)
//       </Clip>
//     </Track>
//   </Timeline>
// A PlayableDirector playing it runs the behaviour of each clip while the clip is on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	public class TimelineAsset : PlayableAsset
	{
		double mDuration;
		readonly List<TrackAsset> mTracks = new List<TrackAsset>();

		public override double duration { get { return mDuration; } }

		public override IEnumerable<PlayableBinding> outputs
		{
			get
			{
				foreach (TrackAsset track in mTracks)
					yield return new PlayableBinding { sourceObject = track };
			}
		}

		internal IEnumerable<TrackAsset> Tracks { get { return mTracks; } }

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return new Playable();
		}

		internal static TimelineAsset Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			TimelineAsset timeline = new TimelineAsset();
			timeline.mDuration = Seconds(doc.DocumentElement, "Duration");
			foreach (XmlElement trackElement in doc.DocumentElement.GetElementsByTagName("Track"))
			{
				TrackAsset track = (TrackAsset)Activator.CreateInstance(FindType(trackElement.GetAttribute("Type")));
				foreach (XmlElement clipElement in trackElement.GetElementsByTagName("Clip"))
				{
					PlayableAsset asset = (PlayableAsset)Activator.CreateInstance(FindType(clipElement.GetAttribute("Type")));
					foreach (XmlElement field in clipElement.GetElementsByTagName("Field"))
					{
						FieldInfo info = asset.GetType().GetField(field.GetAttribute("name"));
						info.SetValue(asset, Convert.ChangeType(field.GetAttribute("value"), info.FieldType, CultureInfo.InvariantCulture));
					}
					track.mClips.Add(new TimelineClip { start = Seconds(clipElement, "Start"), duration = Seconds(clipElement, "Duration"), asset = asset });
				}
				timeline.mTracks.Add(track);
			}
			return timeline;
		}

		static double Seconds(XmlElement element, string name)
		{
			string text = element.GetAttribute(name);
			return text.Length > 0 ? double.Parse(text, CultureInfo.InvariantCulture) : 0.0;
		}

		static Type FindType(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name);
				if (type != null)
					return type;
			}
			throw new ArgumentException("Timeline: no type " + name);
		}
	}
}
