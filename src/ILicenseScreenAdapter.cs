namespace SOLMEVIO.Tools.LicensingUI;

/// <summary>What <see cref="LicensePanel"/> needs from a product's licensing: status, trial and activation.</summary>
public interface ILicenseScreenAdapter
{
	/// <summary>The product's display name.</summary>
	string ProductDisplayName { get; }

	/// <summary>Re-checks the current state, so <see cref="StatusText"/> and <see cref="State"/> are up to date.</summary>
	void Refresh();

	/// <summary>
	/// The status line as the app words it; read after Refresh to get the current value.
	/// </summary>
	string StatusText { get; }

	/// <summary>
	/// Drives the status colour and which detail rows are shown.
	/// </summary>
	LicenseScreenState State { get; }

	/// <summary>An extra warning line under the status, or <see langword="null"/>.</summary>
	string? ExpiryWarning { get; }

	/// <summary>The current licence's details, or <see langword="null"/> when there is none to show.</summary>
	AppLicenseDetails? Details { get; }

	/// <summary>Whether the app offers a free trial.</summary>
	bool TrialOffered { get; }

	/// <summary>Whether this machine can start a trial right now.</summary>
	bool CanStartTrial { get; }

	/// <summary>Trial length, for the "{days}" text tokens.</summary>
	int TrialDays { get; }

	/// <summary>Whether there is a free edition to settle for.</summary>
	bool FreeTier { get; }

	/// <summary>Whether a paid licence is present - gates the replace-licence confirmation.</summary>
	bool HasPurchasedLicense { get; }

	/// <summary>"Buy a license" link target; empty when unavailable.</summary>
	string PurchaseUrl { get; }

	/// <summary>Privacy-policy link target; empty when unavailable.</summary>
	string PrivacyUrl { get; }

	/// <summary>Support link target; empty when unavailable.</summary>
	string SupportUrl { get; }

	/// <summary>The per-product screen wording, with defaults.</summary>
	LicenseScreenOptions Screen { get; }

	/// <summary>Whether the app accepts this trial / signup e-mail format.</summary>
	bool IsValidEmail(string email);

	/// <summary>Activates licence key + purchase e-mail online, reporting steps through <paramref name="progress"/>.</summary>
	Task<(bool Ok, string? Error)> ActivateAsync(string licenseKey, string email, Action<string>? progress);

	/// <summary>Imports a licence file from disk (offline activation).</summary>
	Task<(bool Ok, string? Error)> ImportAsync(string path);

	/// <summary>Starts the free trial with the given e-mail, reporting steps through <paramref name="progress"/>.</summary>
	Task<(bool Ok, string? Error)> StartTrialAsync(string email, Action<string>? progress);

	/// <summary>Raised when the licence changes.</summary>
	event EventHandler? LicenseChanged;

	/// <summary>This machine's name, shown in the licence details.</summary>
	string ComputerName => Environment.MachineName;
}
