/*
 * Wraps an AppLicenseCore so the licence panel can read status, details and trial settings and can
 * run key activation, licence-file import and trial start. Almost every member forwards directly
 * to the core or to its Options. The LicenseChanged event hands subscriptions straight to the
 * core's own event. State turns the core's status into a screen state and adds the expiry and
 * free-tier cases.
 */
namespace SOLMEVIO.Tools.LicensingUI;

/// <summary>Full adapter over <see cref="AppLicenseCore"/>: status screen, key / licence-file activation, trial.</summary>
public sealed class AppLicenseCoreAdapter : ILicenseScreenAdapter
{
	private readonly AppLicenseCore _core;

	public AppLicenseCoreAdapter(AppLicenseCore core, LicenseScreenOptions? screen = null)
	{
		_core = core ?? throw new ArgumentNullException(nameof(core));
		// Screen falls back to a new LicenseScreenOptions, so the panel always has wording with
		// its defaults even when the caller passes none.
		Screen = screen ?? new LicenseScreenOptions();
	}

	/// <inheritdoc/>
	public event EventHandler? LicenseChanged
	{
		// Handlers attach to the core's event itself, so the core raises them, and removing a
		// handler needs the same delegate instance.
		add => _core.LicenseChanged += value;
		remove => _core.LicenseChanged -= value;
	}

	public LicenseScreenOptions Screen { get; }

	/// <inheritdoc/>
	public string ProductDisplayName => _core.DisplayName;

	/// <summary>
	/// LicensePanel.RefreshState calls this first, before it reads StatusText, State and Details,
	/// so the core's Initialize runs before each read.
	/// </summary>
	public void Refresh() => _core.Initialize();

	public string StatusText => _core.StatusText();

	/// <summary>
	/// Licensed and Trial map directly, and Invalid shows as Expired. Any other status counts as
	/// Expired only when the core has an expiry in the past and its pin was not rejected. Otherwise
	/// it is FreeTier when the options have a free-tier description, else NotLicensed. For example,
	/// an expiry of yesterday with the pin accepted gives Expired.
	/// </summary>
	public LicenseScreenState State => _core.Status switch
	{
		LicenseStatus.Licensed => LicenseScreenState.Licensed,
		LicenseStatus.Trial => LicenseScreenState.Trial,
		LicenseStatus.Invalid => LicenseScreenState.Expired,
		_ when _core.ExpiresUtc() is { } expiry && expiry < DateTimeOffset.UtcNow && !_core.IsPinRejected => LicenseScreenState.Expired,
		_ when FreeTier => LicenseScreenState.FreeTier,
		_ => LicenseScreenState.NotLicensed,
	};

	public string? ExpiryWarning => _core.ExpiryWarning();

	/// <summary>Details of the current licence, or <see langword="null"/> when its pin was rejected.</summary>
	public AppLicenseDetails? Details => _core.IsPinRejected ? null : _core.Details();

	/// <inheritdoc/>
	public bool TrialOffered => _core.Options.TrialOffered;

	/// <inheritdoc/>
	public bool CanStartTrial => _core.CanStartTrial;

	/// <inheritdoc/>
	public int TrialDays => _core.Options.TrialDays;

	/// <inheritdoc/>
	public bool FreeTier => _core.Options.FreeTierDescription is not null;

	/// <inheritdoc/>
	public bool HasPurchasedLicense => _core.Status == LicenseStatus.Licensed;

	/// <inheritdoc/>
	public string PurchaseUrl => _core.Options.PurchaseUrl ?? "";

	/// <inheritdoc/>
	public string PrivacyUrl => _core.Options.PrivacyUrl ?? "";

	/// <inheritdoc/>
	public string SupportUrl => _core.Options.SupportUrl ?? "";

	/// <inheritdoc/>
	public bool IsValidEmail(string email) => AppLicenseCore.IsValidEmail(email);

	/// <inheritdoc/>
	public Task<(bool Ok, string? Error)> ActivateAsync(string licenseKey, string email, Action<string>? progress)
		=> _core.ActivateAsync(licenseKey, email, progress);

	/// <inheritdoc/>
	public Task<(bool Ok, string? Error)> ImportAsync(string path) => _core.ImportLicenseFileAsync(path);

	/// <inheritdoc/>
	public Task<(bool Ok, string? Error)> StartTrialAsync(string email, Action<string>? progress)
		=> _core.StartTrialAsync(email, progress);
}
