/*
 * Times an animation from Utils.GetTicks. Start records the current tick and sets Running. Each
 * Update recomputes Counter from the elapsed time until Duration is exceeded, then Reset stops it
 * and returns false.
 */
using SteinkraftXNA.Framework;

namespace SteinkraftXNA.Rendering
{
	public class Animation
	{
		public readonly long Duration;

		public float Counter;
		public long Lticks;
		public bool Running;

		public Animation(long duration)
		{
			Duration = duration;
			Reset();
		}

		public void Reset()
		{
			Lticks = Utils.GetTicks();
			Running = false;
			Counter = 0;
		}

		public void Start()
		{
			Reset();
			Running = true;
		}

		public bool Update()
		{
			if (!Running) return false;
			long currTicks = Utils.GetTicks();
			if (currTicks - Lticks <= Duration)
			{
				// For example, 500 elapsed gives Counter 3.
				Counter = (currTicks - Lticks)*0.006f; // convert milliseconds into animation's unit
				return true;
			}
			Reset();
			return false;
		}
	}
}
