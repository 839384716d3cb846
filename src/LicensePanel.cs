/*
 * Builds a WinForms licence settings panel over an ILicenseScreenAdapter. The constructor stacks
 * the status, warning, optional intro, details, optional trial group, key-and-import group, buy
 * button, message line and optional about group in a top-down flow. RefreshState re-reads the
 * adapter and repaints the status colour, warning, trial enablement and detail rows. It runs at
 * construction and after every operation. Activation, import and trial start share one path: check
 * input, optionally confirm a replace, disable the buttons, await the adapter, then Finish
 * re-enables, refreshes, shows the result and raises LicenseChanged on success.
 */
using System.ComponentModel;
using System.Diagnostics;
using SOLMEVIO.Tools.WinFormsKit;

namespace SOLMEVIO.Tools.LicensingUI;

/// <summary>
/// The shared License settings panel: status, trial, activation by key or licence file, details
/// and the trust links.
/// </summary>
public sealed class LicensePanel : UserControl
{
	private readonly ILicenseScreenAdapter _license;
	private readonly FlowLayoutPanel _body;
	/// <summary>
	/// Null when the adapter offers no trial; the trial button and e-mail box still exist and are
	/// toggled, but are never added to the panel.
	/// </summary>
	private readonly GroupBox? _trialGroup;

	/// <summary>Opens a trust link / the purchase page.</summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Action<string> OpenUrl { get; set; } = DefaultOpenUrl;

	/// <summary>Raised after a successful activation, import or trial start.</summary>
	public event EventHandler? LicenseChanged;

	/// <summary>
	/// A width cap of 520 with height 0 leaves the height unlimited, so AutoSize wraps long text
	/// onto more lines instead of widening the panel.
	/// </summary>
	private readonly Label _status = new() { Name = "Status", AutoSize = true, MaximumSize = new Size(520, 0) };
	private readonly Label _warning = new() { Name = "Warning", AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(0, 4, 0, 0) };
	private readonly Label _message = new() { Name = "Message", AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(0, 8, 0, 0) };
	private readonly TextBox _trialEmail = new() { Name = "TrialEmail", Width = 300 };
	private readonly TextBox _key = new() { Name = "LicenseKey", Width = 300 };
	private readonly TextBox _email = new() { Name = "PurchaseEmail", Width = 300 };
	private readonly Button _activate = new() { Name = "Activate", Text = "Activate", AutoSize = true };
	private readonly Button _import = new() { Name = "Import", Text = "Import license file...", AutoSize = true };
	private readonly Button _trial = new() { Name = "StartTrial", AutoSize = true };
	private readonly Button _buy = new() { Name = "Buy", Text = "Buy a license...", AutoSize = true, Margin = new Padding(0, 6, 0, 0) };
	/// <summary>
	/// Row adds each caption before its value and gives no cell positions, so the two columns fill
	/// pairwise, one licence field per row.
	/// </summary>
	private readonly TableLayoutPanel _detailRows = new()
	{
		Name = "DetailRows",
		AutoSize = true,
		ColumnCount = 2,
		Dock = DockStyle.Fill
	};
	private readonly GroupBox _details = new()
	{
		Name = "Details",
		Text = "Your license",
		AutoSize = true,
		Width = 500,
		MinimumSize = new Size(480, 0),
		Padding = new Padding(10),
		Margin = new Padding(0, 10, 0, 0)
	};

	public LicensePanel(ILicenseScreenAdapter license)
	{
		_license = license ?? throw new ArgumentNullException(nameof(license));
		var screen = license.Screen;
		var product = license.ProductDisplayName;
		var days = license.TrialDays;

		AutoScroll = true;
		Padding = new Padding(12);

		// The bold status font is built from the panel's font; OnFontChanged later replaces it and
		// disposes the old one.
		_status.Font = new Font(Font, FontStyle.Bold);
		ThemeApplier.SetRole(_warning, TextRole.Warning);
		ThemeApplier.SetRole(_message, TextRole.Success);

		_detailRows.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		_detailRows.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		_details.Controls.Add(_detailRows);
		// When details are switched off, the group stays hidden and RefreshState never fills it.
		_details.Visible = screen.ShowLicenseDetails;

		_body = new FlowLayoutPanel
		{
			Name = "Body",
			Dock = DockStyle.Top,
			FlowDirection = FlowDirection.TopDown,
			WrapContents = false,
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink
		};

		_body.Controls.Add(_status);
		_body.Controls.Add(_warning);
		// Intro passes itself as the no-days fallback. With TrialDays 0, a text containing {days}
		// is shown unsubstituted instead of being replaced.
		if (!string.IsNullOrWhiteSpace(screen.Intro))
			_body.Controls.Add(Note(LicenseScreenOptions.Fill(screen.Intro, product, days, screen.Intro), new Padding(0, 6, 0, 0), "Intro"));
		_body.Controls.Add(_details);

		if (license.TrialOffered)
		{
			// The button and title have fixed fallbacks: the default "Start free {days}-day trial"
			// becomes "Start free 14-day trial" at 14 days and "Start free trial" at 0.
			_trial.Text = LicenseScreenOptions.Fill(screen.TrialButton, product, days, "Start free trial");
			var trialNote = Note(LicenseScreenOptions.Fill(screen.TrialNote, product, days, screen.TrialNote), new Padding(0, 2, 0, 6), "TrialNote");
			_trialGroup = Group(LicenseScreenOptions.Fill(screen.TrialTitle, product, days, "Try it free"), "TrialGroup",
				Fields(("Your email", _trialEmail)), trialNote, _trial);
			_trialGroup.Margin = new Padding(0, 10, 0, 6);
			_body.Controls.Add(_trialGroup);
		}

		var keyControls = new List<Control>
		{
			Fields(("License key", _key), ("Email used to purchase", _email)),
			_activate
		};
		if (!string.IsNullOrWhiteSpace(screen.MachineNote))
			keyControls.Add(Note(LicenseScreenOptions.Fill(screen.MachineNote, product, days, screen.MachineNote), new Padding(0, 6, 0, 2), "MachineNote"));
		keyControls.Add(Note(LicenseScreenOptions.Fill(screen.OfflineNote, product, days, screen.OfflineNote), new Padding(0, 6, 0, 2), "OfflineNote"));
		keyControls.Add(_import);

		var keyGroup = Group("Have a license key?", "KeyGroup", keyControls.ToArray());
		// After a trial group, which has a bottom margin of 6, the key group adds no top margin;
		// otherwise it takes 10 like the other groups.
		keyGroup.Margin = new Padding(0, license.TrialOffered ? 0 : 10, 0, 0);
		_body.Controls.Add(keyGroup);

		// The adapter returns an empty string when there is no purchase page, so the buy button is
		// left out.
		if (license.PurchaseUrl.Length > 0)
			_body.Controls.Add(_buy);

		_body.Controls.Add(_message);

		var about = BuildAbout(screen, product, days);
		if (about is not null)
			_body.Controls.Add(about);

		Controls.Add(_body);

		// These are async void lambdas; after each await they resume on the UI thread, so the
		// later control updates run there.
		_activate.Click += async (_, _) => await ActivateAsync();
		_trial.Click += async (_, _) => await StartTrialAsync();
		_import.Click += async (_, _) => await ImportAsync();
		_buy.Click += (_, _) => Open(_license.PurchaseUrl);

		// Fills the status and details before the panel is first shown.
		RefreshState();
	}

	protected override void OnFontChanged(EventArgs e)
	{
		base.OnFontChanged(e);
		// The new bold font is built before the old one is disposed, so the status label never
		// holds a disposed font.
		var oldStatusFont = _status.Font;
		_status.Font = new Font(Font, FontStyle.Bold);
		oldStatusFont.Dispose();
	}

	private GroupBox? BuildAbout(LicenseScreenOptions screen, string product, int days)
	{
		var links = new FlowLayoutPanel
		{
			Name = "Links",
			AutoSize = true,
			FlowDirection = FlowDirection.LeftToRight,
			WrapContents = false
		};
		// The right margin of 16 spaces the privacy link from the Support link that may follow it.
		if (_license.PrivacyUrl.Length > 0)
			links.Controls.Add(Link("Privacy policy", _license.PrivacyUrl, new Padding(0, 2, 16, 2)));
		if (_license.SupportUrl.Length > 0)
			links.Controls.Add(Link("Support", _license.SupportUrl, new Padding(0, 2, 0, 2)));

		var rows = new List<Control>();
		if (links.Controls.Count > 0)
			rows.Add(links);
		if (!string.IsNullOrWhiteSpace(screen.Disclosure))
			rows.Add(Note(LicenseScreenOptions.Fill(screen.Disclosure, product, days, screen.Disclosure), new Padding(0, 2, 0, 6), "Disclosure"));
		// With no links and no disclosure, the about group is omitted entirely.
		if (rows.Count == 0)
			return null;

		var box = Group("About and privacy", "AboutGroup", rows.ToArray());
		box.Margin = new Padding(0, 10, 0, 0);
		return box;
	}

	private LinkLabel Link(string text, string url, Padding margin)
	{
		var link = new LinkLabel { Text = text, AutoSize = true, Margin = margin };
		// Each link captures its own URL.
		link.LinkClicked += (_, _) => Open(url);
		return link;
	}

	private void Open(string url)
	{
		try
		{
			OpenUrl(url);
		}
		catch (Exception ex)
		{
			// Any exception from OpenUrl, such as having no handler for the link, appears as a
			// warning box titled with the product name instead of escaping the click handler.
			MessageBox.Show(FindForm(), ex.Message, _license.ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	/// <summary>
	/// UseShellExecute is needed for Process.Start to open a URL with the default handler rather
	/// than treat it as an executable path.
	/// </summary>
	private static void DefaultOpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

	private static Label Note(string text, Padding margin, string name)
	{
		var note = new Label { Name = name, Text = text, AutoSize = true, MaximumSize = new Size(450, 0), Margin = margin };
		ThemeApplier.SetRole(note, TextRole.Muted);
		return note;
	}

	private static GroupBox Group(string title, string name, params Control[] children)
	{
		var inner = new FlowLayoutPanel
		{
			FlowDirection = FlowDirection.TopDown,
			AutoSize = true,
			Dock = DockStyle.Fill,
			WrapContents = false
		};
		// The children stack top-down in the order they were passed.
		inner.Controls.AddRange(children);
		var box = new GroupBox
		{
			Name = name,
			Text = title,
			AutoSize = true,
			Width = 500,
			MinimumSize = new Size(480, 0),
			Padding = new Padding(10)
		};
		box.Controls.Add(inner);
		return box;
	}

	/// <summary>
	/// Each tuple becomes one row, with its caption in column 0 and its box in column 1; two tuples
	/// give RowCount 2.
	/// </summary>
	private static TableLayoutPanel Fields(params (string Label, TextBox Box)[] rows)
	{
		var layout = new TableLayoutPanel
		{
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink,
			ColumnCount = 2,
			RowCount = rows.Length,
			Margin = new Padding(0, 3, 0, 3)
		};
		layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		for (var i = 0; i < rows.Length; i++)
		{
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.Controls.Add(new Label
			{
				Text = rows[i].Label,
				AutoSize = true,
				Anchor = AnchorStyles.Left,
				Margin = new Padding(0, 3, 12, 3)
			}, 0, i);
			rows[i].Box.Margin = new Padding(0, 3, 0, 3);
			layout.Controls.Add(rows[i].Box, 1, i);
		}
		return layout;
	}

	/// <summary>Rebuilds the status, the expiry warning, the warning colour and the details block.</summary>
	public void RefreshState()
	{
		// Refresh must come first, because the properties read below report the adapter's state at
		// that time.
		_license.Refresh();
		_status.Text = _license.StatusText;
		// Trial and Licensed get the success colour, FreeTier the normal colour, and NotLicensed
		// and Expired the error colour.
		ThemeApplier.SetRole(_status, _license.State is LicenseScreenState.Trial or LicenseScreenState.Licensed
			? TextRole.Success
			: _license.State == LicenseScreenState.FreeTier ? TextRole.Normal : TextRole.Error);
		var warning = _license.ExpiryWarning;
		_warning.Text = warning ?? "";
		// A null or empty warning hides the label, so it takes no space.
		_warning.Visible = !string.IsNullOrEmpty(warning);
		SetTrialEnabled(_license.CanStartTrial);
		if (_license.Screen.ShowLicenseDetails)
			ShowDetails();
	}

	private void ShowDetails()
	{
		_detailRows.SuspendLayout();
		// The controls are copied to a list first so the collection is not changed while it is
		// enumerated; the removed labels are disposed.
		foreach (var control in _detailRows.Controls.Cast<Control>().ToList())
		{
			_detailRows.Controls.Remove(control);
			control.Dispose();
		}
		// Clearing the row styles and count makes the rebuilt rows start again from the first row.
		_detailRows.RowStyles.Clear();
		_detailRows.RowCount = 0;

		var state = _license.State;
		var details = _license.Details;
		var expired = state == LicenseScreenState.Expired;

		// Full details are shown only when details exist and the state is Trial, Licensed or
		// Expired; every other case shows just a status and a computer row.
		if (details is not null &&
			(state is LicenseScreenState.Trial or LicenseScreenState.Licensed || expired))
		{
			Row("Application", details.Application);
			Row("Licensed to", details.LicensedTo);
			// Blank parts are dropped: a customer "A" and type "B" give "A / B", and a blank
			// customer with type "B" gives "B".
			Row("Type", string.Join(" / ", new[] { details.Customer, details.Type }.Where(s => !string.IsNullOrWhiteSpace(s))));
			// Dates show in local time as a short date; a null date yields a null value, which Row
			// skips.
			Row("Issued", details.Issued?.ToLocalTime().ToString("d"));
			Row("Expires", details.Expires?.ToLocalTime().ToString("d"));
			Row("Status", expired ? "Expired" : state == LicenseScreenState.Trial ? "Trial" : "Active");
			Row("Computer", details.Computer);
			Row("Version", details.AppVersion);
		}
		else
		{
			Row("Status", state switch
			{
				LicenseScreenState.Trial => "Trial",
				LicenseScreenState.Licensed => "Active",
				LicenseScreenState.Expired => "Expired",
				LicenseScreenState.FreeTier => "No license on this computer (free edition)",
				_ => "No license on this computer"
			});
			// Falls back to the adapter's ComputerName, which by default is the machine name.
			Row("Computer", details?.Computer ?? _license.ComputerName);
		}

		_detailRows.ResumeLayout();
	}

	/// <summary>Adds a caption / value row to the details block; blank values are skipped.</summary>
	private void Row(string caption, string? value)
	{
		// Blank values add nothing, so the table has no empty rows.
		if (string.IsNullOrWhiteSpace(value))
			return;

		_detailRows.RowStyles.Add(new RowStyle(SizeType.AutoSize));
		var captionLabel = new Label { Text = caption, AutoSize = true, Margin = new Padding(0, 2, 16, 2) };
		_detailRows.Controls.Add(captionLabel);
		ThemeApplier.SetRole(captionLabel, TextRole.Muted);
		_detailRows.Controls.Add(new Label { Text = value, AutoSize = true, MaximumSize = new Size(320, 0), Margin = new Padding(0, 2, 0, 2) });
	}

	private void SetTrialEnabled(bool enabled)
	{
		_trial.Enabled = enabled;
		_trialEmail.Enabled = enabled;
	}

	private void SetBusy(bool busy)
	{
		_activate.Enabled = !busy;
		_import.Enabled = !busy;
		// The trial controls come back only when not busy and the adapter still allows a trial.
		SetTrialEnabled(!busy && _license.CanStartTrial);
		_buy.Enabled = !busy;
		UseWaitCursor = busy;
	}

	private void ShowMessage(string text, bool ok)
	{
		_message.Text = text;
		ThemeApplier.SetRole(_message, ok ? TextRole.Success : TextRole.Error);
	}

	private bool ConfirmReplace()
	{
		// The dialog appears only when the option is on and a paid licence exists; otherwise the
		// operation goes ahead without asking.
		if (!_license.Screen.ConfirmBeforeReplacingLicense || !_license.HasPurchasedLicense)
			return true;
		// The second button, No, is the default, so pressing Enter keeps the existing licence.
		return MessageBox.Show(FindForm(),
			$"This computer already has a purchased license ({_license.StatusText}).{Environment.NewLine}{Environment.NewLine}" +
			"A new key or license file replaces it on this computer. Continue?",
			_license.ProductDisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
	}

	private void Finish(bool ok, string? error, string success)
	{
		SetBusy(false);
		// RefreshState runs after SetBusy(false), so the trial controls end up on the refreshed
		// CanStartTrial value.
		RefreshState();
		// Treats error as set whenever ok is false.
		ShowMessage(ok ? success : error!, ok);
		// The panel's own event is raised only on success.
		if (ok)
			LicenseChanged?.Invoke(this, EventArgs.Empty);
	}

	private async Task ActivateAsync()
	{
		var key = _key.Text.Trim();
		var email = _email.Text.Trim();
		// Both fields are required after trimming; unlike the trial path, the e-mail format is not
		// checked here.
		if (key.Length == 0 || email.Length == 0)
		{
			ShowMessage("Enter both the license key and the email address you purchased with.", false);
			return;
		}
		// The confirmation comes before the busy state, so cancelling leaves the UI untouched.
		if (!ConfirmReplace())
			return;

		SetBusy(true);
		ShowMessage("Contacting the licensing server...", true);
		// Each progress step replaces the message line in the success colour.
		var (ok, error) = await _license.ActivateAsync(key, email, progress: text => ShowMessage(text, true));
		Finish(ok, error, _license.Screen.ActivatedMessage);
	}

	private async Task ImportAsync()
	{
		using var dialog = new OpenFileDialog
		{
			Title = "Import license file",
			Filter = "License files (*.lic)|*.lic|All files (*.*)|*.*"
		};
		// Cancelling the dialog does nothing.
		if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
			return;
		await ImportFileAsync(dialog.FileName);
	}

	/// <summary>Imports the given licence file, with the usual replace-confirmation and a busy UI.</summary>
	public async Task ImportFileAsync(string path)
	{
		if (!ConfirmReplace())
			return;

		SetBusy(true);
		var (ok, error) = await _license.ImportAsync(path);
		Finish(ok, error, _license.Screen.ImportedMessage);
	}

	private async Task StartTrialAsync()
	{
		var email = _trialEmail.Text.Trim();
		// An invalid address stops here and puts the focus back in the e-mail box.
		if (!_license.IsValidEmail(email))
		{
			ShowMessage("Enter a valid email address to start your free trial.", false);
			_trialEmail.Focus();
			return;
		}

		SetBusy(true);
		ShowMessage("Contacting the licensing server...", true);
		var (ok, error) = await _license.StartTrialAsync(email, progress: text => ShowMessage(text, true));
		Finish(ok, error, _license.Screen.TrialStartedMessage);
	}
}
