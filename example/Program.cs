namespace SOLMEVIO.Tools.LicensingUI.Example;

/// <summary>The host program's part: the licensing core, its adapter and the panel in a Form.</summary>
internal static class Program
{
	[STAThread]
	private static void Main()
	{
		var core = new AppLicenseCore("Example Product", new AppLicenseCoreOptions
		{
			TrialOffered = true,
			TrialDays = 14,
			PurchaseUrl = "https://example.com/buy",
			PrivacyUrl = "https://example.com/privacy",
			SupportUrl = "https://example.com/support"
		});
		var adapter = new AppLicenseCoreAdapter(core, new LicenseScreenOptions
		{
			Intro = "{product} needs a license. Start a {days}-day trial or activate the key you bought.",
			Disclosure = "{product} sends your email and this computer's name to the licensing server, and nothing else."
		});
		var panel = new LicensePanel(adapter) { Dock = DockStyle.Fill };
		// The core tells when its licence changes; the panel then shows the new state.
		adapter.LicenseChanged += (_, _) => panel.RefreshState();

		Application.EnableVisualStyles();
		using var form = new Form { Text = "License - Example Product", ClientSize = new Size(560, 720) };
		form.Controls.Add(panel);
		Application.Run(form);
	}
}
