// Replaces the Spine runtime: animations, AnimationState with its tracks of TrackEntry, events.
using System;
using System.Collections.Generic;

namespace Spine {
	public class Animation {
		internal string name;
		internal float duration;
		internal List<Timeline> timelines;

		public Animation (string name, List<Timeline> timelines, float duration) {
			this.name = name;
			this.timelines = timelines;
			this.duration = duration;
		}

		public float Duration { get { return duration; } }

		public void Apply (Skeleton skeleton, float lastTime, float time, bool loop, List<Event> events) {
			if (loop && duration != 0) {
				time %= duration;
				lastTime %= duration;
			}
			foreach (Timeline timeline in timelines)
				timeline.Apply(skeleton, lastTime, time, events, 1);
		}
	}

	/// <summary>
	/// Keeps no mix durations, unlike Spine's AnimationStateData with its SetMix and DefaultMix, so
	/// here a new entry replaces the old one at once and nothing crossfades.
	/// </summary>
	public class AnimationStateData {
		internal SkeletonData skeletonData;

		public AnimationStateData (SkeletonData skeletonData) { this.skeletonData = skeletonData; }

		public SkeletonData SkeletonData { get { return skeletonData; } }
	}

	/// <summary>
	/// Carries no time scale, no mix and no per-entry listeners, unlike Spine's TrackEntry; only
	/// the AnimationState delegates report progress.
	/// </summary>
	public class TrackEntry {
		internal TrackEntry next;
		internal Animation animation;
		internal bool loop;
		internal float delay, time, lastTime = -1, endTime;

		public Animation Animation { get { return animation; } }
		public bool Loop { get { return loop; } }
		public float Time { get { return time; } }
		public float EndTime { get { return endTime; } }
	}

	public class Event {
		public Event (EventData data) { Data = data; }

		public EventData Data { get; private set; }
		public int Int { get; set; }
		public string String { get; set; }
	}

	public class EventData {
		internal string name;

		public EventData (string name) { this.name = name; }

		public string Name { get { return name; } }
		public string String { get; set; }
	}

	public class AnimationState {
		public delegate void StartEndDelegate (AnimationState state, int trackIndex);
		public delegate void EventDelegate (AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate (AnimationState state, int trackIndex, int loopCount);

		// Plain delegate fields rather than C# events, so that a test (the art has no event keys)
		// can send an event itself: state.Event(state, trackIndex, new Event(new EventData("name"))).
		public StartEndDelegate Start, End;
		public EventDelegate Event;
		public CompleteDelegate Complete;

		private AnimationStateData data;
		private List<TrackEntry> tracks = new List<TrackEntry>();
		private List<Event> events = new List<Event>();
		private float timeScale = 1;

		public AnimationState (AnimationStateData data) { this.data = data; }

		public AnimationStateData Data { get { return data; } }
		public float TimeScale { get { return timeScale; } set { timeScale = value; } }

		public void Update (float delta) {
			delta *= timeScale;
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry current = tracks[i];
				if (current == null) continue;

				float time = current.time + delta;
				float endTime = current.endTime;
				current.time = time;

				// Completed the animation or a loop iteration. An entry of duration 0 completes on an
				// update that advances it (once, when it does not loop), not on an Update(0).
				bool completed;
				if (!current.loop) completed = endTime > 0 ? current.lastTime < endTime && time >= endTime : current.lastTime <= 0 && time > 0;
				else if (endTime > 0) completed = current.lastTime % endTime > time % endTime;
				else completed = delta > 0;
				if (completed && Complete != null) Complete(this, i, endTime > 0 ? (int)(time / endTime) : 1);

				TrackEntry next = current.next;
				if (next != null) {
					next.time = current.lastTime - next.delay;
					if (next.time >= 0) SetCurrent(i, next);
				} else if (!current.loop && (endTime > 0 ? current.lastTime >= endTime : current.lastTime > 0)) {
					// A non-looping entry ends once it has been applied at its end time.
					ClearTrack(i);
				}
			}
		}

		public void Apply (Skeleton skeleton) {
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry current = tracks[i];
				if (current == null) continue;

				events.Clear();
				float time = current.time;
				if (!current.loop && time > current.endTime) time = current.endTime;
				current.animation.Apply(skeleton, current.lastTime, time, current.loop, events);
				foreach (Event e in events)
					if (Event != null) Event(this, i, e);
				current.lastTime = current.time;
			}
		}

		public void ClearTracks () {
			for (int i = 0, n = tracks.Count; i < n; i++)
				ClearTrack(i);
			tracks.Clear();
		}

		public void ClearTrack (int trackIndex) {
			if (trackIndex >= tracks.Count) return;
			TrackEntry current = tracks[trackIndex];
			if (current == null) return;
			if (End != null) End(this, trackIndex);
			tracks[trackIndex] = null;
		}

		private TrackEntry ExpandToIndex (int index) {
			if (index < tracks.Count) return tracks[index];
			while (index >= tracks.Count)
				tracks.Add(null);
			return null;
		}

		private void SetCurrent (int index, TrackEntry entry) {
			TrackEntry current = ExpandToIndex(index);
			if (current != null && End != null) End(this, index);
			tracks[index] = entry;
			if (Start != null) Start(this, index);
		}

		public TrackEntry SetAnimation (int trackIndex, string animationName, bool loop) {
			Animation animation = data.skeletonData.FindAnimation(animationName);
			// The placeholder SkeletonData makes up any unknown name, so this never throws here,
			// whereas Spine's FindAnimation gives null for an unknown name and this call then
			// throws.
			if (animation == null) throw new ArgumentException("Animation not found: " + animationName);
			return SetAnimation(trackIndex, animation, loop);
		}

		public TrackEntry SetAnimation (int trackIndex, Animation animation, bool loop) {
			TrackEntry entry = NewEntry(animation, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		public TrackEntry AddAnimation (int trackIndex, Animation animation, bool loop, float delay) {
			TrackEntry entry = NewEntry(animation, loop);
			TrackEntry last = ExpandToIndex(trackIndex);
			// Spine also subtracts the mix duration between the two animations from a delay of 0
			// or less; with no mixes this stub counts from the previous end time alone.
			if (last != null) {
				while (last.next != null) last = last.next;
				last.next = entry;
				// A delay of 0 or less counts from the end of the entry before.
				if (delay <= 0) delay += last.endTime;
			} else {
				delay = 0;
				SetCurrent(trackIndex, entry);
			}
			entry.delay = delay;
			return entry;
		}

		private static TrackEntry NewEntry (Animation animation, bool loop) {
			if (animation == null) throw new ArgumentNullException("animation");
			return new TrackEntry { animation = animation, loop = loop, endTime = animation.duration };
		}

		public TrackEntry GetCurrent (int trackIndex) {
			return trackIndex >= tracks.Count ? null : tracks[trackIndex];
		}
	}
}
