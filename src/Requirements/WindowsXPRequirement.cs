using System;
using System.Text;

namespace InstInterface.Requirements
{
	public class WindowsXPRequirement : ProductRequirement
	{
		public override string Name => zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(9448);

		public string MinVersion { get; set; }

		public override void Define()
		{
			if (Environment.OSVersion.Version.Major != 5)
			{
				isAvailable = true;
				isWarning = false;
				BreakProccess = false;
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine(zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(9520));
				stringBuilder.Append(string.Format(zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(9650), MinVersion));
				isAvailable = false;
				isWarning = true;
				WarningText = stringBuilder.ToString();
				BreakProccess = true;
			}
			Logger.Write(zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(7052) + Name + zbbeBlkZOUjskgK6X7.L1lZtLpFtsTVQoeCku.y5MUtIFQPg(7102) + isAvailable);
		}
	}
}
