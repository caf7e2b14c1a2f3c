using System;
using System.Management;

namespace InstInterface.Requirements
{
	public class WMIRequirement : ProductRequirement
	{
		public override string Name => zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(9802);

		public override void Define()
		{
			isAvailable = IsQueryAvailable(zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(9910));
		}

		private bool IsQueryAvailable(string target)
		{
			try
			{
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(9934) + target))
				using (ManagementObjectCollection collection = searcher.Get())
					collection.ToString();
			}
			catch (Exception ex)
			{
				Logger.Write(zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(7052) + Name + zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(7102) + ex, Logger.MessageStatus.Warning);
				return false;
			}
			return true;
		}
	}
}
