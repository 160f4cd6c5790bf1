/*
 * Turns stopwatch time into a repeating 0–1 progress value on every WPF rendered frame. Start
 * hooks PerformAnimation to CompositionTarget.Rendering, each frame reports the fraction of the
 * current stage's period, and a wrap of that fraction counts as a finished keyframe. Stages
 * advance after their repeat count, and a requested stop ends the run at the next wrap through
 * Abort.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Diagnostics;

namespace EltaTo.AMS.Landarex.UIMainSystem {

	class KeyFrameScrollAnimator {
		public event KeyframeCompleteDelegate KeyframeComplete;
		public event KeyframeProgressDelegate KeyframeProgress;
		public event AnimationCompleteDelegate AnimationComplete;


		private int _stageCount = 1;
		private int _stage;

		private double _elapsedTimeOffset;
		private Stopwatch _stopwatch = new Stopwatch();

		private long _frameCountTotal;
		private long _frameCountStage;
		private long _keyframeCount;
		private double _lastPercent;
		/// <summary>
		/// Stop only sets this; the run ends at the next keyframe wrap.
		/// </summary>
		private bool _stopRequested;

		private KeyFrameScrollAnimatorStage[] _stages;

		public int StageCount { get { return _stageCount; } }
		public int Stage { get { return _stage; } }
		public long FrameCountTotal { get { return _frameCountTotal; } }
		public long FrameCountStage { get { return _frameCountStage; } }
		public long KeyframeCount { get { return _keyframeCount; } }

		public KeyFrameScrollAnimatorStage getStage(int index) {
			if (index < 0) { return null; }
			if(index >= _stages.Count()) { return null; }
			return _stages[index];
		}
		public void setStage(int index, KeyFrameScrollAnimatorStage stage) {
			if (index < 0) { return; }
			if (index >= _stages.Count()) { return; }
			_stages[index] = stage;
		}

		private double _rampUpPercent = 0.25;

		public double RampUpPercent {
			get { return _rampUpPercent; }
			set {
				_rampUpPercent = value;
			}
		}

		private bool _running = false;
		public bool Running { get { return _running; } }

		public KeyFrameScrollAnimator() {
			_stageCount = 1;
			_stages = new KeyFrameScrollAnimatorStage[_stageCount];
			for (int i = 0; i < _stageCount; i++) {
				_stages[i] = new KeyFrameScrollAnimatorStage();
			}
		}
		public KeyFrameScrollAnimator(int stageCount) {
			_stageCount = stageCount;
			if (_stageCount < 1) { _stageCount = 1; }
			_stages = new KeyFrameScrollAnimatorStage[_stageCount];
			for (int i = 0; i < _stageCount; i++) {
				_stages[i] = new KeyFrameScrollAnimatorStage();
			}
		}

		public void Start() { Start(0); }
		/// <summary>
		/// An out-of-range stage falls back to 0; the stopwatch is reset here but started by the
		/// first rendered frame, so timing begins there.
		/// </summary>
		public void Start(int stage) {
			if(stage < 0) { stage = 0; }
			if(stage >= _stageCount) { stage = 0; }
			_stage = stage;

			_frameCountStage = 0;
			_frameCountTotal = 0;
			_keyframeCount = 0;
			_lastPercent = 0;
			_elapsedTimeOffset = 0;
			_stopRequested = false;

			_stopwatch.Reset();
			_running = true;
			CompositionTarget.Rendering += PerformAnimation;
		}

		/// <summary>
		/// Keeps the phase when moving up a stage: elapsed (in milliseconds) plus the offset equals
		/// elapsed scaled by the duration ratio, so 3000 ms into a 2 s stage becomes 1500 ms of a 1
		/// s stage, both half-way through a second period. Returns false on the last stage.
		/// </summary>
		public bool Faster() {
			if(_stage < _stages.Count() - 1) {
				KeyFrameScrollAnimatorStage srcStage = _stages[_stage];
				KeyFrameScrollAnimatorStage dstStage = _stages[_stage+1];

				double elapsedSeconds = _stopwatch.ElapsedMilliseconds;
				_elapsedTimeOffset = (elapsedSeconds / srcStage.Duration) * dstStage.Duration - elapsedSeconds;
			
				_stage++;
				return true;
			}
			return false;
		}

		public void Stop() {
			_stopRequested = true;
		}
		public void Abort() {
			CompositionTarget.Rendering -= PerformAnimation;

			if(AnimationComplete != null) {
				AnimationComplete.Invoke();
			}
			_running = false;
		}

		protected void PerformAnimation(object sender, EventArgs e) {
			if (_frameCountTotal == 0) { _stopwatch.Start(); }

			_frameCountStage++;
			_frameCountTotal++;


			// Example: 2500 ms into a 1 s stage gives periodRollover 2 and percentBase 0.5.
			double elapsed = _stopwatch.ElapsedMilliseconds + _elapsedTimeOffset;
			double period = _stages[_stage].Duration * 1000;
			int periodRollover = (int)(elapsed / period);
			double percentBase = (elapsed % period) / period;
			double percent = percentBase;
			// The factor sin(percentBase × 360°) climbs from 0 to 1 as percentBase reaches 0.25,
			// so with the default ramp 0.125 becomes about 0.088; it applies only in the first
			// period after a stopwatch restart, which includes each stage change.
			if (periodRollover == 0 && percentBase < _rampUpPercent) {
				double offset = Math.Sin(percentBase * 4 * 90 * Math.PI / 180);
				percent *= offset;
			}
			// New keyframe
			if (_lastPercent > 0 && _lastPercent > percent) {
				_keyframeCount++;

				bool stop = false;
				if (KeyframeComplete != null) {
					KeyframeComplete.Invoke(_keyframeCount, ref stop);
				}
				if (stop) { _stopRequested = true; }
				if (KeyframeProgress != null) {
					KeyframeProgress.Invoke(0);
				}
				_lastPercent = 0;

				// When a stage has a repeat count, completing its last period moves to the next
				// stage and restarts timing; passing the last stage stops the run.
				if (_stages[_stage].Frames > 0 && periodRollover >= _stages[_stage].Frames) {
					// Example: Duration 2 and Frames 3 advance at the first wrap seen with 6000 ms
					// or more elapsed.
					_stage++;
					_stopwatch.Restart();
					_frameCountStage = 0;
					if(_stage >= _stageCount) {
						_stopRequested = true;
					}
				}

				// A phase offset from Faster lasts only until this wrap; timing then restarts
				// cleanly in the new stage, counting this frame as its first.
				if (_elapsedTimeOffset != 0) {
					_elapsedTimeOffset = 0; _stopwatch.Restart(); _frameCountStage = 1;
				}


				// Abort animation
				if (_stopRequested) { Abort(); return; }
			} else {
				if (KeyframeProgress != null) {
					KeyframeProgress.Invoke(percent);
				}
				_lastPercent = percent;
			}
		}

		public delegate void AnimationCompleteDelegate();
		public delegate void KeyframeCompleteDelegate(long keyframeCount, ref bool stop);
		public delegate void KeyframeProgressDelegate(double percent);
	}

	/// <summary>
	/// Duration is the period in seconds, at least 0.0001; Frames is the number of periods before
	/// the next stage, with 0 meaning repeat until stopped.
	/// </summary>
	public class KeyFrameScrollAnimatorStage {
		private double _duration = 1;
		private int _frames = 0;

		public double Duration {
			get { return _duration; }
			set {
				_duration = value;
				if (_duration < 0.0001) { _duration = 0.0001; }
			}
		}
		public int Frames {
			get { return _frames; }
			set {
				_frames = value;
				if (_frames < 0) { _frames = 0; }
			}
		}

		public KeyFrameScrollAnimatorStage() {
		}

		public KeyFrameScrollAnimatorStage(double duration) {
			Duration = duration;
		}

		public KeyFrameScrollAnimatorStage(double duration, int frames) {
			Duration = duration;
			Frames = frames;
		}
	}
}
