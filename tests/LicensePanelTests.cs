/*
 * Drives the licence panel through its adapter and the core exactly as the example program joins
 * them, checking what the user sees: the status label and detail rows before and after a licence
 * arrives, the screen state chosen for each core case, the trial wording, parts left out by
 * switches, and the activate, trial, import and buy actions. The core refuses every server call,
 * so each action test expects the core's own refusal text. Licences come only from PutLicense,
 * followed by RefreshState or the LicenseChanged event.
 */
using Xunit;

namespace SOLMEVIO.Tools.LicensingUI.Tests;

/// <summary>The jobs, run through the panel over the adapter over the stand-in core, as the example joins them.</summary>
public sealed class LicensePanelTests : IDisposable
{
	private const string Email = "ada@example.com";
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own form, and Dispose
	/// closes it.
	/// </summary>
	private readonly Form _form = new();

	public void Dispose() => _form.Dispose();

	/// <summary>
	/// Each call adds another panel to the same form. That is why lookups search one panel's
	/// controls rather than the whole form.
	/// </summary>
	private (AppLicenseCore Core, AppLicenseCoreAdapter Adapter, LicensePanel Panel) Build(AppLicenseCoreOptions? options = null, LicenseScreenOptions? screen = null)
	{
		var core = new AppLicenseCore("Demo", options ?? new AppLicenseCoreOptions { TrialOffered = true, TrialDays = 14, PurchaseUrl = "https://example.com/buy" });
		var adapter = new AppLicenseCoreAdapter(core, screen);
		var panel = new LicensePanel(adapter);
		_form.Controls.Add(panel);
		_form.Show();
		return (core, adapter, panel);
	}

	/// <summary>
	/// Single makes a lookup fail if a name is missing or appears twice inside the panel.
	/// </summary>
	private static T Find<T>(Control panel, string name) where T : Control => (T)panel.Controls.Find(name, true).Single();

	/// <summary>
	/// Children come back in layout order, so the texts alternate between each row's label and its
	/// value.
	/// </summary>
	private static string[] Rows(Control panel) => Find<TableLayoutPanel>(panel, "DetailRows").Controls.Cast<Control>().Select(c => c.Text).ToArray();

	[Fact]
	public void StatusScreenShowsTheCoresStatusThenTheLicenceAfterRefresh()
	{
		var (core, _, panel) = Build();
		var status = Find<Label>(panel, "Status");
		Assert.Equal(core.StatusText(), status.Text);
		Assert.True(status.Font.Bold);
		Assert.Equal(Color.Red, status.ForeColor);
		Assert.False(Find<Label>(panel, "Warning").Visible);
		Assert.Equal(new[] { "Status", "No license on this computer", "Computer", Environment.MachineName }, Rows(panel));

		// DaysLeft takes the ceiling of just under three days, which is 3. That falls in
		// ExpiryWarning's 1 to 7 range, so the warning label must appear.
		var expires = DateTimeOffset.UtcNow.AddDays(3);
		core.PutLicense(LicenseStatus.Licensed, new AppLicenseDetails { Application = "Demo", LicensedTo = "Ada", Expires = expires, Computer = "PC1" });
		panel.RefreshState();
		Assert.Equal(core.StatusText(), status.Text);
		Assert.Equal(Color.Green, status.ForeColor);
		Assert.Equal(core.ExpiryWarning(), Find<Label>(panel, "Warning").Text);
		Assert.True(Find<Label>(panel, "Warning").Visible);
		Assert.Equal(new[] { "Application", "Demo", "Licensed to", "Ada", "Expires", expires.ToLocalTime().ToString("d"), "Status", "Active", "Computer", "PC1" }, Rows(panel));
	}

	[Theory]
	[InlineData(LicenseStatus.Licensed, 30, false, null, LicenseScreenState.Licensed, "Green", "Active")]
	[InlineData(LicenseStatus.Trial, 10, false, null, LicenseScreenState.Trial, "Green", "Trial")]
	[InlineData(LicenseStatus.Invalid, 30, true, null, LicenseScreenState.Expired, "Red", "Expired")]
	[InlineData(LicenseStatus.Licensed, -1, false, "Free edition", LicenseScreenState.Expired, "Red", "Expired")]
	[InlineData(LicenseStatus.Licensed, -1, true, null, LicenseScreenState.NotLicensed, "Red", "No license on this computer")]
	[InlineData(LicenseStatus.None, 30, false, "Free edition", LicenseScreenState.FreeTier, "ControlText", "No license on this computer (free edition)")]
	public void StateTakesTheCoresArmsInOrder(LicenseStatus held, int expiresInDays, bool pinRejected, string? freeTier, LicenseScreenState state, string colour, string statusRow)
	{
		// The core's Initialize drops an expired or pin-rejected Licensed or Trial licence to
		// None. Invalid stays as it is. For example, Licensed expiring a day ago gives None, and
		// StatusText then reports the licence as no longer valid. The expected rows show a
		// rejected pin taking priority over expiry and leading to NotLicensed.
		var (core, adapter, panel) = Build(new AppLicenseCoreOptions { FreeTierDescription = freeTier });
		core.PutLicense(held, new AppLicenseDetails { Expires = DateTimeOffset.UtcNow.AddDays(expiresInDays) }, pinRejected);
		panel.RefreshState();
		Assert.Equal(state, adapter.State);
		// The details must be hidden exactly when the pin was rejected.
		Assert.Equal(pinRejected, adapter.Details is null);
		Assert.Equal(colour, Find<Label>(panel, "Status").ForeColor.Name);
		var rows = Rows(panel);
		Assert.Equal(statusRow, rows[Array.IndexOf(rows, "Status") + 1]);
	}

	[Theory]
	[InlineData(14, "Try it free for 14 days", "Start free 14-day trial", "Demo: 14-day trial")]
	[InlineData(0, "Try it free", "Start free trial", "{product}: {days}-day trial")]
	public void TrialWordingFillsProductAndDaysOrFallsBack(int days, string title, string button, string intro)
	{
		// With zero days, the wording falls back to the versions without days. The intro is
		// expected to keep both placeholders unfilled.
		var (_, _, panel) = Build(new AppLicenseCoreOptions { TrialOffered = true, TrialDays = days }, new LicenseScreenOptions { Intro = "{product}: {days}-day trial" });
		Assert.Equal(title, Find<GroupBox>(panel, "TrialGroup").Text);
		Assert.Equal(button, Find<Button>(panel, "StartTrial").Text);
		Assert.Equal(intro, Find<Label>(panel, "Intro").Text);
		Assert.Contains("about Demo -", Find<Label>(panel, "TrialNote").Text);
	}

	[Fact]
	public void SwitchesAndMissingUrlsLeaveTheirPartsOut()
	{
		// Empty options offer no trial and no URLs. An empty MachineNote must also leave its label
		// out.
		var (_, _, bare) = Build(new AppLicenseCoreOptions(), new LicenseScreenOptions { ShowLicenseDetails = false, MachineNote = "" });
		foreach (var name in new[] { "Intro", "TrialGroup", "MachineNote", "Buy", "AboutGroup" })
			Assert.Empty(bare.Controls.Find(name, true));
		Assert.False(Find<GroupBox>(bare, "Details").Visible);

		var (_, _, full) = Build(new AppLicenseCoreOptions { SupportUrl = "https://example.com/support" }, new LicenseScreenOptions { Disclosure = "Sends {product} nothing." });
		Assert.Equal("Sends Demo nothing.", Find<Label>(full, "Disclosure").Text);
		Assert.Single(full.Controls.Find("MachineNote", true));
		Assert.Single(Find<GroupBox>(full, "AboutGroup").Controls.Find("Links", true));
	}

	[Fact]
	public async Task ActivateAsksForBothFieldsThenShowsProgressAndTheCoresAnswer()
	{
		var (core, _, panel) = Build();
		var message = Find<Label>(panel, "Message");
		var shown = new List<string>();
		message.TextChanged += (_, _) => shown.Add(message.Text);
		Find<TextBox>(panel, "LicenseKey").Text = "KEY-1";
		Find<Button>(panel, "Activate").PerformClick();
		Find<TextBox>(panel, "PurchaseEmail").Text = Email;
		Find<Button>(panel, "Activate").PerformClick();

		var expected = new List<string> { "Enter both the license key and the email address you purchased with.", "Contacting the licensing server..." };
		// Calling the core again with expected.Add as the progress callback appends the core's own
		// progress lines and its refusal. This ties the expected sequence to the core's wording
		// rather than hard-coded text.
		var (_, error) = await core.ActivateAsync("KEY-1", Email, expected.Add);
		expected.Add(error!);
		Assert.Equal(expected, shown);
		Assert.Equal(Color.Red, message.ForeColor);
	}

	[Fact]
	public async Task ImportShowsTheCoresErrorNamingAnUnreadableFile()
	{
		var (_, _, panel) = Build();
		// The GUID in the name makes sure the file does not exist. ReadAllBytes then throws an
		// IOException, and the core's message names the path.
		var path = Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid()}.lic");
		await panel.ImportFileAsync(path);
		var message = Find<Label>(panel, "Message");
		Assert.Contains(path, message.Text);
		Assert.Equal(Color.Red, message.ForeColor);
	}

	[Fact]
	public async Task TrialChecksTheEmailThenShowsTheCoresAnswerAndIsOffWhenNoTrialCanStart()
	{
		var (core, _, panel) = Build();
		var message = Find<Label>(panel, "Message");
		var email = Find<TextBox>(panel, "TrialEmail");
		var start = Find<Button>(panel, "StartTrial");
		// This address has no dot in its domain part, so IsValidEmail rejects it, and focus is
		// expected to move back to the field.
		email.Text = "ada@example";
		start.Focus();
		start.PerformClick();
		Assert.Equal("Enter a valid email address to start your free trial.", message.Text);
		Assert.True(email.Focused);

		// IsValidEmail rejects any whitespace, so reaching the core's answer here means the
		// surrounding spaces are expected to be trimmed first.
		email.Text = $" {Email} ";
		start.PerformClick();
		Assert.Equal((await core.StartTrialAsync(Email, null)).Error, message.Text);

		// A held trial makes CanStartTrial false, which should disable the trial controls.
		core.PutLicense(LicenseStatus.Trial, new AppLicenseDetails { Expires = DateTimeOffset.UtcNow.AddDays(10) });
		panel.RefreshState();
		Assert.False(start.Enabled);
		Assert.False(email.Enabled);
	}

	[Fact]
	public void BuyPassesThePurchaseUrlToOpenUrl()
	{
		var (_, _, panel) = Build();
		var opened = new List<string>();
		panel.OpenUrl = opened.Add;
		Find<Button>(panel, "Buy").PerformClick();
		Assert.Equal(new[] { "https://example.com/buy" }, opened);
	}

	[Fact]
	public void TheAdaptersLicenseChangedIsTheCoresAndRefreshesThePanel()
	{
		var (core, adapter, panel) = Build();
		object? sender = null;
		adapter.LicenseChanged += (s, _) =>
		{
			sender = s;
			panel.RefreshState();
		};
		core.PutLicense(LicenseStatus.Licensed, new AppLicenseDetails { LicensedTo = "Ada" });
		// The adapter is expected to pass on the core's own event, so the sender is the core
		// itself, not the adapter.
		Assert.Same(core, sender);
		Assert.Equal(core.StatusText(), Find<Label>(panel, "Status").Text);
	}
}
