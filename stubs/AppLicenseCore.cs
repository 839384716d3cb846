// Stand-in for the maker's licensing core (AppLicenseCore), which is not to be had here. It holds
// no licence at start, and its licensing server always refuses: no activation, trial or licence
// file succeeds. Only a test's own call to PutLicense puts a licence in place.
namespace SOLMEVIO.Tools;

/// <summary>The core's verdict on the held licence.</summary>
public enum LicenseStatus
{
	None,
	Trial,
	Licensed,
	Invalid
}

/// <summary>What a licence says about itself.</summary>
public sealed class AppLicenseDetails
{
	public string? Application { get; set; }
	public string? LicensedTo { get; set; }
	public string? Customer { get; set; }
	public string? Type { get; set; }
	public DateTimeOffset? Issued { get; set; }
	public DateTimeOffset? Expires { get; set; }
	public string? Computer { get; set; }
	public string? AppVersion { get; set; }
}

/// <summary>The product's licensing settings.</summary>
public sealed class AppLicenseCoreOptions
{
	public bool TrialOffered { get; set; }
	public int TrialDays { get; set; }
	/// <summary>The free edition's description, or null when there is no free edition.</summary>
	public string? FreeTierDescription { get; set; }
	public string? PurchaseUrl { get; set; }
	public string? PrivacyUrl { get; set; }
	public string? SupportUrl { get; set; }
}

/// <summary>A product's licensing: the held licence, its status and the server calls.</summary>
public sealed class AppLicenseCore
{
	private const string Refused = "The licensing server refused the request.";

	private LicenseStatus _held;
	private AppLicenseDetails? _details;

	public AppLicenseCore(string displayName, AppLicenseCoreOptions options)
	{
		DisplayName = displayName;
		Options = options;
	}

	public event EventHandler? LicenseChanged;

	public string DisplayName { get; }

	public AppLicenseCoreOptions Options { get; }

	public LicenseStatus Status { get; private set; }

	/// <summary>Whether the held licence belongs to another computer.</summary>
	public bool IsPinRejected { get; private set; }

	public bool CanStartTrial => Options.TrialOffered && _held == LicenseStatus.None;

	/// <summary>
	/// Recomputes the status: a licence or trial past its expiry, or one whose pin was rejected,
	/// no longer counts.
	/// </summary>
	public void Initialize() => Status = _held is LicenseStatus.Licensed or LicenseStatus.Trial
		&& (IsPinRejected || ExpiresUtc() < DateTimeOffset.UtcNow) ? LicenseStatus.None : _held;

	public DateTimeOffset? ExpiresUtc() => _details?.Expires;

	public AppLicenseDetails? Details() => _details;

	public string StatusText() => Status switch
	{
		LicenseStatus.Licensed => $"Licensed to {_details?.LicensedTo}",
		LicenseStatus.Trial => $"Trial: {DaysLeft()} days left",
		_ when Status == LicenseStatus.Invalid || ExpiresUtc() < DateTimeOffset.UtcNow => "Your license is no longer valid.",
		_ => Options.FreeTierDescription ?? "Not licensed"
	};

	/// <summary>A warning when the licence expires within a week, else null.</summary>
	public string? ExpiryWarning() => DaysLeft() is > 0 and <= 7 and var days ? $"Your license expires in {days} days." : null;

	/// <summary>Text either side of one @, a dot inside the domain, and no spaces.</summary>
	public static bool IsValidEmail(string email)
	{
		var parts = email.Split('@');
		return parts.Length == 2 && parts[0].Length > 0 && parts[1].IndexOf('.') > 0 && !parts[1].EndsWith(".")
			&& !email.Any(char.IsWhiteSpace);
	}

	public Task<(bool Ok, string? Error)> ActivateAsync(string licenseKey, string email, Action<string>? progress)
	{
		progress?.Invoke("Checking the license key...");
		return Task.FromResult<(bool, string?)>((false, Refused));
	}

	public Task<(bool Ok, string? Error)> StartTrialAsync(string email, Action<string>? progress)
	{
		progress?.Invoke("Requesting a trial...");
		return Task.FromResult<(bool, string?)>((false, Refused));
	}

	/// <summary>Reads the licence file; none can be verified here, so a readable one is refused too.</summary>
	public Task<(bool Ok, string? Error)> ImportLicenseFileAsync(string path)
	{
		try
		{
			File.ReadAllBytes(path);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
		{
			return Task.FromResult<(bool, string?)>((false, $"Could not read the license file {path}: {ex.Message}"));
		}
		return Task.FromResult<(bool, string?)>((false, $"The license file {path} could not be verified."));
	}

	/// <summary>For tests only: puts a licence in place, as a successful activation would.</summary>
	public void PutLicense(LicenseStatus status, AppLicenseDetails? details, bool pinRejected = false)
	{
		_held = status;
		_details = details;
		IsPinRejected = pinRejected;
		Initialize();
		LicenseChanged?.Invoke(this, EventArgs.Empty);
	}

	private int DaysLeft() => ExpiresUtc() is { } expiry ? (int)Math.Ceiling((expiry - DateTimeOffset.UtcNow).TotalDays) : 0;
}
