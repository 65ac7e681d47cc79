/*
 * Runs a ConfigUpdater window as the application's main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace Belnelia.EnterpriseConnect.AtAdapter.Transports.IntegrationFramework.Configuration
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new ConfigUpdater());
		}
	}
}
