using System;

using Norrano.WmiAcpi.RAID;

namespace Norrano.Hardware.Storage.Controller.RAID
{
	/// <summary>
	/// 由GC-XM2G4(含M.2介面的SSD) 組成的 RAID0
	/// </summary>
	public class RAIDPCIeSummary : IEquatable<RAIDPCIeSummary>
	{
		public RAIDPCIeSummary()
		{
			// Title starts empty rather than null so Equals and slot-title matching never get a
			// null here.
			Title = string.Empty;
		}

		/// <summary>
		/// RAID卡標題
		/// </summary>
		public string Title { get; set; }
		
		public object Clone()
		{
			RAIDPCIeSummary target = new RAIDPCIeSummary();

			target.Title = this.Title;

			return target;
		}

		/// <summary>
		/// Is equal to another.
		/// </summary>
		/// <param name="other">Another RAID card PCIe summary.</param>
		/// <returns></returns>
		public bool Equals(RAIDPCIeSummary other)
		{
			bool result = false;

			// Titles are compared ignoring case with the invariant culture, matching how titles
			// are compared in EnableI2cSwitchBySlotEx.
			if(string.Compare(this.Title, other.Title, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
			{
				return result;
			}

			result = true;
			return result;
		}

	}

}
