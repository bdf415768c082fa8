/*
 * Base for waits that check a condition on every tick until it succeeds, fails or runs past a time
 * limit. Tick starts the clock on its first call and enforces the limit. It hands the actual check
 * to the subclass's Evaluate.
 */
using System;
using G;
using Support;

namespace Automation
{
	public abstract class TimedWait
	{
		private const float MAX_DURATION_MANUAL = 0f;

		public bool PassOnTimeout;

		public string Label;

		protected readonly Type TargetType;

		protected float StartTime = -1f;

		protected float TimeoutSeconds;

		protected abstract void Evaluate(out bool success, out bool failed, PollContext param);

		protected TimedWait(Type type, float maxTaskDurationInSeconds, string label = "")
		{
			TargetType = type;
			TimeoutSeconds = maxTaskDurationInSeconds;
			Label = label;
		}

		/// <summary>
		/// Returns the first object of TargetType only when it is a State that is active,
		/// initialized and not finished; otherwise it returns null.
		/// </summary>
		protected State FindTarget()
		{
			State state = UnityEngine.Object.FindObjectOfType(TargetType) as State;
			if (state != null && state.IsActive() && state.IsInitialized() && !state.IsFinished())
			{
				return state;
			}
			return null;
		}

		public void Tick(out bool success, out bool failed, PollContext param)
		{
			// -1 marks a wait that has not started. The first Tick records the time and then
			// evaluates at once, because the elapsed time is 0. StartTime is protected, so only a
			// subclass can restart the clock.
			if (StartTime == -1f)
			{
				StartTime = PlatformHelper.GetTime();
			}
			else if (PlatformHelper.GetTime() - StartTime > TimeoutSeconds)
			{
				// With a timeout of 5 and a start at 10.0, a tick at 15.2 gives 5.2 > 5 and ends
				// the wait, as a pass when PassOnTimeout is set and otherwise as a logged failure.
				if (PassOnTimeout)
				{
					failed = false;
					success = true;
					return;
				}
				PlatformHelper.LogError("Maximum time of " + TimeoutSeconds + " seconds has been reached for " + this + " - aborting!");
				failed = true;
				success = false;
				return;
			}
			if (PlatformHelper.GetTime() - StartTime >= 0f)
			{
				Evaluate(out success, out failed, param);
			}
			else
			{
				success = failed = false;
			}
			// An abort requested during a test run forces failure even when Evaluate reported
			// success.
			if (PlatformHelper.IsTestRun && PlatformHelper.IsAbortRequested())
			{
				failed = true;
			}
		}
	}
}
