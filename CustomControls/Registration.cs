using System;
using Microsoft.Win32;

using MiveLinDomain.Database;

namespace CustomControls
{
	/// <summary>
	/// The trial state of this copy. The first-run date is kept outside the database, under the
	/// program's registry key, so a new database does not start a new trial; the first run writes
	/// it. The trial ends TRIAL_DAYS after that date.
	/// </summary>
	public class Registration
	{
		public const int STATUS_TRIAL = 1;
		public const int STATUS_TRIALEXPIRED = 2;
		public const int TRIAL_DAYS = 30;

		private const string KEY = "Software\\LanneNo\\MiveLin";
		private const string FIRSTRUN = "firstrun.date";

		private DateTime firstRunDate;

		public Registration()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY);
			string text = key.GetValue(FIRSTRUN) as string;
			if (text == null)
			{
				firstRunDate = DateTime.Now.Date;
				key.SetValue(FIRSTRUN, DateTool.format(firstRunDate));
			}
			else
				firstRunDate = DateTool.parse(text);
			key.Close();
		}

		public DateTime FirstRunDate
		{
			get { return firstRunDate; }
		}

		public int Status
		{
			get { return DateTime.Now >= firstRunDate.AddDays(TRIAL_DAYS) ? STATUS_TRIALEXPIRED : STATUS_TRIAL; }
		}
	}
}
