/*
 * Decides whether the translator may still run. A LOC-based manager allows translating while the
 * counted lines stay under its maximum. A date-based manager also requires the current time to lie
 * between a start date and an end date, and it applies the fixed trial LOC limit. LOC is set from
 * outside, and IsAuthorized compares it with the limit on every call. Once a date-based check
 * fails, the manager refuses for the rest of its life. IsUnlimited and IsProfessional always
 * return false.
 */
using System;

namespace VBTranslatorAddin.Security
{
	/// <summary>
	/// The trial manager. A trial is limited by the lines of code (LOC) translated in a run;
	/// a prerelease build is also limited to the days between two dates. No licence key exists,
	/// so the product is never unlimited and never the Professional edition.
	/// </summary>
	public class SecurityManager
	{
		#region Types

		/// <summary>
		/// Kind of limit this manager enforces.
		/// </summary>
		public enum SecurityType
		{
			LOCBased,
			DateBased
		}

		#endregion

		#region Private member variables

		/// <summary>
		/// The LOC limit of the trial, also kept by a prerelease build.
		/// </summary>
		private const uint trialMaxLOC = 1000;

		private SecurityType type;
		private uint maxLOC;
		/// <summary>
		/// Starts at 0, so a new manager authorizes unless maxLOC is 0.
		/// </summary>
		private uint loc = 0;
		private DateTime startDate;
		private DateTime endDate;

		/// <summary>
		/// Once a prerelease has been found out of its dates it stays expired for the session.
		/// </summary>
		private bool expired = false;

		#endregion

		#region Construction

		/// <summary>
		/// A prerelease build: valid only from start up to end, within the trial LOC limit.
		/// </summary>
		public SecurityManager(DateTime start, DateTime end)
		{
			this.type = SecurityType.DateBased;
			this.startDate = start;
			this.endDate = end;
			this.maxLOC = trialMaxLOC;
		}

		/// <summary>
		/// A trial limited to maxLOC lines of code.
		/// </summary>
		public SecurityManager(UInt32 maxLOC)
		{
			this.type = SecurityType.LOCBased;
			// A maxLOC of 0 gives a manager that never authorizes, because 0 < 0 is false.
			this.maxLOC = maxLOC;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Kind of limit.
		/// </summary>
		public SecurityType Type
		{
			get { return type; }
		}

		/// <summary>
		/// The most lines of code a run may translate.
		/// </summary>
		public uint MaxLOC
		{
			get { return maxLOC; }
		}

		/// <summary>
		/// Lines of code translated so far in this run.
		/// </summary>
		public uint LOC
		{
			get { return loc; }
			set { loc = value; }
		}

		#endregion

		#region Checks

		/// <summary>
		/// True while the trial allows translating: the LOC translated so far are under the limit
		/// and, for a prerelease, today lies between its dates.
		/// </summary>
		public bool IsAuthorized()
		{
			if (type == SecurityType.DateBased)
			{
				DateTime now = DateTime.Now;
				// The bounds are inclusive; since Now includes the time of day, an endDate at
				// midnight closes the window at the very start of that day.
				if (now < startDate || now > endDate)
				{
					// The flag is never cleared, so moving the clock back into range later does
					// not authorize again.
					expired = true;
				}
				if (expired)
				{
					return false;
				}
			}
			// The comparison is strict: with a limit of 1000, a LOC of 999 passes and 1000 fails.
			return loc < maxLOC;
		}

		/// <summary>
		/// The licensed full version; there is no licence, so never.
		/// </summary>
		public bool IsUnlimited()
		{
			return false;
		}

		/// <summary>
		/// The Professional edition; there is no licence, so never.
		/// </summary>
		public bool IsProfessional()
		{
			return false;
		}

		#endregion
	}
}
