/*
 * Decides availability by running one WMI query built from two string-table entries, and Define
 * stores whether it succeeded in isAvailable.
 */
using System;
using System.Management;

namespace InstInterface.Requirements
{
	public class WMIRequirement : ProductRequirement
	{
		public override string Name => StringTable.GetString(9802);

		public override void Define()
		{
			isAvailable = IsQueryAvailable(StringTable.GetString(9910));
		}

		private bool IsQueryAvailable(string target)
		{
			try
			{
				// Success only means the searcher was built and Get threw nothing; results are
				// never examined, and any exception is logged as a warning.
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringTable.GetString(9934) + target))
				using (ManagementObjectCollection collection = searcher.Get())
					collection.ToString();
			}
			catch (Exception ex)
			{
				Logger.Write(StringTable.GetString(7052) + Name + StringTable.GetString(7102) + ex, Logger.MessageStatus.Warning);
				return false;
			}
			return true;
		}
	}
}
