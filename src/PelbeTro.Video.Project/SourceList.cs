/*
 * Keeps the sources of one timeline track ordered by start time and carries out placing, moving
 * and trimming with ripple edits, where a change shifts the sources that follow. Two consecutive
 * video clips may overlap, and the later clip's TransitionIn covers that overlap. GetInsertionPos
 * chooses a snapped drop position and any overlap; InsertItems by time and MoveItems turn that
 * position into an index and realign the dropped items, and InsertItems by index pushes later
 * sources aside through ShiftBy before the base insert. AddToTimeline writes the list to a
 * VideoTimeline, spreading overlapping video clips over two alternating tracks.
 */
using System;
using System.Collections.Generic;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
	public class SourceList : TimelineObjectList<TimelineSrc>
	{
		public SourceList(TimelineObject parent)
			: base(parent)
		{
		}

		public override bool AddToTimeline(VideoTimeline timeline, object container)
		{
			// A video track's list goes through the two-track layout; every other list, including
			// one whose parent is not a track, is added as audio.
			bool isVideoSource = (Parent is TimelineTrack) && ((Parent as TimelineTrack).TrackType == TimelineTrack.TimelineTrackType.Video);

			if (isVideoSource)
			{
				return AddVideoToTimeline(timeline, container);
			}
			else
			{
				return AddAudioToTimeline(timeline, TimelineTrack.AudioTrackIndexFromIndex(container as TrackContainer, 0));
			}
		}

		// Ordering of timeline source is time-related
		protected override void InsertItem(int index, TimelineSrc item)
		{
			// The index argument is ignored; the item goes right after the last source that starts
			// strictly earlier. With starts 0, 5 and 10, a new item starting at 5 is inserted at
			// index 1, ahead of the existing source at 5.
			if (Count == 0)
			{
				base.InsertItem(0, item);
			}
			else
			{
				for (int j = Count - 1; j >= 0; j--)
				{
					if (this[j].Start < item.Start)
					{
						base.InsertItem(j + 1, item);
						return;
					}
				}

				base.InsertItem(0, item);
			}
		}

		protected override void ShiftByItem(int index, TimelineSrc item)
		{
			// When a video clip's end overlaps the first source, the list moves back by the clip's
			// length minus that overlap, so the overlapped part is kept. A clip of length 10
			// ending at 10 over a source starting at 8 gives a shift of -8.
			if ((item is VideoClip) && (index == 0) && (index < Count) && (item.Stop > this[index].Start))
			{
				ShiftBy(index, -(item.Duration - (item.Stop - this[index].Start)));
			}
			else
			{
				base.ShiftByItem(index, item);
			}
		}

		// Perform real time shift
		public override void ShiftBy(int index, double value)
		{
			// Temp is the shift actually applied and carries from one source to the next. A
			// leftward shift always runs to the end of the list; a rightward push stops once the
			// gaps it meets have absorbed it.
			double temp = value;

			for (int i = index; i < Count && (value < 0 || temp > 0); i++)
			{
				// If shift to left, need to ensure no overlap between transitions
				if ((temp < 0) && (i > 0) && (this[i] is VideoClip))
				{
					VideoClip currentClip = this[i] as VideoClip;
					VideoClip previousClip = this[i - 1] as VideoClip;

					if (currentClip.TransitionIn.IsNotBlank)
					{
						if (previousClip.TransitionOutMaximumDuration < currentClip.TransitionIn.Duration)
						{
							// A transition longer than the previous clip allows is shortened to
							// that maximum, and the shift is reduced by the difference.
							temp += currentClip.TransitionIn.Duration - previousClip.TransitionOutMaximumDuration;
							currentClip.TransitionIn.Stop = previousClip.TransitionOutMaximumDuration;
						}
						else if ((previousClip.Stop - (currentClip.Start + temp)) > currentClip.TransitionIn.Duration)
						{
							temp += (previousClip.Stop - (currentClip.Start + temp)) - currentClip.TransitionIn.Duration;
						}
					}
					else if (previousClip.Stop > (currentClip.Start + temp))
					{
						temp += previousClip.Stop - (currentClip.Start + temp);
					}
				}

				this[i].ShiftBy(temp);

				// No shift when there is gap
				if (value > 0)
				{
					// This[i].Stop - temp is the source's end before the shift, so the gap to the
					// next source is taken off the push. With a push of 5, an old end of 10 and
					// the next start at 12, the next source moves by 3 and ends up touching.
					temp -= (i < Count - 1) ? Math.Max(0, this[i + 1].Start - (this[i].Stop - temp)) : 0;
				}
			}
		}

		/// <summary>
		/// Returns either one value, the start to drop at, or two, the start and the length of the
		/// overlap with the preceding clip that a transition should cover.
		/// </summary>
		public override double[] GetInsertionPos(double time, List<TimelineObject> items, bool copy)
		{
			int index = IndexFromTime(time);

			if (index < 0)
			{
				// No source lies under time, so the drop stays where it is.
				return new double[] { time };
			}
			else
			{
				int minIndex = IndexOf(items[0] as TimelineSrc);
				int maxIndex = IndexOf(items[items.Count - 1] as TimelineSrc);

				if ((minIndex <= index) && (maxIndex >= index) && (!copy))
				{
					// Dropping moved items onto their own span leaves time unchanged.
					return new double[] { time };
				}
				else
				{
					// Snaps to the nearer edge of the source under time: for a source spanning 10
					// to 20, time 14 gives 10 and time 16 gives 20. An end that the next source
					// already overlaps snaps to that source's start.
					double posToSnap = (time <= this[index].Start + this[index].Duration / 2) ? this[index].Start : this[index].Stop;

					if ((posToSnap == this[index].Stop) && (index < Count - 1) && (this[index + 1].Start < this[index].Stop))
					{
						posToSnap = this[index + 1].Start;
					}

					// If moving element coming from outside lists, or if element is to be copied, we don't want transition
					if ((items[0].Parent != Parent) || copy ||
						((Parent is TimelineTrack) && ((Parent as TimelineTrack).TrackType == TimelineTrack.TimelineTrackType.Audio)))
					{
						return new double[] { posToSnap };
					}
					else
					{
						// Check precedently element for group transition detection
						if ((minIndex >= 1) && (this[minIndex - 1].IsAtTime(time)) &&
							(this[minIndex - 1].Start + (this[minIndex - 1] as VideoClip).TransitionIn.Duration <= time))
						{
							// Get overlap time
							double temp = this[minIndex - 1].Stop - time;

							// Hide transition if overlap zone is superior to element width
							if (temp > items[0].Duration)
							{
								return new double[] { (time <= this[minIndex - 1].Start + this[minIndex - 1].Duration / 2) ? this[minIndex - 1].Start : this[minIndex - 1].Stop };
							}
							else
							{
								return new double[] { time, temp };
							}
						}
						else
						{
							return new double[] { posToSnap };
						}
					}
				}
			}
		}

		/// <summary>
		/// Add items to timeline start at specified time
		/// </summary>
		public override void InsertItems(double time, List<TimelineObject> items)
		{
			// Compute arranged position
			double[] pos = GetInsertionPos(time, items, false);

			// Set transition duration if insertion occurs between elements
			if (pos.Length > 1)
			{
				// A two-value result gives the first item a transition-in, the default one if it
				// has none, and sets its Stop to the overlap length.
				VideoClip videoClip = items[0] as VideoClip;

				if (!videoClip.TransitionIn.IsNotBlank)
				{
					videoClip.TransitionIn.Info = Transition.DefaultTransition;
				}

				videoClip.TransitionIn.Stop = pos[1];
			}

			// Get index to replace
			int index = IndexFromTime(pos[0], TimelineObject.TimeSearchFlags.ExactlyAt);

			if (index >= 0)
			{
				pos[0] = this[index].Start + ((index > 0 && (this[index] is VideoClip) && (this[index].Start < this[index - 1].Stop)) ?
					(this[index] as VideoClip).TransitionIn.Duration : 0);
			}

			// Nothing starts exactly there and the first item begins at or past the list's end, so
			// it is appended.
			if ((index < 0) && (items[0].Start >= Duration))
			{
				index = Count;
			}

			// Store to insert in order
			if (index < 0)
			{
				// Otherwise the items go just after the nearest source found backward from the
				// drop point, or at the first one found forward.
				index = IndexFromTime(pos[0], TimelineObject.TimeSearchFlags.Backward);

				if (index < 0)
				{
					index = IndexFromTime(pos[0], TimelineObject.TimeSearchFlags.Forward);
				}
				else
				{
					index++;
				}
			}

			// Update source positions
			double shiftBy = pos[0] - items[0].Start;

			foreach (TimelineObject item in items)
			{
				item.ShiftBy(shiftBy);
			}

			InsertItems((index > 0) ? index : 0, items);
		}

		public override void InsertItems(int index, List<TimelineObject> items)
		{
			// Room to make is the group's span less any gap between its start and the source at
			// index. A group spanning 10 to 15 before a source starting at 12 pushes that source
			// by 3, to 15. Later sources move before the base insert, so the new items themselves
			// are not shifted.
			double shiftCount = (items[items.Count - 1].Stop - items[0].Start);

			if (index < Count)
			{
				shiftCount -= Math.Max(0, this[index].Start - items[0].Start);
				shiftCount += (index < Count - 1) ? Math.Max(0, items[0].Start - this[index].Start) : 0;
			}

			ShiftBy(index, Math.Max(0, shiftCount));

			base.InsertItems(index, items);
		}

		public void MoveItem(double time, TimelineTrack track, TimelineObject item, bool copy)
		{
			List<TimelineObject> temp = new List<TimelineObject>(1);
			temp.Add(item);

			MoveItems(time, track, temp, copy);
		}

		/// <summary>
		/// This list is the origin and track the destination, which may be this list's own track.
		/// Copies are cloned, so the originals stay; otherwise the items are removed before they
		/// are reinserted.
		/// </summary>
		public void MoveItems(double time, TimelineTrack track, List<TimelineObject> items, bool copy)
		{
			double[] insertionTime = track.Sources.GetInsertionPos(time, items, copy);
			List<TimelineObject> itemsToMove = (copy ? TimelineObjectList<TimelineSrc>.CloneList(items) : items);

			// Update transition duration if insertion occurs between elements
			if ((!Project.PhotoMode) && (insertionTime.Length > 1))
			{
				VideoClip videoClip = itemsToMove[0] as VideoClip;

				if (!videoClip.TransitionIn.IsNotBlank)
				{
					videoClip.TransitionIn.Info = Transition.DefaultTransition;
				}

				videoClip.TransitionIn.Stop = insertionTime[1];
			}

			int index = track.Sources.IndexFromTime(insertionTime[0], TimelineObject.TimeSearchFlags.ExactlyAt);

			if (index >= 0)
			{
				insertionTime[0] = track.Sources[index].Start + ((index > 0 && (track.Sources[index] is VideoClip) && (track.Sources[index].Start < track.Sources[index - 1].Stop)) ?
					(track.Sources[index] as VideoClip).TransitionIn.Duration : 0);
			}

			// A drop at or past the end of the target track appends there.
			if ((index < 0) && (insertionTime[0] >= track.Sources.Duration))
			{
				index = track.Sources.Count;
			}

			if (index < 0)
			{
				index = track.Sources.IndexFromTime(insertionTime[0], TimelineObject.TimeSearchFlags.Backward);

				if (index < 0)
				{
					index = track.Sources.IndexFromTime(insertionTime[0], TimelineObject.TimeSearchFlags.Forward);
				}
				else
				{
					index++;
				}
			}

			if (!copy)
			{
				// On the same track, removing the items first lowers the index of every later
				// source by the number of items, so a later target index is reduced to match.
				if ((track == Parent) && (index >= 0) && (index > IndexOf(items[0] as TimelineSrc)))
				{
					index -= items.Count;
				}

				RemoveItems(items, false);
			}

			// Update source positions
			double shiftBy = insertionTime[0] - itemsToMove[0].Start;

			foreach (TimelineObject item in itemsToMove)
			{
				item.ShiftBy(shiftBy);
			}

			track.Sources.InsertItems((index > 0) ? index : 0, itemsToMove);
		}

		public override double ModifyObjectStart(int index, double value, double originalValue)
		{
			if (index >= this.Count)
			{
				return value;
			}

			// Moving the start moves MediaStart by the same amount, so media content stays at its
			// place on the timeline.
			if (this[index] is Video)
			{
				(this[index] as Video).MediaStart += value - originalValue;

				// Snap issue fix patch
				(this[index] as Video).RefreshThumbnail();
			}

			if (this[index] is Audio)
			{
				(this[index] as Audio).MediaStart += value - originalValue;
			}

			this[index].Start = value;

			// A start pulled back into the previous clip is not kept: the clip shifts right by the
			// intrusion, growing longer, and later sources move only past the gap after it. For a
			// previous end of 10, a clip spanning 12 to 20 dragged to 8 becomes 10 to 22, pushing
			// a next source at 21 by 1.
			if ((value < originalValue) && (index > 0) && (value < this[index - 1].Stop))
			{
				// Whether we are continuous move or we move to recreate gap between elements
				double temp = ((originalValue < this[index - 1].Stop) ? originalValue - value : this[index - 1].Stop - value);
				double shiftCount = temp - Math.Max(0, ((index < Count - 1) ? this[index + 1].Start - this[index].Stop : 0));

				this[index].ShiftBy(temp);

				if (shiftCount > 0)
				{
					ShiftBy(index + 1, shiftCount);
				}
			}

			return this[index].Start;
		}

		/// <summary>
		/// A longer clip pushes later sources by the overlap it creates, or by the full growth if
		/// it already overlapped; a shorter one pulls every later source back by the same amount,
		/// closing the gap.
		/// </summary>
		public override double ModifyObjectStopWithRightShift(int index, double value, double originalValue)
		{
			if (index >= this.Count)
			{
				return value;
			}

			this[index].Stop = value;

			if ((value > originalValue) && (index < this.Count - 1) && (value > this[index + 1].Start))
			{
				double shiftCount = (originalValue > this[index + 1].Start) ? (value - originalValue) : (value - this[index + 1].Start);

				ShiftBy(index + 1, shiftCount);
			}
			else if ((value < originalValue) && (index < this.Count - 1))
			{
				double shiftCount = value - originalValue;

				ShiftBy(index + 1, shiftCount);
			}

			return this[index].Stop;
		}

		/// <summary>
		/// Same as ModifyObjectStopWithRightShift except that shortening a clip leaves a gap
		/// instead of pulling later sources back.
		/// </summary>
		public override double ModifyObjectStop(int index, double value, double originalValue)
		{
			if (index >= this.Count)
			{
				return value;
			}

			this[index].Stop = value;

			if ((value > originalValue) && (index < this.Count - 1) && (value > this[index + 1].Start))
			{
				double shiftCount = (originalValue > this[index + 1].Start) ? (value - originalValue) : (value - this[index + 1].Start);

				ShiftBy(index + 1, shiftCount);
			}

			return this[index].Stop;
		}

		private bool AddVideoToTimeline(VideoTimeline timeline, object container)
		{
			TrackContainer trackContainer = container as TrackContainer;
			// Only a video container is accepted; any other returns false with nothing added.
			// Every source is cast to VideoClip.
			if (trackContainer.TrackType != TimelineTrack.TimelineTrackType.Video)
			{
				return false;
			}

			// Get current video track index
			int videoTrackIndex = TimelineTrack.VideoTrackIndexFromIndex(trackContainer.Index) + 1;

			// Iterate items of the source list
			int i = 0;
			int currentTrackIndex = videoTrackIndex;
			int nextTrackIndex;
			Transition transition;

			foreach (TimelineSrc source in this)
			{
				nextTrackIndex = currentTrackIndex;

				// Get in-transition
				transition = (source as VideoClip).TransitionIn;
				transition.SwapInputs = false;

				// An overlapping clip moves to the other of the two tracks, and its transition
				// goes on the upper one, with inputs swapped when the clip sits on the lower one.
				// For clips spanning 0 to 10, 8 to 20 and 18 to 30, they land on tracks v, v+1 and
				// v, and only the third transition is swapped. A clip with no overlap keeps the
				// track of the one before.
				if ((i > 0) && (source.Start < this[i - 1].Stop))
				{
					// Get next track if previous element is overlapped by another
					currentTrackIndex = (currentTrackIndex == videoTrackIndex) ? videoTrackIndex + 1 : videoTrackIndex;

					// Transition goes on the upper track
					nextTrackIndex = videoTrackIndex + 1;

					if (currentTrackIndex == videoTrackIndex)
					{
						transition.SwapInputs = true;
					}
				}

				source.AddToTimeline(timeline, currentTrackIndex);
				transition.AddToTimeline(timeline, nextTrackIndex);

				// Add audio source if present
				if ((source is Video) && ((source as Video).AudioTrack != null))
				{
					(source as Video).AudioTrack.AddToTimeline(timeline, TimelineTrack.AudioTrackIndexFromIndex(trackContainer,
						currentTrackIndex - videoTrackIndex));
				}

				i++;
			}
			
			return true;
		}

		private bool AddAudioToTimeline(VideoTimeline timeline, object container)
		{
			// Each audio source is added with the same audio track index, in list order.
			foreach (TimelineSrc source in this)
			{
				source.AddToTimeline(timeline, container);
			}

			return true;
		}
	}
}
