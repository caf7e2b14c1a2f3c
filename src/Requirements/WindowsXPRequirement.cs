/*
 * Blocks installation when the OS major version is 5, setting a warning that includes MinVersion
 * and asking the process to stop; any other major version passes with no warning.
 */
using System;
using System.Text;

namespace InstInterface.Requirements
{
	public class WindowsXPRequirement : ProductRequirement
	{
		public override string Name => StringTable.GetString(9448);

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
				stringBuilder.AppendLine(StringTable.GetString(9520));
				stringBuilder.Append(string.Format(StringTable.GetString(9650), MinVersion));
				isAvailable = false;
				isWarning = true;
				WarningText = stringBuilder.ToString();
				BreakProccess = true;
			}
			// The outcome is logged in both branches.
			Logger.Write(StringTable.GetString(7052) + Name + StringTable.GetString(7102) + isAvailable);
		}
	}
}
